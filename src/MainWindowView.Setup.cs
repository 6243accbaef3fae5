/*
 * Builds the main window: it runs an update check, creates the bindable NotifyObject wrappers,
 * sets panel visibility from application settings, loads the XAML, then hooks window, connection,
 * call, power and network events. After that it fills the user-status combo box from the cached
 * login status list. Each status becomes a ComboBoxItem whose DataContext holds the status id, and
 * that id is what later selection code compares against. Status dots take their colour from the
 * status itself, then from StatusColors by id, then from a fixed fallback colour. The constructor
 * runs LoadDefaultStatusColors before LoadUserStatusCombo, so StatusColors is in place when
 * createBrushesById is reached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using DradaTra.Helpers;
using DradaTra.Mappers;
using DradaTra.Views;
using MilelixRealtimeAPI;
using DradaTra.Helpers.MinimizeToTray;
using System.Net.Http;
using Caliburn.Micro;
using System.Net.Http.Headers;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using MilelixLogger = DradaTra.Helpers.MilelixLogger;
using static DradaTra.Helpers.MilelixLogin;
using System.Drawing;
using static Microsoft.Graph.Constants;
using Microsoft.Graph;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using DradaTra.ViewModels;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using ObservableImmutable;
using System.Windows.Forms;
using System.Linq;

namespace DradaTra
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Wrappers that raise change notifications, so XAML bindings refresh when their Value is
        /// set; getter-only instances are created once, when the window object is constructed.
        /// </summary>
        public NotifyObject<object> CallTimeNotify { get; } = new NotifyObject<object>();
        public NotifyObject<System.Windows.Controls.ItemCollection> NotifyComboBoxItemCollection { get; } = new NotifyObject<System.Windows.Controls.ItemCollection>();
        public NotifyObject<Visibility> ComboBoxUserStatusVisibility { get; } = new NotifyObject<Visibility>();
        public NotifyObject<Visibility> NotifyUserStatusLoadingVisibility { get; } = new NotifyObject<Visibility>();

        public NotifyObject<Visibility> MuteNoMicImgVisibility { get; } = new NotifyObject<Visibility>();
        public string SocketStatus { get; set; } = Properties.Resources.SocketDisconnected;
        public NotifyObject<int> NotifySelectedIndex { get; } = new NotifyObject<int>();
        public NotifyObject<bool> ComboBoxUserStatusIsEnabled { get; set; } = new NotifyObject<bool>();
        public NotifyObject<bool> ContactsButtonIsEnabled { get; set; } = new NotifyObject<bool>();
        public NotifyObject<Visibility> StatisticsIsVisible { get; set; } = new NotifyObject<Visibility>();
        public NotifyObject<Visibility> QueueMonitoringIsVisible { get; set; } = new NotifyObject<Visibility>();
        public NotifyObject<Visibility> TeamStatisticsIsVisible { get; set; } = new NotifyObject<Visibility>();
        public NotifyObject<Visibility> SpeedDialIsVisible { get; set; } = new NotifyObject<Visibility>();
        private bool _IsFirstLoaded = true;
        public List<MilelixRealtimeListener> MilelixRealtimeListenerList = new List<MilelixRealtimeListener>();
        /// <summary>
        /// Parsed from a string setting during field initialization, which runs before the
        /// constructor body, so a non-numeric value throws outside both of the constructor's try
        /// blocks.
        /// </summary>
        public int DefaultSpeakersVolume = int.Parse(Properties.Settings.Default.SpeakersVolume);

        private string graphAPIEndpoint = $"https://graph.microsoft.com/beta/me";
        public string[] scopes = new string[] {"User.Read",
                                               "Contacts.Read"};
        public AppUpdate appUpdateManager = new AppUpdate();
        private bool IsFirstUserStatusLoginChange = true;
        private int StatusCheckFrequency = 5;
        private int StatusSecToCheck = 5;
        private int MicrophoneAlertCount = 0;
        private bool MicrophoneAlert = false;
        private int _googleSummaryContacts = 0;
        public bool ExitDialogState = false;
        private SipController sipController = SipController.Instance;
        public CallHistoryController callHistoryController = CallHistoryController.Instance;
        private Visibility _IsVisibleMergeInMiniView = Visibility.Hidden;
        private System.Windows.Controls.Grid currentGrid = null;
        private double currentWidth = 0;
        private Visibility _IsVisibleConfInMiniView = Visibility.Hidden;
        protected internal MiniStyleSoftPhoneView MiniView = null;
        private Storyboard board = new Storyboard();
        private bool _IsShowInfoClicked = false;
        private bool ConnectedUserLabelNeedToUpdate = true;
        public List<StatusLogItem> StatusLog = new List<StatusLogItem>();
        public NotifyObject<Visibility> Record { get; set; }
        public NotifyObject<Visibility> UnRecord { get; set; }
        public List<StatusColorsJsonMapper.StatusColor> StatusColors { get { return _StatusColors; } set { _StatusColors = value; } }

        /// <summary>
        /// Setup is split into guarded stages: a failed update check is only logged and does not
        /// stop UI setup, and the steps after the second try block run even if UI setup threw part
        /// way.
        /// </summary>
        public MainWindowView()
        {
            try
            {
                // Runs first, so the version titles read further down (CurrentVersionTitle,
                // NewVersionTitle) come from this check.
                appUpdateManager.Check();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got appUpdateManager.Check() exception.", ex);
            }


            try
            {
                /*APP View Init*/
                MicrosoftCount = new NotifyObject<string>();
                GoogleCount = new NotifyObject<string>();
                MilelixCount = new NotifyObject<string>();
                HistoryIsShown = new NotifyObject<bool>();
                Record = new NotifyObject<Visibility>();
                UnRecord = new NotifyObject<Visibility>();
                Record.Value = Visibility.Collapsed;
                UnRecord.Value = Visibility.Collapsed;
                ContactsAreShown = new NotifyObject<bool>();
                FilterHistoryIsShown = new NotifyObject<bool>();
                FilterSpeedDialAreShown = new NotifyObject<bool>();
                PopupButtonAreShown = new NotifyObject<bool>();
                SpeedDialTab = new NotifyObject<bool>();
                AllSpeedDialAreShown = new NotifyObject<bool>();
                RefreshSD = new NotifyObject<bool>();
                Contacts = new System.Collections.ObjectModel.ObservableCollection<DradaTra.Helpers.Contact>();
                HeightTabCallHistory = new NotifyObject<double>();
                HeightTabSpeedDialList = new NotifyObject<double>();
                HeightStatusLogList = new NotifyObject<double>();
                HeightBreaksDuration = new NotifyObject<double>();
                HeightTabCallHistory.Value = _HeightTabCallHistoryByDefault;
                HeightTabSpeedDialList.Value = _HeightTabSpeedDialListByDefault;
                HeightStatusLogList.Value = _HeightStatusLogListDefault;
                HeightBreaksDuration.Value = _HeightBreaksDurationDefault;
                StatisticsIsVisible.Value = Properties.Settings.Default.DisableStatistics ? Visibility.Collapsed : Visibility.Visible;
                QueueMonitoringIsVisible.Value = Properties.Settings.Default.HideQueueMonitoring ? Visibility.Collapsed : Visibility.Visible;
                TeamStatisticsIsVisible.Value = Properties.Settings.Default.HideTeamStatistics ? Visibility.Collapsed : Visibility.Visible;
                // Enabled when any of the three statistics panels is visible: if statistics or
                // queue monitoring is shown the result is true, otherwise it depends on team
                // statistics. Example: statistics and queue monitoring disabled but team
                // statistics shown gives true; all three hidden gives false.
                ContactsButtonIsEnabled.Value = !(StatisticsIsVisible.Value == Visibility.Collapsed && QueueMonitoringIsVisible.Value == Visibility.Collapsed) ? true : !(TeamStatisticsIsVisible.Value == Visibility.Collapsed);
                SpeedDialIsVisible.Value = Properties.Settings.Default.DisableContacts ? Visibility.Collapsed : Visibility.Visible;
                MuteNoMicImgVisibility.Value = Visibility.Collapsed;
                QueueMonitoringViewModel = new QueueMonitoringViewModel();
                TeamStaticticsViewModel = new TeamStaticticsViewModel();
                // InitializeComponent creates the named XAML elements (SettingsGrid, LogoImg,
                // PopupButton, UserStatusCombo and the others), so every reference to them has to
                // come after this call.
                InitializeComponent();
                // Fills the cached status list that LoadUserStatusCombo later reads through
                // LoginStatusList to build the combo items.
                MilelixLogin.LoadCachedStatuses();
                settings = new SettingsViewModel();
                SettingsGrid.Children.Add(settings.SettingsView);


                this.Loaded += Window_Loaded;

                StartTimers();
                tray = MinimizeToTray.EnableToObject(this);
                // If the tooltip is null, the ?. yields null, and concatenating null leaves only
                // the version title.
                LogoImg.ToolTip = LogoImg.ToolTip?.ToString() + appUpdateManager.CurrentVersionTitle;
                // A non-null NewVersionTitle means the check found a newer version, so the update
                // button takes the site button's place. In the other case the update button is
                // Hidden rather than Collapsed, so it keeps its layout space.
                if (appUpdateManager.NewVersionTitle != null)
                {
                    MilelixSiteBtn.Visibility = Visibility.Collapsed;
                    AppUpdateBtn.Visibility = Visibility.Visible;
                }
                else
                {
                    MilelixSiteBtn.Visibility = Visibility.Visible;
                    AppUpdateBtn.Visibility = Visibility.Hidden;
                }

                if(Properties.Settings.Default.SoftphonePopupButton) // fixes only height to 40px only
                {
                    PopupButton.Height = 40;
                }

                Connected.PropertyChanged += Connected_PropertyChanged;
                ActiveCalls.PropertyChanged += ActiveCalls_PropertyChanged;


                // These are static events, so the window stays referenced by them for as long as
                // the subscriptions remain. NetworkAddressChanged is raised on a thread other than
                // the UI thread.
                Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerChange;
                NetworkChange.NetworkAddressChanged += OnNetworkChange;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got MainWindowView Load exception.", ex);


            }
            // Everything from here on runs after the guarded block, whether or not it completed.
            StateChanged += MainWindow_StateChanged;
            tray.ShowBalloon("let's talk business...", "Welcome to Milelix ", 1000, System.Windows.Forms.ToolTipIcon.Info);
            // Must precede LoadUserStatusCombo, because building the combo items can call
            // createBrushesById, which reads StatusColors.
            LoadDefaultStatusColors();
            LoadUserStatusCombo();
            // Collapsed at the very end, after the height setting above has been applied.
            PopupButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Any change to Normal or Maximized, such as restoring from the taskbar or tray, hands
        /// focus back through MainFocus; minimizing does nothing.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                MainFocus();
            }
        }

        /// <summary>
        /// Rebuilds every combo item, then reselects by position. The index counts the disabled
        /// separator item, so for statuses with ids 1, 2 and -1 the sign-out entry sits at index 3,
        /// not 2.
        /// </summary>
        public void ReLoadUserStatusCombo(int selectedItem)
        {
            try
            {
                AddUIContentToUserStatusCombo();
                UserStatusCombo.SelectedIndex = selectedItem;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ReLoadUserStatusCombo exception", ex);
            }
        }

        // This process have to be called only once, on software app launch.
        public void LoadUserStatusCombo()
        {
            bool userLoginStatusEnabled = Properties.Settings.Default.HaveUserLoginStatus;
            bool disableAgentStatus = Properties.Settings.Default.DisableAgentStatus;

            ComboBoxUserStatusIsEnabled.Value = !disableAgentStatus;

            try
            {
                AddUIContentToUserStatusCombo(); // Use cache
                if (UserStatusCombo.Items.Count > 0) NotifyUserStatusLoadingVisibility.Value = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("LoadUserStatusComboErrorException exception", ex);
            }
            
            bool isIndexChanged = false;
            // When login status is turned off, status id 1 is selected regardless of the
            // configured default.
            int defaultLoginStatusId = userLoginStatusEnabled ? Properties.Settings.Default.DefaultUserLoginStatus : 1;
            try
            {
                // Matches items by the id stored in DataContext. Convert.ToInt32 turns a null
                // DataContext into 0, and the separator's -2 cannot equal a real status id taken
                // from the list.
                foreach (Object item in UserStatusCombo.Items)
                {
                    if (Convert.ToInt32(((System.Windows.Controls.ComboBoxItem)item)?.DataContext) == defaultLoginStatusId) { 
                        // For id 1 the selection is cleared first. That way SelectedItem actually
                        // changes, and SelectionChanged handlers run even if that item was already
                        // selected.
                        if (defaultLoginStatusId == 1)
                        {
                            UserStatusCombo.SelectedItem = null;
                        }
                        UserStatusCombo.SelectedItem = item;
                        isIndexChanged = true;
                        LastStatus ="";
                    }
                    // Updated on every pass of the loop, so after it finishes this holds the final
                    // SelectedIndex, or -1 if no item matched.
                    NotifySelectedIndex.Value = UserStatusCombo.SelectedIndex;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("LoadUserStatusCombo Status set exception", ex);
            }
            finally
            {
                // Runs even after an exception. If SelectedItem is null, the comparison sees 0. A
                // mismatch is logged as an error only when no item matched in the loop.
                if (Convert.ToInt32(((ComboBoxItem)UserStatusCombo.SelectedItem)?.DataContext) == defaultLoginStatusId) {
                    MilelixLogger.LOGGER.Trace("LoadUserStatusCombo Status was changed to ID " + defaultLoginStatusId);
                }
                else
                {
                    if (!isIndexChanged)  MilelixLogger.LOGGER.ErrorException("LoadUserStatusCombo exception", new Exception("UserStatusCombo.Items does not contain new Status ID " + defaultLoginStatusId));
                }
            }
        }

        /// <summary>
        /// Clears the combo and adds one item per status in list order. If the cached list is null
        /// the combo is left empty, and LoadUserStatusCombo then keeps the loading indicator
        /// visible.
        /// </summary>
        private void AddUIContentToUserStatusCombo()
        {
            List<LoginStatus> loginStatusColl = LoginStatusList;
            UserStatusCombo.Items.Clear();
            if (loginStatusColl != null)
            {
                // One separator element is created for each rebuild and placed inside the disabled
                // item added ahead of the sign-out entry.
                Separator separator = new Separator();
                separator.Background = new BrushConverter().ConvertFrom("#BFC5D0") as SolidColorBrush;
                
                foreach (LoginStatus status in loginStatusColl)
                {
                    StackPanel panel = new StackPanel();
                    panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    // Id -1 marks the sign-out entry: it gets the icon resource and grey text,
                    // while every other status gets an 8×8 coloured dot on a 10×10 canvas.
                    if (status.LoginStatusId != -1)
                    {
                        Canvas canvas = new Canvas();
                        canvas.Height = 10;
                        canvas.Width = 10;
                        Ellipse ellipse = new Ellipse();
                        ellipse.Width = 8;
                        ellipse.Height = 8;
                        // An empty colour or "#000" is treated as unset and resolved by status id
                        // through createBrushesById; any other value is parsed as a colour string.
                        ellipse.Fill = (string.IsNullOrEmpty(status.LoginStatusColor) || status.LoginStatusColor == "#000") ? createBrushesById(status.LoginStatusId) : new BrushConverter().ConvertFrom(status.LoginStatusColor) as SolidColorBrush;
                        canvas.Children.Add(ellipse);
                        panel.Children.Add(canvas);
                    }
                    else
                    {
                        System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                        image.Source = this.Resources["SignOutIcon"] as ImageSource;
                        panel.Children.Add(image);
                    }
                    System.Windows.Controls.Label text = new System.Windows.Controls.Label();
                    text.FontSize = 12;
                    text.Foreground = status.LoginStatusId == -1 ? new BrushConverter().ConvertFrom("#BFC5D0") as SolidColorBrush : System.Windows.Media.Brushes.White;
                    text.Content = status.LoginStatusName;
                    panel.Children.Add(text);
                    if (status.LoginStatusId == -1) //Sign Out
                    {
                        // Has DataContext -2 and IsEnabled false, so the separator can't be
                        // selected and won't match any real status id in LoadUserStatusCombo.
                        UserStatusCombo.Items.Add(new ComboBoxItem() { Content = separator, DataContext = -2, IsEnabled = false});
                    }
                    UserStatusCombo.Items.Add(new ComboBoxItem() { Content = panel, DataContext = status.LoginStatusId });
                    // Assigned after every item is added. It points to the same live Items
                    // collection each time, so the final assignment reflects the full list.
                    NotifyComboBoxItemCollection.Value = UserStatusCombo.Items;
                }
            }
        }
        
        /// <summary>
        /// Takes the first StatusColors entry whose StatusID equals the given id and parses its
        /// Color string; when no entry matches, it returns the fixed fallback colour below.
        /// </summary>
        private SolidColorBrush createBrushesById(int LoginStatusId)
        {
            StatusColorsJsonMapper.StatusColor statusColor = StatusColors.Where(c => c.StatusID == LoginStatusId).FirstOrDefault();
            if (statusColor != null)
                return new BrushConverter().ConvertFrom(statusColor.Color) as SolidColorBrush;
            else
                return new BrushConverter().ConvertFrom("#ffaacc") as SolidColorBrush;
        }
    }
}
