// Stand-in for the PortSIP SDK's enums and error codes, with the values the project uses.
namespace PortSIP
{
    public enum TRANSPORT_TYPE { TRANSPORT_UDP, TRANSPORT_TLS, TRANSPORT_TCP }

    public enum SRTP_POLICY { SRTP_POLICY_NONE, SRTP_POLICY_FORCE, SRTP_POLICY_PREFER }

    public enum DTMF_METHOD { DTMF_RFC2833, DTMF_INFO }

    public enum AUDIOCODEC_TYPE { AUDIOCODEC_PCMU, AUDIOCODEC_PCMA, AUDIOCODEC_G729, AUDIOCODEC_DTMF }

    /// <summary>
    /// Only VIDEO_NONE is declared here; the SDK's enum also names video sizes such as CIF and VGA.
    /// </summary>
    public enum VIDEO_RESOLUTION { VIDEO_NONE }

    public enum PORTSIP_LOG_LEVEL { PORTSIP_LOG_NONE, PORTSIP_LOG_DEBUG }

    public static class PortSIP_Errors
    {
        public const int ECoreErrorNone = 0;
        public const int ECoreTrialVersionLicenseKey = -60000;
        public const int ECoreWrongLicenseKey = -60001;
        public const int ECoreNotInitialized = -60002;
        public const int ECoreUserNotSet = -60003;
        public const int ECoreSessionNotFound = -60004;
        public const int ECoreConferenceExists = -60005;
        public const int ECoreConferenceNotExist = -60006;
        public const int ECoreDeviceNotFound = -60007;
        public const int ECoreHeaderNotFound = -60008;
    }
}
