//------------------------------------------------------------------------------
// Settings of the application, read and written through Settings.Default (see Settings.settings).
//------------------------------------------------------------------------------

namespace DradaTra.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MilelixUserName
        {
            get { return ((string)(this["MilelixUserName"])); }
            set { this["MilelixUserName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SipUserName
        {
            get { return ((string)(this["SipUserName"])); }
            set { this["SipUserName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MilelixLoginEmail
        {
            get { return ((string)(this["MilelixLoginEmail"])); }
            set { this["MilelixLoginEmail"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PrevPopupInActiveCall
        {
            get { return ((bool)(this["PrevPopupInActiveCall"])); }
            set { this["PrevPopupInActiveCall"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MilelixUserID
        {
            get { return ((string)(this["MilelixUserID"])); }
            set { this["MilelixUserID"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableContacts
        {
            get { return ((bool)(this["DisableContacts"])); }
            set { this["DisableContacts"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoPopup
        {
            get { return ((bool)(this["AutoPopup"])); }
            set { this["AutoPopup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public string SpeakersRing
        {
            get { return ((string)(this["SpeakersRing"])); }
            set { this["SpeakersRing"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Speakers
        {
            get { return ((int)(this["Speakers"])); }
            set { this["Speakers"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SipServer
        {
            get { return ((string)(this["SipServer"])); }
            set { this["SipServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SipDomain
        {
            get { return ((string)(this["SipDomain"])); }
            set { this["SipDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MilelixUserCode
        {
            get { return ((string)(this["MilelixUserCode"])); }
            set { this["MilelixUserCode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideQueueMonitoring
        {
            get { return ((bool)(this["HideQueueMonitoring"])); }
            set { this["HideQueueMonitoring"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableStatistics
        {
            get { return ((bool)(this["DisableStatistics"])); }
            set { this["DisableStatistics"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthResult
        {
            get { return ((string)(this["AuthResult"])); }
            set { this["AuthResult"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfSpeedDialsJsonMapper />")]
        public global::System.Collections.Generic.List<global::DradaTra.Helpers.SpeedDialsJsonMapper> SpeedDialsTeamExtensions
        {
            get { return ((global::System.Collections.Generic.List<global::DradaTra.Helpers.SpeedDialsJsonMapper>)(this["SpeedDialsTeamExtensions"])); }
            set { this["SpeedDialsTeamExtensions"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Sounds\\")]
        public string RingFolder
        {
            get { return ((string)(this["RingFolder"])); }
            set { this["RingFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideTeamStatistics
        {
            get { return ((bool)(this["HideTeamStatistics"])); }
            set { this["HideTeamStatistics"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstEntry
        {
            get { return ((bool)(this["FirstEntry"])); }
            set { this["FirstEntry"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int DefaultUserLoginStatus
        {
            get { return ((int)(this["DefaultUserLoginStatus"])); }
            set { this["DefaultUserLoginStatus"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0")]
        public string Version
        {
            get { return ((string)(this["Version"])); }
            set { this["Version"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string StunServer
        {
            get { return ((string)(this["StunServer"])); }
            set { this["StunServer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int StunPort
        {
            get { return ((int)(this["StunPort"])); }
            set { this["StunPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int SoftphoneEndCallStatus
        {
            get { return ((int)(this["SoftphoneEndCallStatus"])); }
            set { this["SoftphoneEndCallStatus"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SipPassword
        {
            get { return ((string)(this["SipPassword"])); }
            set { this["SipPassword"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ring")]
        public string RingMusic
        {
            get { return ((string)(this["RingMusic"])); }
            set { this["RingMusic"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/queues/header")]
        public string QueuesHeaderAdditionalUrl
        {
            get { return ((string)(this["QueuesHeaderAdditionalUrl"])); }
            set { this["QueuesHeaderAdditionalUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/record")]
        public string MuteUnMute
        {
            get { return ((string)(this["MuteUnMute"])); }
            set { this["MuteUnMute"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MilelixHashPassWord
        {
            get { return ((string)(this["MilelixHashPassWord"])); }
            set { this["MilelixHashPassWord"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HaveUserLoginStatus
        {
            get { return ((bool)(this["HaveUserLoginStatus"])); }
            set { this["HaveUserLoginStatus"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HangUpSound
        {
            get { return ((bool)(this["HangUpSound"])); }
            set { this["HangUpSound"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DTMF_RFC2833")]
        public global::PortSIP.DTMF_METHOD DTMFMode
        {
            get { return ((global::PortSIP.DTMF_METHOD)(this["DTMFMode"])); }
            set { this["DTMFMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int UpdateDayToCheck
        {
            get { return ((int)(this["UpdateDayToCheck"])); }
            set { this["UpdateDayToCheck"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TRANSPORT_UDP")]
        public global::PortSIP.TRANSPORT_TYPE TransportType
        {
            get { return ((global::PortSIP.TRANSPORT_TYPE)(this["TransportType"])); }
            set { this["TransportType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{\"StatusColors\":[]}")]
        public string StatusColors
        {
            get { return ((string)(this["StatusColors"])); }
            set { this["StatusColors"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/statistics")]
        public string StatisticsUrl
        {
            get { return ((string)(this["StatisticsUrl"])); }
            set { this["StatisticsUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?><ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection StartUpDomains
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["StartUpDomains"])); }
            set { this["StartUpDomains"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/speeddials")]
        public string SpeedDialUrl
        {
            get { return ((string)(this["SpeedDialUrl"])); }
            set { this["SpeedDialUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/speeddials/upsert")]
        public string SpeedDialUpsert
        {
            get { return ((string)(this["SpeedDialUpsert"])); }
            set { this["SpeedDialUpsert"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public string SpeakersVolume
        {
            get { return ((string)(this["SpeakersVolume"])); }
            set { this["SpeakersVolume"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpeakersRingDeviceName
        {
            get { return ((string)(this["SpeakersRingDeviceName"])); }
            set { this["SpeakersRingDeviceName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SoftphonePopupButton
        {
            get { return ((bool)(this["SoftphonePopupButton"])); }
            set { this["SoftphonePopupButton"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SoftphoneMuteRecording
        {
            get { return ((bool)(this["SoftphoneMuteRecording"])); }
            set { this["SoftphoneMuteRecording"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SoftphoneHideSSO
        {
            get { return ((bool)(this["SoftphoneHideSSO"])); }
            set { this["SoftphoneHideSSO"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SoftphoneEndCallStatusEnabled
        {
            get { return ((bool)(this["SoftphoneEndCallStatusEnabled"])); }
            set { this["SoftphoneEndCallStatusEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SoftphoneDisableDND
        {
            get { return ((bool)(this["SoftphoneDisableDND"])); }
            set { this["SoftphoneDisableDND"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5060")]
        public int SipPort
        {
            get { return ((int)(this["SipPort"])); }
            set { this["SipPort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SilentCallWaiting
        {
            get { return ((bool)(this["SilentCallWaiting"])); }
            set { this["SilentCallWaiting"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/refresh")]
        public string RefreshTokenUrl
        {
            get { return ((string)(this["RefreshTokenUrl"])); }
            set { this["RefreshTokenUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("600000")]
        public int RefreshTokenTimerInterval
        {
            get { return ((int)(this["RefreshTokenTimerInterval"])); }
            set { this["RefreshTokenTimerInterval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int QueuesHeaderAdditionalTimerInterval
        {
            get { return ((int)(this["QueuesHeaderAdditionalTimerInterval"])); }
            set { this["QueuesHeaderAdditionalTimerInterval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OnDialSound
        {
            get { return ((bool)(this["OnDialSound"])); }
            set { this["OnDialSound"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Microphone
        {
            get { return ((int)(this["Microphone"])); }
            set { this["Microphone"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Error")]
        public string LoggerLEVEL
        {
            get { return ((string)(this["LoggerLEVEL"])); }
            set { this["LoggerLEVEL"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public string LocalAddress
        {
            get { return ((string)(this["LocalAddress"])); }
            set { this["LocalAddress"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8765/speeddials/free")]
        public string FreeSpeedDials
        {
            get { return ((string)(this["FreeSpeedDials"])); }
            set { this["FreeSpeedDials"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SRTP_POLICY_NONE")]
        public global::PortSIP.SRTP_POLICY EncryptionMode
        {
            get { return ((global::PortSIP.SRTP_POLICY)(this["EncryptionMode"])); }
            set { this["EncryptionMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableDNSCheck
        {
            get { return ((bool)(this["DisableDNSCheck"])); }
            set { this["DisableDNSCheck"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableAgentStatus
        {
            get { return ((bool)(this["DisableAgentStatus"])); }
            set { this["DisableAgentStatus"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallWaiting
        {
            get { return ((bool)(this["CallWaiting"])); }
            set { this["CallWaiting"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OFF")]
        public string AutoAnswerMode
        {
            get { return ((string)(this["AutoAnswerMode"])); }
            set { this["AutoAnswerMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AuthResultLoginID
        {
            get { return ((int)(this["AuthResultLoginID"])); }
            set { this["AuthResultLoginID"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Generic.List<global::PortSIP.AUDIOCODEC_TYPE> AudioCodecs
        {
            get { return ((global::System.Collections.Generic.List<global::PortSIP.AUDIOCODEC_TYPE>)(this["AudioCodecs"])); }
            set { this["AudioCodecs"] = value; }
        }
    }
}
