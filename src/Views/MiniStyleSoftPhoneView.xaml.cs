/*
 * A compact softphone window that mirrors and drives the application's main window. Most of its
 * bindable properties read through to call lists and NotifyObjects owned by MainWindowView, and
 * its buttons forward dialing, answering, declining, transfer, hold, mute, DND and status changes
 * to that window's methods. The constructor copies the pending dial number and subscribes to the
 * main window's mute and call-list change events; the Closed handler removes those handlers and
 * clears MainWindowView.MiniView. ShowFullView hands the selected status and typed number back,
 * shows the main window and closes this one. Three alert images are shown and hidden around
 * dialing, conference and merge actions.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DradaTra.Helpers;
using DradaTra.HelpWindows;
using DradaTra.Properties;
using ObservableImmutable;

namespace DradaTra.Views
{
    /// <summary>
    /// Interaction logic for MiniStyleSoftPhoneView.xaml
    /// </summary>
    public partial class MiniStyleSoftPhoneView : Window
    {
        /// <summary>
        /// These expression-bodied properties re-read the main window on each access, so bindings
        /// here follow its current objects.
        /// </summary>
        public ObservableImmutableList<ActiveCall> ActiveCalls => MainWindowView.ActiveCalls;
        public ObservableImmutableList<ActiveCall> IncomingCalls => MainWindowView.IncomingCalls;
        public NotifyObject<object> TimeCall => MainWindowView.CallTimeNotify;
        /// <summary>
        /// Owned by this window; ActiveCalls_PropertyChanged sets it to Visible only while more
        /// than one active call exists.
        /// </summary>
        public NotifyObject<Visibility> GridSplitterInTwoCallsVisibility { get; } = new NotifyObject<Visibility>();
        public NotifyObject<Visibility> GridSplitterInTwoIncomingCallsVisibility { get; } = new NotifyObject<Visibility>();
        public NotifyObject<bool> CurrentLineHoldStatus => MainWindowView.CurrentLineHoldStatus;
        public string UserName => MainWindowView.ConnectedUserLabel.Content.ToString();
        public NotifyObject<Visibility> NotifyUserStatusLoadingVisibility => MainWindowView.NotifyUserStatusLoadingVisibility;
        public NotifyObject<ItemCollection> NotifyComboBoxItemCollection => MainWindowView.NotifyComboBoxItemCollection;
        public NotifyObject<Visibility> ComboBoxUserStatusVisibility => MainWindowView.ComboBoxUserStatusVisibility;
        public NotifyObject<int> CurrentLineInCall => MainWindowView.CurrentLineInCall;
        public NotifyObject<bool> DNDStatus => MainWindowView.DND;
        public NotifyObject<bool> ComboBoxUserStatusIsEnabled => MainWindowView.ComboBoxUserStatusIsEnabled;
        /// <summary>
        /// Read once in the constructor, so a change to the setting does not affect an already open
        /// mini window.
        /// </summary>
        public Visibility DndVisibility
        {
            get
            {
                if (Settings.Default.SoftphoneDisableDND)
                {
                    return Visibility.Collapsed;
                }
                else return Visibility.Visible;
            }
        }
        /// <summary>
        /// Set only once, in the constructor; later mute changes update MuteBtn.Visibility
        /// directly.
        /// </summary>
        public NotifyObject<Visibility> MuteBtnVisibility { get; } = new NotifyObject<Visibility>();
        /// <summary>
        /// Seeded from the main window's dial box, emptied by ClearTextBox, and passed to
        /// DialButtonClick when dialing.
        /// </summary>
        public string CallNumber { get; set; }
        public NotifyObject<bool> MuteState
        {
            get
            {
                return MainWindowView.MuteState;
            }
        }
        public NotifyObject<Visibility> MuteNoMicImgVisibility
        {
            get
            {
                return MainWindowView.MuteNoMicImgVisibility;
            }
        }
        /// <summary>
        /// Casts the application's main window on every access; this throws if that window is not a
        /// MainWindowView.
        /// </summary>
        public MainWindowView MainWindowView => (MainWindowView) Application.Current.MainWindow;
        public MiniStyleSoftPhoneView()
        {
            InitializeComponent();
            DNDButtonControl.Visibility = DndVisibility;
            CallNumber = MainWindowView.DialInput.Text;
            // An empty number shows the placeholder resource instead.
            // DialInput_OnMouseLeftButtonUp and ShowFullView compare against that same resource to
            // tell the placeholder apart from a real number.
            if (CallNumber == "")
            {
                DialInput.Text = Properties.Resources.DialInputDefaultText;
            }
            else
            {
                DialInput.Text = CallNumber;
            }

            // Owning the window keeps it above the main window, and it starts centered over that
            // window.
            Owner = MainWindowView;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The mute button shows only while the no-microphone image is not Visible; for
            // example, a Visible image gives a Collapsed button. The chained assignment stores the
            // same value in MuteBtnVisibility.
            MuteBtn.Visibility = MuteBtnVisibility.Value = MuteNoMicImgVisibility.Value == Visibility.Visible? Visibility.Collapsed : Visibility.Visible;
            MuteNoMicImgVisibility.PropertyChanged += MuteNoMicImgVisibility_PropertyChanged;
            // These handlers are attached to objects the main window owns. They are removed when
            // the window closes, however it closes, so a closed mini window stops reacting.
            ActiveCalls.PropertyChanged += ActiveCalls_PropertyChanged;
            // Called once directly so the splitter matches calls already in progress before any
            // change event fires.
            ActiveCalls_PropertyChanged(ActiveCalls, null);
            // Unlike the active-call splitter, this one starts collapsed and is only recomputed
            // when the incoming list raises a change.
            GridSplitterInTwoIncomingCallsVisibility.Value = Visibility.Collapsed;
            IncomingCalls.PropertyChanged += IncomingCalls_PropertyChanged;
            Closed += (s, e) =>
            {
                MuteNoMicImgVisibility.PropertyChanged -= MuteNoMicImgVisibility_PropertyChanged;
                ActiveCalls.PropertyChanged -= ActiveCalls_PropertyChanged;
                IncomingCalls.PropertyChanged -= IncomingCalls_PropertyChanged;
                MainWindowView.MiniView = null;
            };
        }

        private void IncomingCalls_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If the sender is not such a list, the null-conditional count makes the test false
            // and the splitter collapses. Zero or one call also collapses it, while two or more
            // show it.
            ObservableImmutableList<ActiveCall> activeCalls = (sender as ObservableImmutableList<ActiveCall>);
            if (activeCalls?.Count > 1)
                GridSplitterInTwoIncomingCallsVisibility.Value = Visibility.Visible;
            else GridSplitterInTwoIncomingCallsVisibility.Value = Visibility.Collapsed;
        }

        private void ActiveCalls_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same rule for active calls: a count of 2 shows the splitter, and a count of 1 hides
            // it.
            ObservableImmutableList<ActiveCall> activeCalls = (sender as ObservableImmutableList<ActiveCall>);
            if (activeCalls?.Count > 1)
                GridSplitterInTwoCallsVisibility.Value = Visibility.Visible;
            else GridSplitterInTwoCallsVisibility.Value = Visibility.Collapsed;
        }

        private void MuteNoMicImgVisibility_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Inverse of the no-microphone image: a Collapsed image gives a Visible button, while
            // a Visible or Hidden image gives a Collapsed one.
            MuteBtn.Visibility = (sender as NotifyObject<Visibility>).Value == Visibility.Collapsed? Visibility.Visible : Visibility.Collapsed;
        }

        private void MiniStyleSoftPhoneView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same logged DragMove guard as the login window uses.
                DragMove();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("MiniStyleSoftPhoneView_OnMouseLeftButtonDown exception", ex);
            }
        }

        private void DialInput_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Return dials through the same path as the dial button; DialButton does not read its
            // null arguments.
            if (e.Key == Key.Return) DialButton(null, null);
        }

        private void UserStatusCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The change is ignored while the combo holds one item or none, which includes the
            // moment LoadCombo clears it.
            if (((ComboBox)sender).Items.Count > 1)
            {
                // Each item's DataContext holds the status ID as text. An ID of -1 closes this
                // window, opens the main window's settings and runs sign-out; any other ID goes to
                // the main window's status handler.
                int id = int.Parse(((ComboBoxItem)((ComboBox)sender).SelectedItem)?.DataContext.ToString());
                if (id == -1)
                {
                    Close();
                    MainWindowView.Settings_Button_Clicked(null, null);
                    MainWindowView.settings.SignOutClick();
                }
                else MainWindowView.UserStatusCombo_SelectionChangedFromMini(sender, e);
            }
        }

        private void DialInput_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the placeholder is cleared; a typed number stays.
            if (DialInput.Text == Properties.Resources.DialInputDefaultText)
                ClearTextBox();
        }

        /// <summary>
        /// Hides the conference and merge alerts, then refuses to dial while two or more calls are
        /// active and shows the two-calls alert. For example, a count of 0 dials directly, 1 opens
        /// a new line and then dials, and 2 stops.
        /// </summary>
        public void DialButton(object sender, RoutedEventArgs e)
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
            MergeAlertImg.Visibility = Visibility.Hidden;
            if (ActiveCalls.Count >= 2)
            {
                OnlyTwoCallsAlertImg.Visibility = Visibility.Visible;
                return;
            }
            if (ActiveCalls.Count > 0) MainWindowView.OpenNewLine();
            MainWindowView.DialButtonClick(CallNumber);
            // Both the stored number and the box are emptied after dialing; the placeholder
            // returns only when the box loses focus.
            ClearTextBox();
        }

        public void DialIncomeButton(object sender, RoutedEventArgs e)
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
            MergeAlertImg.Visibility = Visibility.Hidden;


                // The button's DataContext must be the int call ID, and it is read before the
                // two-call check.
                int id = (int) (sender as Button).DataContext;

            if (ActiveCalls.Count >= 2)
            {
                OnlyTwoCallsAlertImg.Visibility = Visibility.Visible;
                return;
            }
            MainWindowView.AnswerCallById(id);

        }

        /// <summary>
        /// Hides the two-calls alert, then declines the incoming call whose ID is the button's
        /// DataContext.
        /// </summary>
        public void HangUpIncome(object sender, RoutedEventArgs e)
        {
            OnlyTwoCallsAlertImg.Visibility = Visibility.Hidden;
            int id = (int)(sender as Button).DataContext;
            MainWindowView.DeclineCallById(id);

        }

        public void DeclineCall()
        {
            // Passes null as the number to the main window's dial handler.
            MainWindowView.DialButtonClick(null);
        }

        /// <summary>
        /// Rebuilds the mini list from new ComboBoxItems that copy Content and DataContext, because
        /// a WPF element can have only one logical parent. The selection then follows the main
        /// window's NotifySelectedIndex.
        /// </summary>
        public void LoadCombo(object sender, RoutedEventArgs e)
        {
            UserStatusComboMini.Items.Clear();
      
            foreach (var item in MainWindowView.UserStatusCombo.Items)
            {
                UserStatusComboMini.Items.Add(new ComboBoxItem() { Content = ((ComboBoxItem)item).Content, DataContext = ((ComboBoxItem)item).DataContext });
            }
            UserStatusComboMini.SelectedIndex = MainWindowView.NotifySelectedIndex.Value;
        }

        public void Trans(object sender, RoutedEventArgs e)
        {
            // Opens a transfer window for the call ID in the button's DataContext, placed at this
            // window's top-left corner and owned by it, so it stays above the mini window.
            int id = (int)(sender as Button).DataContext;
            TransferView trans = new TransferView(MainWindowView, id);
            trans.Left = this.Left;
            trans.Top = this.Top;
            trans.Owner = this;
            trans.Show();
        }

        public void MilelixSiteBtn(object sender, RoutedEventArgs e)
        {
            MainWindowView.OpenMilelixWebSite();
        }
        public void UpdateButton()
        {
            MainWindowView.CheckForUpdate();
        }
    
    /// <summary>
    /// Empties both the stored number and the box; only DialInput_LostFocus puts the placeholder
    /// back.
    /// </summary>
    public void ClearTextBox()
        {
            CallNumber = "";
            DialInput.Text = "";
        }

        public void ConferenceClick(object sender, RoutedEventArgs e)
        {
            MergeAlertImg.Visibility = Visibility.Hidden;
            OnlyTwoCallsAlertImg.Visibility = Visibility.Hidden;
            // The main window's result decides whether the conference alert shows; the other
            // alerts are hidden first, so only this action's alert can remain visible.
            ConfAlertImg.Visibility = MainWindowView.ConferenceClick(sender);
        }

        public void MergeClick(object sender, RoutedEventArgs e)
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
            OnlyTwoCallsAlertImg.Visibility = Visibility.Hidden;
            MergeAlertImg.Visibility = MainWindowView.MergeClick(sender);
        }

        public void HangUp(object sender, RoutedEventArgs e)
        {
            OnlyTwoCallsAlertImg.Visibility = Visibility.Hidden;
            var id = (int)(sender as Button).DataContext;
            MainWindowView.HangUpCall(id);
        }

        /// <summary>
        /// Toggles hold on whichever line is current, unlike the overload below, which takes a call
        /// ID from the button.
        /// </summary>
        public void HoldButton()
        {
            MainWindowView.CurrentLineHoldPressedInternal();
        }
        public void HoldButton(object sender, RoutedEventArgs e)
        {
            var id = (int)(sender as Button).DataContext;
            MainWindowView.HoldLineById(id);
            // After hold is toggled, the button's Tag becomes the matching call's OnHold value. If
            // no active call has that ID, the Tag keeps its old value.
            foreach (var item in ActiveCalls)
            {
                if (item.SessionID == id && item.OnHold)
                {
                    (sender as Button).Tag = true;
                }
                else if(item.SessionID == id && !item.OnHold) (sender as Button).Tag = false;
            }
        }

        public void DNDButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindowView.DNDInternal();
        }

        public void ShowFullView()
        {
            // Hands the chosen status index back, shows the main window, and copies the number
            // across unless it matches the placeholder, compared case-insensitively.
            MainWindowView.ReLoadUserStatusCombo(UserStatusComboMini.SelectedIndex);
            MainWindowView.Visibility = Visibility.Visible;
            if (CallNumber.ToLowerInvariant() != Properties.Resources.DialInputDefaultText.ToLowerInvariant())
                MainWindowView.DialInput.Text = CallNumber;
            // Closing releases the handlers and the main window's reference (see the constructor).
            Close();
        }

        public void ExitButtonClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the exit dialog closes; the dialog receives both the main
            // window and this one.
            ExitDialogForm exit = new ExitDialogForm(MainWindowView, this);
            exit.ShowDialog();
        }

        public void HideElement(Image element)
        {
            // Hidden keeps the image's layout space, unlike Collapsed.
            element.Visibility = Visibility.Hidden;
        }

        private void DialInput_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets the placeholder back when it loses focus; CallNumber is left
            // unchanged.
            if ((sender as TextBox).Text == "")
            {
                DialInput.Text = DradaTra.Properties.Resources.DialInputDefaultText;
            }
        }

        /// <summary>
        /// Each alert image hides itself when clicked.
        /// </summary>
        private void MergeAlertImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MergeAlertImg.Visibility = Visibility.Hidden;
        }

        private void ConfAlertImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
        }
        private void OnlyTwoCallsAlertImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OnlyTwoCallsAlertImg.Visibility = Visibility.Hidden;
        }

        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {

            // The window is hidden, and ShowFullView shows the main window again and closes it.
            Hide();
            ShowFullView();
        }

        /// <summary>
        /// Typing, key and paste handling for the dial box go to the main window's handlers, so
        /// both dial boxes apply the same input rules.
        /// </summary>
        private void DialInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            MainWindowView.DialInput_PreviewTextInput(sender,e);
        }

        private void DialInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MainWindowView.DialInput_PreviewKeyDown(sender,e);
        }

        private void DialInput_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            MainWindowView.DialInput_Pasting(sender,e);
        }

        private void MuteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Mute is toggled by the main window, with this window's button passed as the sender.
            MainWindowView.MuteButton_Click(sender, e);
        }
    }
}
