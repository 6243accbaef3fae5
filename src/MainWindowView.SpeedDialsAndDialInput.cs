/*
 * Runs the main window's speed-dial list, the dial input box, the call-recording toggles, the
 * realtime queue and team feeds, and the panel heights that follow grid resizing. The speed-dial
 * filter, the "all" button and the refresh handler all decide which collection the ListView shows.
 * SpeedDialSearch and the ListView always point at the same collection, either the full
 * SpeedDialObserv or a filtered copy of it. The dial input swaps between a placeholder text with
 * its own style and the typed number: ClearDefaultDialInput removes the placeholder, and
 * SetDefaultDialInput puts it back when the box is empty. The record handlers send an HTTP request
 * and pass the chosen call along as user state, so the completion handler can flip that call's
 * flags and swap the Record and UnRecord icons. StartRealtimeListeners replaces the whole listener
 * set on each call, and each event is routed to a view model on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Caliburn.Micro;
using Newtonsoft.Json;
using NLog;
using ObservableImmutable;
using MilelixRealtimeAPI;
using DradaTra.Enums;
using DradaTra.Helpers;
using DradaTra.Mappers;
using DradaTra.Models;
using DradaTra.Properties;
using DradaTra.SpeedDialsResources;
using DradaTra.ViewModels;
using DradaTra.Views;
using MessageBox = System.Windows.MessageBox;
using Queue = DradaTra.ViewModels.Queue;
using ResourcesPr = DradaTra.Properties.Resources;
using Screen = System.Windows.Forms.Screen;
using Timer = System.Timers.Timer;

namespace DradaTra
{
    /// <summary>
    ///     Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        #region SpeedDial CallType Filter Methods

        //Set the list of contacts to a specific type of attribute 
        private void DialComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The cast assumes the sender is a ComboBox. If the selected item is not a
                // ComboBoxItem, the chain below throws and the catch block only logs the error.
                var comboBox = sender as ComboBox;
                // An index of -1 means nothing is selected, for example after the selection is
                // cleared, and then the list is left as it is.
                if (comboBox.SelectedIndex != -1)
                {
                    var @string = (comboBox.SelectedItem as ComboBoxItem).Content as string;
                    // Everything from the first '(' onward is dropped before the enum is parsed,
                    // so an entry like "X(3)" is parsed as "X".
                    var str = @string.Split('(');
                    @string = str[0];
                    // The first entry and an empty label both mean "no filter". Every other entry
                    // filters the list by call type.
                    if (!@string.Equals("") && comboBox.SelectedIndex != 0)
                    {
                        SPEED_CALL_TYPE DialType;
                        var x = Enum.TryParse(@string, out DialType);
                        FilterSpeedDialAreShown.Value = true;
                        // The filtered result is a new list built from SpeedDialObserv, so the
                        // full collection itself is not changed. The view and SpeedDialSearch both
                        // get this copy.
                        SpeedDialList.ItemsSource = SpeedDialSearch = new ObservableImmutableList<SpeedDialItem>(SpeedDialObserv.Where(s => s.Type == DialType));
                    }
                    else
                    {
                        FilterSpeedDialAreShown.Value = false;
                        // The full collection is assigned back directly, not copied, so both
                        // references share it again.
                        SpeedDialList.ItemsSource = SpeedDialSearch = SpeedDialObserv;
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Dial ComboBox Selected Exception {0}", ex);
            }

        }

        //Show all the contacts
        private void All_Dial_Click(object sender, RoutedEventArgs e)
        {
            // The combo box sits inside the filterSection button's control template, so it has to
            // be looked up by name through that template.
            var myDataTemplate = filterSection.Template;
            var dialCombBox = (ComboBox)myDataTemplate.FindName("DialComboBox", filterSection);
            // Index 0 is the entry that DialComboBox_SelectionChanged treats as unfiltered.
            dialCombBox.SelectedIndex = 0;
            if (FilterSpeedDialAreShown.Value)
            {
                FilterSpeedDialAreShown.Value = false;
            }
            if (!AllSpeedDialAreShown.Value)
            {
                AllSpeedDialAreShown.Value = true;
            }
            // This is the same reset as the unfiltered branch of the selection handler: the view
            // and SpeedDialSearch go back to the full collection.
            SpeedDialList.ItemsSource = SpeedDialSearch = SpeedDialObserv;
        }

        //Refresh the contacts 
        private void Refresh_Speed_Dial(object sender, RoutedEventArgs e)
        {
            // The list is reloaded first, and then the filter combo is set back to its first
            // entry.
            LoadSpeedDials();
            SetFilterLoadSpeedDialsByDefault();
        }

        protected internal void SetFilterLoadSpeedDialsByDefault()
        {
            SetFilterSelectionByDefault(filterSection, "DialComboBox");
        }

        protected internal void SetFilterCallsHistoryByDefault()
        {
            SetFilterSelectionByDefault(FilterHistoryButton, "HistoryComboBox");
        }

        /// <summary>
        /// Both default-filter helpers share this step: find the ComboBox by name inside the
        /// button's template and select its first entry.
        /// </summary>
        private void SetFilterSelectionByDefault(Button button,string templateName)
        {
            var myDataTemplate = button.Template;
            var dialCombBox = (ComboBox)myDataTemplate.FindName(templateName, button);
            dialCombBox.SelectedIndex = 0;
        }

        #endregion

        #region SpeedDIal Add Contact Methods

        //Open a new prompt to add a contact
        private void Click_Add_Contact(object sender, RoutedEventArgs e)
        {
            // The add-contact window opens only when a login email is stored. An empty setting
            // returns before anything is shown.
            if (Settings.Default.MilelixLoginEmail == "") return;
            // The window is created and shown through the dispatcher, on the UI thread.
            Dispatcher.Invoke(() =>
            {
                var addContact = new AddContact(-1);
                // The new window is placed 100 units below and 340 units to the right of the main
                // window's top-left corner.
                addContact.Top = Application.Current.MainWindow.Top + 100;
                addContact.Left = Application.Current.MainWindow.Left + 340;
                addContact.Show();
            });
        }
        #endregion

        #region Dial Button Methods

        private void PopupButton_Click(object sender, RoutedEventArgs e)
        {
            // A session ID of 0 counts as "no current call", so nothing is opened in that case.
            var callId = sipController.GetCurrentCallSessionID();
            if (callId != 0)
            {
                sipController.OpenVcJsonUrl(callId, true);
            }

        }
        #endregion

        #region Dial call and sms type handler

        private void SmallDialButtonFromContact_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext holds the number. When it is null, an error sound
            // plays and an alert is shown, with 2500 passed to the alert.
            if (((Button)sender).DataContext == null)
            {
                PlayMp3("Multimedia-error");
                DialInputTextAlert("Enter a number to dial", 2500);
            }
            else
            {
                var numberOption = ((Button)sender).DataContext.ToString();
                // The number is written into DialInput and then the normal dial handler runs.
                // Dialing from a contact therefore uses the same path as a typed number, with the
                // contact button passed as sender.
                DialInput.Text = numberOption;

                DialButton_Click(sender, e);
            }
        }
        #endregion

        #region Contact Expander Method

        private void Show_Contacts(object sender, RoutedEventArgs e)
        {
            // Each contact row is a Grid that contains this button. The phone, business and home
            // grids are found by name among its logical children, and each grid toggles only when
            // its call button has a DataContext.
            var contactPanel = (((Button)sender).Parent as Grid);
            var phoneNumber = LogicalTreeHelper.FindLogicalNode(contactPanel,"PhoneNumberGrid");
            var phoneNumberCallButton = LogicalTreeHelper.FindLogicalNode(phoneNumber,"ContactCallButton");
            // The phone number grid is also compared against an empty string before it toggles.
            // The business and home grids only require a non-null DataContext.
            if (((Button)phoneNumberCallButton).DataContext != null && ((Button)phoneNumberCallButton).DataContext != "")
                CollapseUnCollapseGridElement((Grid)phoneNumber);

            var businessNumber = LogicalTreeHelper.FindLogicalNode(contactPanel,"BusinessNumberGrid");
            var businessNumberCallButton = LogicalTreeHelper.FindLogicalNode(businessNumber,"ContactCallButtonB");
            if (((Button)businessNumberCallButton).DataContext != null)
                CollapseUnCollapseGridElement((Grid)businessNumber);

            var homeNumber = LogicalTreeHelper.FindLogicalNode(contactPanel,"HomeNumberGrid");
            var homeNumberCallButton = LogicalTreeHelper.FindLogicalNode(homeNumber,"ContactCallButtonH");
            if (((Button)homeNumberCallButton).DataContext != null)
                CollapseUnCollapseGridElement((Grid)homeNumber);
        }

        /// <summary>
        /// Only a Collapsed element becomes Visible. Both Visible and Hidden become Collapsed.
        /// </summary>
        private static void CollapseUnCollapseGridElement(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
                element.Visibility = Visibility.Visible;
            else
            {
                element.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void MiniButton_Click(object sender, RoutedEventArgs e)
        {
            // The main window hides, and ShowDialog blocks here until the mini window closes.
            Hide();
            MiniView = new MiniStyleSoftPhoneView();
            MiniView.ShowDialog();
        }

        private void RecordActive_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            var fullPath = string.Empty;
            try
            {
                // The MuteUnMute setting supplies the base URL, and the call's ivrid and state are
                // added as a query string.
                fullPath = Settings.Default.MuteUnMute;
                ActiveCall target = null;

                // The first call that is not on hold is chosen, or the only call when there is
                // just one. For example, with two calls where the first is on hold, the second is
                // used. If nothing matches, the URL gets no query and target stays null.
                foreach (var call in ActiveCalls)
                    if (!call.OnHold || ActiveCalls.Count == 1)
                    {
                        // State 1 is sent from this handler and state 0 from the other one. The
                        // call's record flags are flipped when the server accepts the request.
                        fullPath = fullPath + "?ivrid=" + call.ivrid + "&state=" + 1;
                        target = call;
                        break;
                    }

                // The request body is a JsonInteractionRequest created with its default values and
                // serialized to JSON.
                using (var httpWebRequest = new CustomWebClient())
                {
                    httpWebRequest.Headers[HttpRequestHeader.Accept] = "application/json";
                    httpWebRequest.Headers[HttpRequestHeader.ContentType] = "application/json";
                    httpWebRequest.Timeout = 10;

                    var requestString = new JsonInteractionRequest();

                    var jsonString = JsonConvert.SerializeObject(requestString);

                    // Completion goes to the overload that takes UploadDataCompletedEventArgs. The
                    // chosen call is passed as the user token and comes back as e.UserState, so
                    // that call's flags can be updated.
                    httpWebRequest.UploadDataCompleted += RecordActive_OnMouseLeftButtonUp;
                    // A null method makes WebClient use its default upload method, POST.
                    httpWebRequest.UploadDataAsync(new Uri(fullPath), null, Encoding.UTF8.GetBytes(jsonString), target);
                }
            }
            catch (Exception ex)
            {
                // A URL that cannot be parsed, or a request that fails to start, is only logged,
                // and the icons stay as they were.
                MilelixLogger.LOGGER.ErrorException("RecordActive_OnMouseLeftButtonUp exception in request " + fullPath, ex);
            }

        }

        private void RecordActive_OnMouseLeftButtonUp(object sender, UploadDataCompletedEventArgs e)
        {
            MilelixLogger.LOGGER.Trace("RecordActive_OnMouseLeftButtonUp begin");
            // The error branch runs when there is an error, when there is no result, or when the
            // result is empty. Only a non-empty reply with no error switches the icons and flags.
            if (!(e.Error == null && e.Result != null) || e.Result.Length == 0)
            {
                MilelixLogger.LOGGER.Trace("RecordActive_OnMouseLeftButtonUp error :" + e.Error?.ToString());
            }
            else
            {
                try
                {
                    // Only a call that arrives as user state gets its flags changed. The icon swap
                    // still happens when target was null.
                    if (e.UserState is ActiveCall call) { call.isUnRecorded = true; call.isRecorded = false; }
                    // The dispatcher applies the icon change on the UI thread, whatever thread
                    // raised the completion.
                    Dispatcher.Invoke(() =>
                    {
                        UnRecord.Value = Visibility.Visible;
                        Record.Value = Visibility.Collapsed;
                    });
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.Error("RecordActive_OnMouseLeftButtonUp Exception :" + ex.ToString());
                }
            }
        }

        private void RecordUnActive_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var fullPath = string.Empty;
            try
            {
                fullPath = Settings.Default.MuteUnMute;
                ActiveCall target = null;

                // This selection is the reverse of the record-active handler: the first on-hold
                // call is chosen, or the only call when there is just one. With one active call
                // and one held call, the held call is used.
                foreach (var call in ActiveCalls)
                    if (call.OnHold || ActiveCalls.Count == 1)
                    {
                        // State 0 is sent, and the local flags are set to recorded when the
                        // server accepts the request.
                        fullPath = fullPath + "?ivrid=" + call.ivrid + "&state=" + 0;
                        target = call;
                        break;
                    }

                using (var httpWebRequest = new CustomWebClient())
                {
                    httpWebRequest.Headers[HttpRequestHeader.Accept] = "application/json";
                    httpWebRequest.Headers[HttpRequestHeader.ContentType] = "application/json";
                    httpWebRequest.Timeout = 10;

                    var requestString = new JsonInteractionRequest();

                    var jsonString = JsonConvert.SerializeObject(requestString);

                    // As in the record-active handler, the chosen call travels as the user token
                    // to the completion overload below.
                    httpWebRequest.UploadDataCompleted += RecordUnActive_OnMouseLeftButtonDown;
                    httpWebRequest.UploadDataAsync(new Uri(fullPath), null, Encoding.UTF8.GetBytes(jsonString), target);
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("RecordUnActive_OnMouseLeftButtonDown exception in request " + fullPath, ex);
            }
        }

        private void RecordUnActive_OnMouseLeftButtonDown(object sender, UploadDataCompletedEventArgs e)
        {
            MilelixLogger.LOGGER.Trace("RecordUnActive_OnMouseLeftButtonDown begin");
            // Success uses the same test as the record-active completion: no error, and a result
            // that is present and not empty.
            if (!(e.Error == null && e.Result != null) || e.Result.Length == 0)
            {
                MilelixLogger.LOGGER.Trace("RecordUnActive_OnMouseLeftButtonDown error :" + e.Error?.ToString());
            }
            else
            {
                try
                {
                    // The icons and the call's flags change only after a successful non-empty
                    // reply.
                    if (e.UserState is ActiveCall call) { call.isUnRecorded = false; call.isRecorded = true; }
                    Dispatcher.Invoke(() =>
                    {
                        UnRecord.Value = Visibility.Collapsed;
                        Record.Value = Visibility.Visible;
                    });
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.Error("RecordUnActive_OnMouseLeftButtonDown Exception :" + ex.ToString());
                }
            }
        }

        #region Realtime Events

        public void GetQueuesEventHandler(object sender, MilelixRealtimeResponseArgs e)
        {
            // The queue JSON is parsed into QueueMonitoringViewModel. The queue headers are then
            // refreshed inside the same dispatcher call, with null sender and args.
            Dispatcher.Invoke(() =>
            {
                QueueMonitoringViewModel.ParseQueuesFromJson(e.Data, e.Name, "");
                UploadQueuesHeaderAdditional(null, null);
            });
        }

        public void GetTeamsExtensionsEventHandler(object sender, MilelixRealtimeResponseArgs e)
        {
            // Team extension events are handed to TeamStaticticsViewModel through the dispatcher,
            // so the parsing runs on the UI thread.
            Dispatcher.Invoke(() => { TeamStaticticsViewModel.ParseExtensionsFromJson(e.Data, ""); });
        }

        public void GetTeamsExtensionEventHandler(object sender, MilelixRealtimeResponseArgs e)
        {
            Dispatcher.Invoke(() => { TeamStaticticsViewModel.ParseExtensionFromJson(e.Data); });
        }

        public void GetTeamsExtensionStatusUpdateEventHandler(object sender, MilelixRealtimeResponseArgs e)
        {
            Dispatcher.Invoke(() => { TeamStaticticsViewModel.ParseExtensionStatusUpdateFromJson(e.Data); });
        }

        /// <summary>
        /// After a log-in: listens to the service's queue and team events with the stored token.
        /// </summary>
        public void StartRealtimeListeners()
        {
            // The existing listeners are stopped and removed first, so calling this again replaces
            // the running set instead of adding to it.
            MilelixRealtimeListenerList.ForEach(listener => listener.Stop());
            MilelixRealtimeListenerList.Clear();
            // The token is read from the SQLite settings. A null token becomes an empty string,
            // and the value is URL-escaped so characters such as '&' or '+' cannot break the
            // query.
            string feed = MilelixLogin.ServiceUrl("/realtime?token=" + Uri.EscapeDataString(new DradaTra.SQLite.DB().LoadSettingFromDb().VcToken ?? ""));
            // All three listeners share one feed URL, and each subscribes to its own event name.
            var queues = new MilelixRealtimeListener(feed, "ALL_QUEUES", "QUEUE");
            queues.EventReceived += GetQueuesEventHandler;
            var extensions = new MilelixRealtimeListener(feed, "ALL_EXTENSIONS");
            extensions.EventReceived += GetTeamsExtensionsEventHandler;
            var extension = new MilelixRealtimeListener(feed, "EXTENSION");
            extension.EventReceived += (s, e) =>
            {
                // EXTENSION events are split on the JSON "reason" field. "userStatusUpdate" goes
                // to the status-update parser, and any other reason, including a missing one that
                // reads as null, goes to the single-extension parser.
                if ((string)((Newtonsoft.Json.Linq.JToken)e.Data)["reason"] == "userStatusUpdate")
                    GetTeamsExtensionStatusUpdateEventHandler(s, e);
                else
                    GetTeamsExtensionEventHandler(s, e);
            };
            // The listeners are started only after every handler has been attached.
            MilelixRealtimeListenerList.AddRange(new[] { queues, extensions, extension });
            MilelixRealtimeListenerList.ForEach(listener => listener.Start());
        }
        #endregion

        #region ButtonsTabItemHeader
        private void TabItemHeaderClick(object sender, RoutedEventArgs e)
        {
            // The sender is compared by reference with each header button. A sender that matches
            // none of them selects no tab.
            if ((sender as Button) == btHeaderTabStatistics)
                tabStatistics.IsSelected = true;
            else if ((sender as Button) == btHeadertabQueueMonitoring)
                tabQueueMonitoring.IsSelected = true;
            else if ((sender as Button) == btHeadertabTeamStatistics)
                tabTeamStatistics.IsSelected = true;
        }

        #endregion

        #region CallAndIncomingRejection

        public void RejectCallById(int sessionId)
        {
            // Rejecting a call goes through the SIP controller's invite-closed handler, with 0 for
            // the first two arguments and the session ID last.
            sipController.onInviteClosed(0, 0, sessionId);
        }

        //Create outgoing call
        public void CreateCall(string numberToCall, String numberToShow = "", String queueName = "")
        {
            // The display number and queue name default to empty strings when the caller leaves
            // them out.
            sipController.Call(numberToCall, numberToShow, queueName);
        }

        #endregion

        #region SearchTextBox methods
        private void SetFocusOnSpeedDialItem(int indexToSelect)
        {
            // Selecting the item and then scrolling it into view lets its container be generated.
            // ContainerFromIndex returns null for an item without a container, which is why the
            // null check follows.
            SpeedDialList.SelectedIndex = indexToSelect;
            SpeedDialList.ScrollIntoView(SpeedDialList.SelectedItem);
            var selectedItem = SpeedDialList.ItemContainerGenerator.ContainerFromIndex(SpeedDialList.SelectedIndex) as ListViewItem;
            if (selectedItem != null)
                selectedItem.Focus();
        }

        private void SearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // The keys are handled only when the list has items, so an empty list leaves arrow
                // keys to the search box.
                if (SpeedDialList?.Items.Count > 0)
                {
                    var keyboardFocus = e.OriginalSource as UIElement;
                    // Down jumps to the first list item. Setting Handled stops the search box from
                    // processing the key itself.
                    if (e.Key == Key.Down)
                    {
                        SetFocusOnSpeedDialItem(0);
                        e.Handled = true;
                        keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }

                    if (e.Key == Key.Up)
                    {
                        // Up focuses the last item directly when its container already exists.
                        // Otherwise the item is selected and scrolled into view so that a
                        // container is created.
                        var lastItem = SpeedDialList.ItemContainerGenerator.ContainerFromIndex(SpeedDialList.Items.Count - 1) as ListViewItem;
                        if (lastItem != null)
                        {
                            lastItem.Focus();
                        }
                        else
                        {
                            SetFocusOnSpeedDialItem(SpeedDialList.Items.Count - 1);
                        }

                        e.Handled = true;
                        keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SearchTextBox_PreviewKeyDown Exception :" + ex.ToString());
            }

        }
        #endregion

        #region ListViewSpeedDialHandlers
        private void SpeedDialList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (SpeedDialList?.Items.Count > 0)
                {
                    var keyboardFocus = e.OriginalSource as UIElement;
                    if (e.Key == Key.Down)
                    {
                        // Down on the last item, like Up on the first, moves focus to the previous
                        // element instead of leaving it stuck at the edge.
                        if (SpeedDialList?.SelectedIndex == SpeedDialList?.Items.Count - 1)
                        {
                            e.Handled = true;
                            keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                        // Both arrow keys clear _IsShowInfoClicked, and Return does the same.
                        _IsShowInfoClicked = false;
                    }

                    if (e.Key == Key.Up)
                    {
                        if (SpeedDialList?.SelectedIndex == 0)
                        {
                            e.Handled = true;
                            keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                        _IsShowInfoClicked = false;
                    }

                    if (e.Key == Key.Return)
                    {
                        // Return dials the selected item's number. With no selection, a null
                        // number is passed to the SIP controller.
                        sipController.Call(((sender as ListView)?.SelectedItem as SpeedDialItem)?.Number, "", "");
                        DialInput.Clear();
                        _IsShowInfoClicked = false;
                    }

                    if (e.Key == Key.Space)
                    {
                        // Space opens the selected item's info through Show_Info, with null
                        // arguments.
                        Show_Info(null,  null);
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("SpeedDialList_PreviewKeyDown Exception :" + ex.ToString());
            }
        }
        #endregion

        #region Dial Input Methods
        /// <summary>
        /// dial input mask to accept only numbers as input
        /// </summary>
        protected internal void DialInput_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true swallows the typed text, so only text that the regex does
            // not match reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // The regex describes disallowed input: any match anywhere in the text rejects the
            // whole text.
            return !_RegexDialInput.IsMatch(text);
        }

        protected internal void DialInput_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = sender as TextBox;
                // The placeholder text is removed before pasting, so it does not end up mixed with
                // the pasted number. The placeholder resource is used as the pattern here.
                if (Regex.IsMatch(text.Text, ResourcesPr.DialInputDefaultValue))
                {
                    text.Text = text.Text.Replace(ResourcesPr.DialInputDefaultValue, string.Empty);
                }
                var pastedText = (string)e.DataObject.GetData(typeof(string));
                // Allowed text pastes normally. Disallowed text cancels this paste and is stripped
                // of the parts matching _RegexPatternDialInput. If what remains is allowed, it
                // replaces the clipboard contents and is pasted again into DialInput.
                if (!IsTextAllowed(pastedText))
                {
                    e.CancelCommand();
                    var textNumber = Regex.Replace(pastedText, _RegexPatternDialInput, "");
                    if (IsTextAllowed(textNumber))
                    {
                        Clipboard.SetData(DataFormats.Text, textNumber); // some final paste

                        ApplicationCommands.Paste.Execute(textNumber, DialInput);
                    }

                }

            }
            else
            {
                // Data that has no string form, such as images or files, is never pasted.
                e.CancelCommand();
            }
        }

        protected internal void DialInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The space key never reaches the dial input. Every other key passes through
            // unchanged.
            if (e.Key == Key.Space)
                e.Handled = true;
            else
                e.Handled = false;
        }
        #endregion

        #region CalculateWindowHeight
        /// <summary>
        /// The new height is accepted only when it is above heightByDefault minus 10. Otherwise the
        /// current value stays. Example: with a default of 300 and a current value of 300, a diff
        /// of -20 gives 280, which is not above 290, so 300 is kept. A diff of +15 gives 315.
        /// </summary>
        protected internal double CalculateHeightOfUIElement(double diff, double property, double heightByDefault)
        {
            var heightOfElement = property + diff;
            return heightOfElement > heightByDefault - 10 ? heightOfElement : property;
        }

        /// <summary>
        /// The four height setters use the same rule, each against its own default. A panel can
        /// grow without limit but cannot shrink to 10 or more below its default.
        /// </summary>
        private void SetHeightTabCallHistory(double diff)
        {
            HeightTabCallHistory.Value = CalculateHeightOfUIElement(diff, HeightTabCallHistory.Value, _HeightTabCallHistoryByDefault);
        }

        private void SetHeightSpeedDialList(double diff)
        {
            HeightTabSpeedDialList.Value = CalculateHeightOfUIElement(diff, HeightTabSpeedDialList.Value, _HeightTabSpeedDialListByDefault);
        }

        private void SetHeightStatusLogList(double diff)
        {
            HeightStatusLogList.Value = CalculateHeightOfUIElement(diff, HeightStatusLogList.Value, _HeightStatusLogListDefault);
        }

        private void SetHeightBreaksDuration(double diff)
        {
            HeightBreaksDuration.Value = CalculateHeightOfUIElement(diff, HeightBreaksDuration.Value, _HeightBreaksDurationDefault);
        }

        private void ParentCallDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateHeightDifference(e);
        }

        private void ParentIncomingCallsDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateHeightDifference(e);
        }

        private void CalculateHeightDifference(SizeChangedEventArgs e)
        {
            try
            {
                // No resize is applied while _IsFirstLoaded is set.
                if (!_IsFirstLoaded)
                {
                    if (e.NewSize.Height != e.PreviousSize.Height)
                    {
                        // The diff is signed. For example, a grid growing from 400 to 450 gives
                        // +50, and shrinking back gives -50. The same diff goes to every panel
                        // that is not hidden or disabled.
                        var diff = e.NewSize.Height - e.PreviousSize.Height;
                        if (!Settings.Default.HideQueueMonitoring)
                            QueueMonitoringViewModel.HeightTab = diff;
                        if (!Settings.Default.HideTeamStatistics)
                            TeamStaticticsViewModel.HeightTab = diff;
                        if (!Settings.Default.DisableContacts)
                            SetHeightSpeedDialList(diff);
                        // The call history panel is resized whatever the settings are.
                        SetHeightTabCallHistory(diff);
                        if (!Settings.Default.DisableStatistics)
                        {
                            SetHeightStatusLogList(diff);
                            SetHeightBreaksDuration(diff);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("CalculateHeightDifference Exception :" + ex.ToString());
            }
        }
        #endregion

        #region History Calls Methods
        //Show a specific type of calls from a history
        private void HistoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Filtering waits until the history view exists. Before that, a selection change
                // does nothing.
                if (_CallHistoryView != null)
                {
                    var comboBox = sender as ComboBox;
                    if (comboBox.SelectedIndex != -1)
                    {
                        var @string = (comboBox.SelectedItem as ComboBoxItem).Content as string;
                        // As in the speed-dial filter, the text from '(' onward is dropped before
                        // parsing.
                        var str = @string.Split('(');
                        @string = str[0];
                        if (!@string.Equals("") && comboBox.SelectedIndex != 0)
                        {
                            CALL_HISTORY_TYPES callHistoryType;
                            // The label is upper-cased before parsing, so mixed-case text can
                            // match upper-case enum names.
                            Enum.TryParse(@string.ToUpper(), out callHistoryType);
                            // The predicate captures callHistoryType, so each new selection
                            // replaces the filter instead of adding to it.
                            _CallHistoryView.Filter = obj =>
                            {
                                var c = obj as HistoryCall;
                                return (c.CallType == callHistoryType);
                            };
                            FilterHistoryIsShown.Value = true;
                        }
                        else
                        {
                            // A null filter shows every history entry again.
                            _CallHistoryView.Filter = null;
                            FilterHistoryIsShown.Value = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("HistoryComboBox_SelectionChanged Exception", ex);
            }

        }
        #endregion

        #region LoadColorSetting Method
        // Load the default color for the switching status
        private void LoadDefaultStatusColors()
        {
            try
            {
                // The StatusColors setting holds JSON. If it cannot be deserialized, StatusColors
                // keeps its previous value and the error is logged.
                StatusColorsJsonMapper.StatusColorsList obj = JsonConvert.DeserializeObject<StatusColorsJsonMapper.StatusColorsList>(Settings.Default.StatusColors.ToString());
                StatusColors = obj.StatusColors;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("LoadDefaultStatusColors exception ", ex);

            }
        }
        #endregion

        #region MouseHandler Speeddial List
        private void SpeedDialList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the ListView clears _IsShowInfoClicked, and a press on a Button inside it
            // sets the flag. Any other sender leaves the flag as it is.
            if (sender != null)
            {
                if (sender is ListView)
                {
                    _IsShowInfoClicked = false;
                }
                else if (sender is Button)
                {
                    _IsShowInfoClicked = true;
                }
            }
        }
        #endregion

        #region Dial Input handlers

        private void DialInput_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking into the box removes the placeholder so the user can type straight
                // away.
                ClearDefaultDialInput(sender);
            }
            catch (Exception ex)
            {
               MilelixLogger.LOGGER.ErrorException("DialInput_PreviewMouseUp exception ",ex);
            }
        }

        private void DialInput_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Leaving an empty box puts the placeholder back.
                SetDefaultDialInput(sender);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("DialInput_LostFocus exception ", ex);
            }
        }
        public void ClearDefaultDialInput(object source)
        {
            // A source that is not a TextBox throws on the cast, and the calling handlers catch
            // and log that exception.
            TextBox textBox = (TextBox)source;
            if(textBox != null)
            {
                // Only the exact placeholder text is cleared. A typed number is never touched.
                if (textBox.Text == ResourcesPr.DialInputDefaultValue)
                {
                    textBox.Text = "";
                    SetStyleForDialInput(textBox);
                }
            }      
        }

        public void SetDefaultDialInput(object source)
        {
            TextBox textBox = (TextBox) source;
            if (textBox != null)
            {
                // Null or empty text gets the placeholder and its style. Together with
                // ClearDefaultDialInput, this makes a round trip between the placeholder and
                // typing states.
                if (string.IsNullOrEmpty(textBox.Text))
                {
                    textBox.Text = ResourcesPr.DialInputDefaultValue;
                    SetStyleForDefaultDialInput(textBox);
                }

            }         
        }

        /// <summary>
        /// The placeholder style centres the text at a smaller size and uses a transparent caret
        /// brush, so no caret shows over the placeholder.
        /// </summary>
        private void SetStyleForDefaultDialInput(TextBox textBox)
        {
            if(textBox != null)
            {
                textBox.HorizontalAlignment = HorizontalAlignment.Center;
                textBox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#d7d7d7"));
                textBox.FontSize = 16;
                textBox.CaretBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("Transparent"));
            }
        }

        /// <summary>
        /// The typing style aligns the text left at size 30 and makes the caret visible again,
        /// undoing the placeholder style.
        /// </summary>
        private void SetStyleForDialInput(TextBox textBox)
        {
            if(textBox!=null)
            {
                textBox.HorizontalAlignment = HorizontalAlignment.Left;
                textBox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF"));
                textBox.FontSize = 30;
                textBox.CaretBrush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF"));
            }
        }
        #endregion
    }
}
