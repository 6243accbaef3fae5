/*
 * Builds and shows the call window's speed-dial list from a JSON web endpoint. Depending on the
 * saved sign-in kind, it also adds Microsoft or Google contacts. The list is filtered as the user
 * types, and the selected entry fills the dial box or an info dialog. Call, line, mute and
 * connection state are exposed as pass-through properties over the shared sipController and
 * callHistoryController, so bindings read their live objects. A window message hook reloads audio
 * devices on a device notification, and a set of DispatcherTimers drives the periodic refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Google.Apis.Auth.OAuth2;
using Google.Apis.People.v1;
using Newtonsoft.Json;
using ObservableImmutable;
using DradaTra.Commands;
using DradaTra.Helpers;
using DradaTra.Helpers.MinimizeToTray;
using DradaTra.HelpWindows;
using DradaTra.Mappers;
using DradaTra.SpeedDialsResources;
using DradaTra.ViewModels;

namespace DradaTra
{
    public partial class MainWindowView : Window
    {
        #region Properties

        /// <summary>
        /// Backing field for DialPadTextCommand; it stays null until the getter first runs.
        /// </summary>
        private Commands.QueueExtensionCommand _DialPadTextCommand;
        private string _AuthResult = "";
        private int _AuthResultLoginID = 0;
        public NotifyObject<double> HeightTabCallHistory { get; set; } = new NotifyObject<double>();
        public NotifyObject<double> HeightTabSpeedDialList { get; set; } = new NotifyObject<double>();
        public NotifyObject<double> HeightStatusLogList { get; set; } = new NotifyObject<double>();
        public NotifyObject<double> HeightBreaksDuration { get; set; } = new NotifyObject<double>();
        public static string LastStatus { get; set; }
        public QueueMonitoringViewModel QueueMonitoringViewModel { get; set; }
        public TeamStaticticsViewModel TeamStaticticsViewModel { get; set; }

        /// <summary>
        /// Has no storage of its own: reads and writes go straight to MilelixLogin.Tokens.
        /// </summary>
        public MilelixLoginTokenInfo MilelixLoginTokenInfo { get => MilelixLogin.Tokens; set => MilelixLogin.Tokens = value; }

        /// <summary>
        /// True only when the saved login email, user name and hashed password are all exactly
        /// equal to ""; any one other value, including null, makes it false.
        /// </summary>
        public bool IsLogOut => Properties.Settings.Default.MilelixLoginEmail == "" && Properties.Settings.Default.MilelixUserName == "" && Properties.Settings.Default.MilelixHashPassWord == "";

        public QueueExtensionCommand DialPadTextCommand
        {
            get
            {
                // Created lazily once and then cached, so bindings always get the same command
                // instance; the lambda passes the command parameter on as the sender.
                if (_DialPadTextCommand == null)
                    _DialPadTextCommand = new QueueExtensionCommand(sender => this.DialPadTextClick(sender));
                return _DialPadTextCommand;
            }
        }
        public void DialPadTextClick(object sender)
        {
            // Sends the command through the dial-pad click handler with null event args, so that
            // handler must not depend on its RoutedEventArgs.
            DialPadButton_Click(sender, null);
        }

        /// <summary>
        /// Full, unfiltered speed-dial list built by LoadSpeedDials; the setter only stores the
        /// value and raises no change notification.
        /// </summary>
        public ObservableImmutable.ObservableImmutableList<SpeedDialItem> _speedDialObserv;
        public ObservableImmutable.ObservableImmutableList<SpeedDialItem> SpeedDialObserv
        {
            get { return _speedDialObserv; }
            set
            {
                _speedDialObserv = value;
            }
        }
        /// <summary>
        /// Source that the search box filters from; LoadSpeedDials points it at the same instance
        /// as SpeedDialObserv.
        /// </summary>
        public ObservableImmutable.ObservableImmutableList<SpeedDialItem> _speedDialSearch;
        public ObservableImmutable.ObservableImmutableList<SpeedDialItem> SpeedDialSearch
        {
            get { return _speedDialSearch; }
            set
            {
                _speedDialSearch = value;
            }
        }

        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Each key release builds a new filtered list instead of editing SpeedDialSearch, so
            // clearing the text brings back every entry. Matching is a case-insensitive substring
            // test on Name joined with the bracketed key: for Name "Sales" and key 12 the tested
            // text is "Sales(12)", so typing "s(1" matches.
            this.SpeedDialList.ItemsSource = new ObservableImmutableList<SpeedDialItem>(SpeedDialSearch
              .Where(s => (s.Name + s.SpeedDialKeyToDisplay).IndexOf(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        private void CallDialSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only ListView senders are handled; anything else leaves DialInput untouched.
                if (!(sender is ListView list))
                    return;

                // A cleared selection also raises this event, so a null item is ignored.
                if (list.SelectedItem == null)
                    return;

                // While _IsShowInfoClicked is set, choosing an entry does not overwrite the dial
                // box. Number holds the speed-dial key (see LoadSpeedDials), so the key, not the
                // full phone number, is what lands in DialInput.
                if (!_IsShowInfoClicked)
                    DialInput.Text = (list.SelectedItem as SpeedDialItem).Number;
            }
            catch (Exception ex)
            {
                // Any failure, such as a selected item that is not a SpeedDialItem (the cast gives
                // null), is logged and swallowed so the handler does not throw.
                MilelixLogger.LOGGER.ErrorException("CallDialSelected Exception ", ex);
            }
        }

        public Helpers.NotifyObject<bool> FilterSpeedDialAreShown { get; set; }
        public Helpers.NotifyObject<bool> PopupButtonAreShown { get; set; }
        public Helpers.NotifyObject<bool> AllSpeedDialAreShown { get; set; }
        public Helpers.NotifyObject<bool> SpeedDialTab { get; set; }
        public Helpers.NotifyObject<bool> RefreshSD { get; set; }
        public bool PopupButtonShow { get; set; }

        public ObservableCollection<Contact> Contacts { get; set; }


        public NotifyObject<String> MicrosoftCount { get; set; }
        public NotifyObject<String> GoogleCount { get; set; }
        public NotifyObject<String> MilelixCount { get; set; }

        /// <summary>
        /// Does nothing when contacts are disabled in settings. The server list is fetched with a
        /// synchronous WebClient call before the first await, so that part runs on the caller's
        /// thread. Only the later sign-in steps are awaited. Any exception in the sequence is
        /// logged, and one raised before the lists are assigned leaves the previous lists in place.
        /// </summary>
        public async void LoadSpeedDials()
        {
            if (!Properties.Settings.Default.DisableContacts)
            {
                try
                {
                    List<SpeedDialItem> sdList = new List<SpeedDialItem>();
                    string userCode = Properties.Settings.Default.MilelixUserCode;
                    string url = Properties.Settings.Default.SpeedDialUrl;
                    // The query is appended as plain text: SpeedDialUrl "X" and user code "42"
                    // give "X?Code=42".
                    string speedDialUrl = url + "?Code=" + userCode;
                    using (WebClient client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.Accept] = "application/json";
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";

                        var json = client.DownloadData(speedDialUrl);
                        Response speedDialResponse = JsonConvert.DeserializeObject<Response>(Encoding.UTF8.GetString(json));


                        // Data is a JSON token converted into SpeedDialContact objects; a response
                        // without Data fails here and is logged by the outer catch.
                        List<SpeedDialContact> SDContacts = speedDialResponse.Data.ToObject<List<SpeedDialContact>>();
                        foreach (var item in SDContacts)
                        {
                            string image = "Resources/Icons/organization_icon.png";
                            SPEED_CALL_TYPE type = SPEED_CALL_TYPE.Milelix;
                            // Only the exact, case-sensitive type "Personal" gets the personal
                            // icon and type; every other value falls back to the organization icon
                            // and the default type.
                            if (item.Type.Equals("Personal"))
                            {
                                image = "Resources/Icons/Personal_icon.png";
                                type = SPEED_CALL_TYPE.Personal;
                            }

                            // Number and SpeedDialKey both take the speed-dial key, while
                            // PhoneNumber keeps the real number. The key is also wrapped in
                            // brackets for display, so key 12 becomes "(12)".
                            sdList.Add(new SpeedDialItem { ID = item.ID, Name = item.Name, Number = item.SpeedDialKey, PhoneNumber = item.SpeedDialNumber, Type = type, Image = image, ImageContact = "Resources/Icons/milelix_icon_contact.png", DestType = item.DestType, SpeedDialKey = item.SpeedDialKey, SpeedDialKeyToDisplay = "(" + item.SpeedDialKey + ")" });
                        }
                        // The label shows the count of returned contacts in brackets after the
                        // source name, e.g. three entries end in "(3)".
                        MilelixCount.Value = "Milelix(" + SDContacts.Count.ToString() + ")";
                        SpeedDialObserv = new ObservableImmutableList<SpeedDialItem>(sdList);
                        // The view, the search source and SpeedDialObserv end up as the same list
                        // instance; a later search swaps ItemsSource for a filtered copy.
                        SpeedDialList.ItemsSource = SpeedDialSearch = SpeedDialObserv;
                    }
                    // The saved login email doubles as the sign-in kind; only "MicrosoftAuth"
                    // enters the Microsoft branch, otherwise that counter is reset to zero.
                    if (Properties.Settings.Default.MilelixLoginEmail == "MicrosoftAuth")
                    {
                        // Sign-in is attempted only when no token is stored; a failed sign-in is
                        // logged, so contacts are skipped rather than the whole load failing.
                        if (string.IsNullOrEmpty(Properties.Settings.Default.AuthResult) == true)
                        {
                            try
                            {
                                await LoginToAzure();
                            }
                            catch (Exception e)
                            {
                                MilelixLogger.LOGGER.ErrorException("Error in receiving of Azure token", e);
                            }

                        }
                        // The setting is read again after the sign-in attempt, so a token stored
                        // during it is used in this same run.
                        if (string.IsNullOrEmpty(Properties.Settings.Default.AuthResult) == false)
                        {
                            ProvideContact(Properties.Settings.Default.AuthResult);
                        }
                    }
                    else
                    {
                        MicrosoftCount.Value = "Microsoft(0)";
                    }
                    if (Properties.Settings.Default.MilelixLoginEmail == "GoogleAuth")
                    {
                        // Follows the same pattern as the Microsoft branch, but the signal is the
                        // cached peopleServiceGoogle field, so sign-in runs only when no service
                        // exists yet.
                        if (peopleServiceGoogle is null)
                        {
                            try
                            {
                                await LoginToGoogle();
                            }
                            catch (Exception e)
                            {
                                MilelixLogger.LOGGER.ErrorException("Error in receiving of Google token", e);
                            }

                        }
                        if (peopleServiceGoogle != null)
                        {
                            // The Google tally is reset before each ProvideContactGoogle call, so
                            // every load starts it from zero.
                            _googleSummaryContacts = 0;
                            ProvideContactGoogle(peopleServiceGoogle);
                        }
                    }
                    else
                    {
                        GoogleCount.Value = "Google(0)";
                    }
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("LoadSpeedDials exception", ex);
                }
            }
        }

        /// <summary>
        /// Cached Google People service; while it is null, LoadSpeedDials calls LoginToGoogle.
        /// </summary>
        PeopleService peopleServiceGoogle = null;
        public UserCredential credentialGoogle;
        /// <summary>
        /// One dialog reference is kept across clicks and handed back to InfoDialog.GetInfoDialog
        /// each time.
        /// </summary>
        private SpeedDialsResources.InfoDialog _InfoDialog;
        protected internal UpdateWindow updateWindow;
        private void Show_Info(object sender, RoutedEventArgs e)
        {
            // Invoke runs the body synchronously on the window's dispatcher thread, so the UI
            // elements below are touched only from that thread.
            this.Dispatcher.Invoke(() =>
            {
                var selectedSpeedDialItem = SpeedDialList.SelectedItem as SpeedDialItem;


                if (selectedSpeedDialItem != null)
                {
                    _InfoDialog = InfoDialog.GetInfoDialog(_InfoDialog);
                    _InfoDialog.SDContactName.Text = selectedSpeedDialItem.Name;
                    _InfoDialog.SDNumber.Text = selectedSpeedDialItem.PhoneNumber;

                    // Placed relative to the application's main window: a main window at Top 50,
                    // Left 200 puts the dialog at Top 150, Left 540.
                    _InfoDialog.Top = Application.Current.MainWindow.Top + 100d;
                    _InfoDialog.Left = Application.Current.MainWindow.Left + 340;

                    // Job title, email and the multi-number list are set only for Google entries.
                    if (selectedSpeedDialItem.Type == SPEED_CALL_TYPE.Google)
                    {
                        _InfoDialog.SDJobTitle.Text = selectedSpeedDialItem.JobTitle;
                        _InfoDialog.SDEmail.Text = selectedSpeedDialItem.Email;

                        if (string.IsNullOrEmpty(selectedSpeedDialItem.JobTitle) == false)
                        {
                            _InfoDialog.SDJobTitle.Visibility = Visibility.Visible;
                            _InfoDialog.SDJobIcon.Visibility = Visibility.Visible;
                        }
                        if (string.IsNullOrEmpty(selectedSpeedDialItem.Email) == false)
                        {
                            _InfoDialog.SDEmail.Visibility = Visibility.Visible;
                            _InfoDialog.SDEmailIcon.Visibility = Visibility.Visible;
                        }

                        // With more than one number, the single-number text and phone icon are
                        // hidden and the list is shown; a null list or a single number keeps the
                        // plain number display.
                        if (selectedSpeedDialItem.PhoneNumbers?.Count > 1)
                        {
                            _InfoDialog.SDPhoneIcon.Visibility = Visibility.Hidden;
                            _InfoDialog.SDPhoneNumbers.Visibility = Visibility.Visible;
                            _InfoDialog.BD_SDPhoneNumbers.Visibility = Visibility.Visible;
                            _InfoDialog.SDNumber.Visibility = Visibility.Hidden;
                            _InfoDialog.SDPhoneNumbers.ItemsSource = selectedSpeedDialItem.PhoneNumbers;
                        }

                    }



                    // The enum name, e.g. "Google", goes into both the type text and the icon's
                    // Tag.
                    _InfoDialog.SDContactType.Text = selectedSpeedDialItem.Type.ToString();
                    _InfoDialog.SDContactTypeIcon.Tag = _InfoDialog.SDContactType.Text;

                    _InfoDialog.Show();
                }
            });
        }


        #endregion
        #region Models

        /// <summary>
        /// The hook is added here because the HwndSource and window handle exist only once the
        /// source is initialized; if no HwndSource is found, neither the hook nor the USB
        /// notification registration happens.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            var handle = new WindowInteropHelper(this).Handle;

            if (source != null)
            {
                source.AddHook(new HwndSourceHook(HwndHandler));
                UsbNotification.RegisterUsbDeviceNotification(handle);
            }
        }

        /// <summary>
        /// Always reports the message as unhandled and returns zero, so it still goes on to the
        /// window's normal processing. Only message 0x0219 is inspected: wparam 0x8000 reloads the
        /// SIP controller's audio devices, 0x8004 is matched but does nothing, and other values are
        /// ignored.
        /// </summary>
        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {



            switch (msg)
            {
                case 0x0219:
                    switch ((int)wparam)
                    {
                        case 0x8004:
                            break;
                        case 0x8000:
                            sipController.ReloadAudioDevices();

                            break;
                    }
                    break;
            }

            handled = false;
            return IntPtr.Zero;
        }

        #endregion

        #region AllInterfaces
        /// <summary>
        /// Pass-through properties: each read returns the controller's current object, so bindings
        /// share that live list or NotifyObject rather than a snapshot.
        /// </summary>
        public ObservableImmutableList<ActiveCall> ActiveCalls { get { return sipController.activeCallsList; } }
        public ObservableImmutableList<HistoryCall> CallHistory { get { return callHistoryController.callHistoryList; } }
        public ObservableImmutableList<ActiveCall> IncomingCalls { get { return sipController.incomingCallsList; } }
        public int CurrentLine { get { return sipController.CurrentLine; } }
        public NotifyObject<bool> MuteState { get { return sipController.MuteState; } }
        public NotifyObject<bool> MuteSpeakerState { get { return sipController.MuteSpeakerState; } }
        public NotifyObject<int> CurrentLineInCall { get { return sipController.CurrentLineInCall; } }
        public NotifyObject<bool> CurrentLineHoldStatus { get { return sipController.CurrentLineHoldStatus; } }
        public NotifyObject<bool> DND { get { return sipController.DND; } }
        public NotifyObject<bool> Connected { get { return sipController.IsConnected; } }
        public NotifyObject<bool> HistoryIsShown { get; set; }
        public NotifyObject<bool> ContactsAreShown { get; set; }
        public NotifyObject<bool> FilterHistoryIsShown { get; set; }

        #endregion

        #region Timers
        /// <summary>
        /// Can run more than once. The main and volume timers are reused and their handlers
        /// re-attached exactly once. Each optional timer is created only when its feature setting
        /// allows it and it does not exist yet.
        /// </summary>
        void StartTimers()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
            }
            timer.Interval =
                TimeSpan.FromMilliseconds(1000);
            // Removing before adding keeps a single TimerTick subscription; without it, each call
            // would add another handler and run TimerTick several times per tick.
            timer.Tick -= TimerTick;
            timer.Tick += TimerTick;
            timer.Start();

            if (timerVolumeLevel == null)
            {
                timerVolumeLevel = new DispatcherTimer();
            }
            timerVolumeLevel.Interval =
                TimeSpan.FromMilliseconds(100);
            // The volume timer gets its interval and handler here but is not started by this
            // method; UpdateSoundLevelIsRunning is cleared first.
            UpdateSoundLevelIsRunning = false;
            timerVolumeLevel.Tick -= UpdateSoundLevel;
            timerVolumeLevel.Tick += UpdateSoundLevel;

            // Personal statistics refresh once a minute (60000 ms) unless disabled.
            if (!Properties.Settings.Default.DisableStatistics && personalMonitor == null)
            {
                personalMonitor = new DispatcherTimer();
                personalMonitor.Interval =
                    TimeSpan.FromMilliseconds(60000);
                personalMonitor.Tick += UpdatePersonalMonitor;
                personalMonitor.Start();
            }
            // The queue timer and its header timer are created together under the single
            // queuesTimer null check; the header interval comes from settings.
            if (!Properties.Settings.Default.HideQueueMonitoring && queuesTimer == null)
            {
                queuesTimer = new DispatcherTimer();
                queuesTimer.Interval = TimeSpan.FromMilliseconds(1000);
                queuesTimer.Tick += UpdateQueuesTime;
                queuesTimer.Start();

                queuesHeaderAdditionalTimer = new DispatcherTimer();
                queuesHeaderAdditionalTimer.Interval = TimeSpan.FromMilliseconds(Properties.Settings.Default.QueuesHeaderAdditionalTimerInterval);
                queuesHeaderAdditionalTimer.Tick += UploadQueuesHeaderAdditional;
                queuesHeaderAdditionalTimer.Start();

            }
            if (!Properties.Settings.Default.HideTeamStatistics && teamStatisticsTimer == null)
            {
                teamStatisticsTimer = new DispatcherTimer();
                teamStatisticsTimer.Interval = TimeSpan.FromMilliseconds(1000);
                teamStatisticsTimer.Tick += UpdateTeamExtensionsTime;
                teamStatisticsTimer.Start();
            }
            // The token refresh timer is created once, on a settings-defined interval, whatever
            // the other settings say.
            if (refreshTokenTimer == null)
            {
                refreshTokenTimer = new DispatcherTimer();
                refreshTokenTimer.Interval = TimeSpan.FromMilliseconds(Properties.Settings.Default.RefreshTokenTimerInterval);
                refreshTokenTimer.Tick += UpdateLoginToken;
                refreshTokenTimer.Start();
            }

        }

        /// <summary>
        /// Stops only the main one-second timer and the volume timer; the optional timers keep
        /// running. Each stop has its own try, so a failure in the first (such as a null timer when
        /// StartTimers never ran) is logged and the second is still attempted.
        /// </summary>
        void StopTimers()
        {
            try
            {
                timer.Stop();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got StopTimers exception.", ex);
            }

            try
            {
                timerVolumeLevel.Stop();
            }
            catch (Exception ex2)
            {
                MilelixLogger.LOGGER.ErrorException("Got StopTimers exception2.", ex2);
            }


        }

        private DispatcherTimer timer;
        private DispatcherTimer timerVolumeLevel;
        private DispatcherTimer personalMonitor;
        private DispatcherTimer queuesTimer;
        private DispatcherTimer queuesHeaderAdditionalTimer;
        private DispatcherTimer teamStatisticsTimer;
        private DispatcherTimer refreshTokenTimer;
        #endregion

        #region LocalParams

        List<StatusColorsJsonMapper.StatusColor> _StatusColors;
        bool trayConnectedAlert = false;

        public MinimizeToTrayInstance tray = new MinimizeToTrayInstance();
        CollectionView _CallHistoryView;


        private delegate void OpenClose(Grid grid, double width);
        OpenClose op;
        private bool UpdateSoundLevelIsRunning;



        #endregion
        public SettingsViewModel settings;
        private void Menu_Close(object sender, RoutedEventArgs e)
        {
            // Close raises the window's normal closing sequence, the same as closing it from the
            // title bar.
            Close();
        }



    }
}
