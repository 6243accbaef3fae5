/*
 * Runs the settings panel: it builds its own SettingsView, becomes its DataContext and loads the
 * SIP line, combo sources and stored choices from Properties.Settings. Device lists arrive later
 * through the GetMicrophones and GetSpeakers setters, which refill their combos. SaveButtonClick
 * turns the selections back into PortSIP values or ids, saves, and can re-register the line.
 * SignOutClick blanks the stored log-in and line, stops SIP and the realtime feed, and hides the
 * main window behind the log-in page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using DradaTra.Helpers;
using DradaTra.SQLite;
using DradaTra.Views;
using PortSIP;

namespace DradaTra.ViewModels
{
    /// <summary>
    /// The settings panel: fills the combo boxes of SettingsView by name from Properties.Settings,
    /// saves them back and registers the SIP line; also signs the agent out.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Display text to PortSIP value: the keys fill the combo and the values are what
        /// Properties.Settings keeps. SetDefaultValues looks keys up with First, so each stored
        /// value must appear in its map.
        /// </summary>
        private static readonly Dictionary<string, TRANSPORT_TYPE> Protocols = new Dictionary<string, TRANSPORT_TYPE>
            { ["UDP"] = TRANSPORT_TYPE.TRANSPORT_UDP, ["TLS"] = TRANSPORT_TYPE.TRANSPORT_TLS, ["TCP"] = TRANSPORT_TYPE.TRANSPORT_TCP };
        private static readonly Dictionary<string, SRTP_POLICY> Encryptions = new Dictionary<string, SRTP_POLICY>
            { ["No"] = SRTP_POLICY.SRTP_POLICY_NONE, ["Force"] = SRTP_POLICY.SRTP_POLICY_FORCE, ["Prefer"] = SRTP_POLICY.SRTP_POLICY_PREFER };
        private static readonly Dictionary<string, DTMF_METHOD> DtmfModes = new Dictionary<string, DTMF_METHOD>
            { ["RFC2833"] = DTMF_METHOD.DTMF_RFC2833, ["INFO"] = DTMF_METHOD.DTMF_INFO };

        /// <summary>
        /// Device index to device name. The combo shows the name and the index is saved. Both start
        /// empty, so no devices show until the setters receive a list.
        /// </summary>
        private Dictionary<int, string> _microphones = new Dictionary<int, string>();
        private Dictionary<int, string> _speakers = new Dictionary<int, string>();

        public SettingsView SettingsView { get; } = new SettingsView();

        private string _milelixSocketInfoLabel, _sipUserText, _sipPassword, _serverAddress;
        public string MilelixSocketInfoLabel { get => _milelixSocketInfoLabel; set { _milelixSocketInfoLabel = value; OnPropertyChanged(nameof(MilelixSocketInfoLabel)); } }
        public string SipUserText { get => _sipUserText; set { _sipUserText = value; OnPropertyChanged(nameof(SipUserText)); } }
        public string SipPassword { get => _sipPassword; set { _sipPassword = value; OnPropertyChanged(nameof(SipPassword)); } }
        public string ServerAddress { get => _serverAddress; set { _serverAddress = value; OnPropertyChanged(nameof(ServerAddress)); } }

        public SettingsViewModel()
        {
            SettingsView.DataContext = this;
            SipUserText = Properties.Settings.Default.SipUserName;
            SipPassword = Properties.Settings.Default.SipPassword;
            ServerAddress = Properties.Settings.Default.SipServer;
            SettingsView.ProtocolComboBox.ItemsSource = Protocols.Keys;
            SettingsView.EncryptionComboBox.ItemsSource = Encryptions.Keys;
            SettingsView.DTMFComboBox.ItemsSource = DtmfModes.Keys;
            SetDefaultValues();
        }

        public Dictionary<int, string> GetMicrophones
        {
            get => _microphones;
            // Assigning also rebinds the combo and reselects the stored device: with {0: "Mic A",
            // 1: "Mic B"} and Microphone 1, "Mic B" is selected.
            set
            {
                _microphones = value;
                Fill(SettingsView.MicrophoneComboBox, value, Properties.Settings.Default.Microphone);
            }
        }

        public Dictionary<int, string> GetSpeakers
        {
            get => _speakers;
            set
            {
                _speakers = value;
                Fill(SettingsView.SpeakersComboBox, value, Properties.Settings.Default.Speakers);
                // One speaker list feeds both the call and the ring combo. SpeakersRing is kept as
                // text, so it is parsed back, and text that is not an integer makes int.Parse
                // throw.
                Fill(SettingsView.SpeakersRingComboBox, value, int.Parse(Properties.Settings.Default.SpeakersRing));
            }
        }

        /// <summary>
        /// Shows the stored values: statuses of the last log-in, devices, ring tones, local
        /// addresses, protocol, encryption, DTMF and log level.
        /// </summary>
        public void SetDefaultValues()
        {
            var settings = Properties.Settings.Default;
            // Status id to name from the last log-in. A null list gives empty combos, and ids must
            // be unique because ToDictionary throws on a repeated key.
            var statuses = (MilelixLogin.LoginStatusList ?? new List<MilelixLogin.LoginStatus>()).ToDictionary(s => s.LoginStatusId, s => s.LoginStatusName);
            Fill(SettingsView.DefaultUserLoginStatus, statuses, settings.DefaultUserLoginStatus);
            Fill(SettingsView.EndCallStatusList, statuses, settings.SoftphoneEndCallStatus);
            GetMicrophones = _microphones;
            GetSpeakers = _speakers;

            // Ring tones are the .mp3 files of RingFolder under the base directory, named without
            // extension ("ring1.mp3" shows as "ring1"). A missing folder gives an empty list.
            var ringFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.RingFolder);
            SettingsView.RingMusicComboBox.ItemsSource = System.IO.Directory.Exists(ringFolder)
                ? System.IO.Directory.GetFiles(ringFolder, "*.mp3").Select(System.IO.Path.GetFileNameWithoutExtension).ToList()
                : new List<string>();
            SettingsView.RingMusicComboBox.SelectedValue = settings.RingMusic;

            SettingsView.LocalIpComboBox.ItemsSource = new[] { "Auto" }.Concat(NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())).ToList();
            SettingsView.LocalIpComboBox.SelectedValue = settings.LocalAddress;

            SettingsView.ProtocolComboBox.SelectedValue = Protocols.First(p => p.Value == settings.TransportType).Key;
            SettingsView.EncryptionComboBox.SelectedValue = Encryptions.First(p => p.Value == settings.EncryptionMode).Key;
            SettingsView.DTMFComboBox.SelectedValue = DtmfModes.First(p => p.Value == settings.DTMFMode).Key;
            // Log levels are ComboBoxItems of the view matched on Content text. When none matches,
            // FirstOrDefault gives null and nothing is selected.
            SettingsView.LoggerLEVELComboBox.SelectedItem = SettingsView.LoggerLEVELComboBox.Items.Cast<ComboBoxItem>()
                .FirstOrDefault(i => (string)i.Content == settings.LoggerLEVEL);
        }

        /// <summary>
        /// Saves the line and the panel's choices, then registers the line again when asked.
        /// </summary>
        public void SaveButtonClick(bool register)
        {
            var settings = Properties.Settings.Default;
            // Null text is stored as "". Each combo below is written only when its selection has
            // the expected type, so with nothing selected the stored value stays.
            settings.SipUserName = SipUserText ?? "";
            settings.SipPassword = SipPassword ?? "";
            settings.SipServer = ServerAddress ?? "";
            if (SettingsView.ProtocolComboBox.SelectedValue is string protocol) settings.TransportType = Protocols[protocol];
            if (SettingsView.EncryptionComboBox.SelectedValue is string encryption) settings.EncryptionMode = Encryptions[encryption];
            if (SettingsView.DTMFComboBox.SelectedValue is string dtmf) settings.DTMFMode = DtmfModes[dtmf];
            if (SettingsView.LocalIpComboBox.SelectedValue is string localIp) settings.LocalAddress = localIp;
            if (SettingsView.RingMusicComboBox.SelectedValue is string ring) settings.RingMusic = ring;
            if (SettingsView.LoggerLEVELComboBox.SelectedItem is ComboBoxItem level) settings.LoggerLEVEL = (string)level.Content;
            if (SettingsView.DefaultUserLoginStatus.SelectedValue is int status) settings.DefaultUserLoginStatus = status;
            if (SettingsView.EndCallStatusList.SelectedValue is int endStatus) settings.SoftphoneEndCallStatus = endStatus;
            if (SettingsView.MicrophoneComboBox.SelectedValue is int microphone) settings.Microphone = microphone;
            if (SettingsView.SpeakersComboBox.SelectedValue is int speakers) settings.Speakers = speakers;
            // The ring device is stored as its index in text plus its name. _speakers[ringDevice]
            // finds the key because the combo's source is that same dictionary.
            if (SettingsView.SpeakersRingComboBox.SelectedValue is int ringDevice)
            {
                settings.SpeakersRing = ringDevice.ToString();
                settings.SpeakersRingDeviceName = _speakers[ringDevice];
            }
            settings.Save();
            if (register)
                SipController.Instance.ConnectSip();
        }

        /// <summary>
        /// Sets the agent offline, forgets the stored log-in and line, and shows the log-in page.
        /// </summary>
        public void SignOutClick()
        {
            new MilelixLogin().SetLoginStatus((int)Common.Enums.LoginStatus.Offline, true);
            new DB().SettingSignOut();
            var settings = Properties.Settings.Default;
            // This must be read before the next line blanks MilelixLoginEmail. "MicrosoftAuth"
            // marks a Microsoft SSO log-in, whose cached accounts are removed near the end.
            bool microsoft = settings.MilelixLoginEmail == "MicrosoftAuth";
            settings.MilelixLoginEmail = settings.MilelixUserName = settings.MilelixHashPassWord = settings.MilelixUserID = "";
            settings.SipUserName = settings.SipPassword = settings.SipServer = settings.SipDomain = "";
            settings.Save();
            SipController.Instance.SimpleUnRegister();
            // Stops the realtime feed, then each listener of the main window. The cast requires
            // the main window to be a MainWindowView, or it throws InvalidCastException.
            MilelixLogin.StopRealtime();
            ((MainWindowView)Application.Current.MainWindow).MilelixRealtimeListenerList.ForEach(listener => listener.Stop());
            if (microsoft)
                SamlHelper.SamlLogout();
            ShowLoginPage();
        }

        /// <summary>
        /// Hides the main window behind the log-in page; a successful log-in shows it again.
        /// </summary>
        public void ShowLoginPage()
        {
            // The main window is hidden, not closed, and is handed together with this view model
            // to LoginPageViewModel.
            var main = (MainWindowView)Application.Current.MainWindow;
            main.Visibility = Visibility.Hidden;
            new WindowManager().ShowWindowAsync(new LoginPageViewModel(this, main));
        }

        /// <summary>
        /// Binds a dictionary so the combo shows each Value and SelectedValue yields the int Key.
        /// With {2: "Busy", 5: "Offline"} and 5, "Offline" is chosen and SaveButtonClick reads 5
        /// back.
        /// </summary>
        private static void Fill(ComboBox comboBox, Dictionary<int, string> items, int selected)
        {
            comboBox.ItemsSource = items;
            comboBox.DisplayMemberPath = "Value";
            comboBox.SelectedValuePath = "Key";
            comboBox.SelectedValue = selected;
        }
    }
}
