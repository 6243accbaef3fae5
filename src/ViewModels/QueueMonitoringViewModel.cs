/*
 * Keeps the list of call queues that the queue monitoring view binds to, and drives it from
 * incoming JSON and from UI commands. ParseQueuesFromJson builds the whole list from an
 * "ALL_QUEUES" snapshot or a JSON file, then patches one queue at a time on "QUEUE" events.
 * UpdateQueues adds a second to each call's wait text every time it runs.
 * SetQueuesHeaderAdditional fills per-queue statistics from a UTF-8 JSON payload. The commands
 * handle expanding queues, tooltips, header sorting and per-call actions, and they share
 * SelectedCall. The static timestamp helpers turn epoch seconds into "hh:mm:ss" text, and
 * TeamStaticticsViewModel also calls them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DradaTra.Helpers;
using System.Collections.Generic;
using Newtonsoft.Json;
using DradaTra.HelpWindows;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Windows.Data;
using DradaTra.Commands;
using System.Text;
using System.Windows.Controls;
using MessageBoxImage = DradaTra.HelpWindows.MessageBoxImage;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using DradaTra.Properties;

namespace DradaTra.ViewModels
{
    /// <summary>
    /// The window's view model is created in the constructor, and SelectedCall is shared state that
    /// ActionClick, QueueCall, ExitAssignTo and the QUEUE event handling all read or overwrite.
    /// </summary>
    public class QueueMonitoringViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing list of queues; ListColQueuesView is always the default collection view of
        /// whichever instance is stored here.
        /// </summary>
        ObservableCollection<QueueMain> _ListColQueues;
        ICollectionView _ListColQueuesView;

        private QueueExtensionCommand _SelectedItemChangedCommand;
        private QueueExtensionCommand _ExpandQueueCommand;
        private QueueExtensionCommand _SizeChangedCommand;
        private QueueExtensionCommand _ExitAssignToCommand;
        private QueueExtensionCommand _GoAssignToCommand;
        private QueueExtensionCommand _ColumnHeaderSortCommand;
        private QueueExtensionCommand _ExpanderMouseMoveCommand;
        private QueueExtensionCommand _ExpanderMouseLeaveCommand;

        /// <summary>
        /// Main window, cast once in the constructor and used for height calculation and for
        /// registering this view model.
        /// </summary>
        MainWindowView _MainWindowView;
        /// <summary>
        /// SizeChanged fires an action only when a border's width equals this value exactly, and
        /// WidthForActionClick exposes it read-only.
        /// </summary>
        double _WidthForActionClick = 106;
        Call _SelectedCall;

        /// <summary>
        /// Starting tab height, also passed on as the default every time HeightTab is set.
        /// </summary>
        private static readonly double _HeightTabByDefault = 490;
        private double _HeightTab = _HeightTabByDefault;
        public QueueMonitoringViewModel()
        {
            // The cast throws if the application's main window is not a MainWindowView, so this
            // view model only works inside that window.
            _MainWindowView = (MainWindowView)Application.Current.MainWindow;
            ListColQueues = new ObservableCollection<QueueMain>();
            // Registers this instance on the main window after the queue list exists, so the
            // window can reach it at once.
            _MainWindowView.QueueMonitoringViewModel = this;
            SetActions();
        }
        /// <summary>
        /// Action names whose positions are the ActionSelectedIndex values that ActionClick
        /// switches on.
        /// </summary>
        public ObservableCollection<string> GetActions { get; set; }
        public double WidthForActionClick
        {
            get { return _WidthForActionClick; }
        }


        public ObservableCollection<QueueMain> ListColQueues
        {
            get { return _ListColQueues; }
            set
            {
                _ListColQueues = value;
                // The default view belongs to the collection instance, so assigning a new
                // collection gives a new view without the sort descriptions ColumnHeaderSort added
                // to the old one.
                ListColQueuesView = System.Windows.Data.CollectionViewSource.GetDefaultView(ListColQueues);
                OnPropertyChanged(nameof(ListColQueues));
            }
        }
        /// <summary>
        /// Raising ListColQueues as well makes bindings to either property refresh when the view is
        /// swapped.
        /// </summary>
        public ICollectionView ListColQueuesView
        {
            get => _ListColQueuesView;
            set
            {
                _ListColQueuesView = value;
                OnPropertyChanged(nameof(ListColQueuesView));
                OnPropertyChanged(nameof(ListColQueues));
            }
        }
        public Call SelectedCall
        {
            get
            {
                return _SelectedCall;
            }
            set
            {
                _SelectedCall = value;
                OnPropertyChanged(nameof(SelectedCall));
            }
        }
        public double HeightTab
        {
            get { return _HeightTab; }
            set
            {
                // The stored height is whatever the main window computes from the requested value,
                // the current value and the default, not the raw value.
                _HeightTab = _MainWindowView.CalculateHeightOfUIElement(value, _HeightTab, _HeightTabByDefault);
                OnPropertyChanged(nameof(HeightTab));
            }
        }
        #region Commands
        /// <summary>
        /// Each command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public QueueExtensionCommand SelectedItemChangedCommand
        {
            get
            {
                if (_SelectedItemChangedCommand == null)
                    _SelectedItemChangedCommand = new QueueExtensionCommand((sender => SelectedItemChanged(sender)), null);
                return _SelectedItemChangedCommand;
            }
        }
        /// <summary>
        /// Any sender that is not a Call leaves SelectedCall unchanged, so selecting a queue row
        /// keeps the last selected call.
        /// </summary>
        private void SelectedItemChanged(object sender)
        {
            if (sender is Call)
            {
                SelectedCall = sender as Call;
            }
        }
        public QueueExtensionCommand ExpandQueueCommand
        {
            get
            {
                if (_ExpandQueueCommand == null)
                    _ExpandQueueCommand = new QueueExtensionCommand((sender => ExpandQueued(sender)), null);
                return _ExpandQueueCommand;
            }
        }
        public QueueExtensionCommand ExpanderMouseMoveCommand
        {
            get
            {
                if (_ExpanderMouseMoveCommand == null)
                    _ExpanderMouseMoveCommand = new QueueExtensionCommand((sender => ExpanderMouseMove(sender)), null);
                return _ExpanderMouseMoveCommand;
            }
        }
        public QueueExtensionCommand ExpanderMouseLeaveCommand
        {
            get
            {
                if (_ExpanderMouseLeaveCommand == null)
                    _ExpanderMouseLeaveCommand = new QueueExtensionCommand((sender => ExpanderMouseLeave(sender)), null);
                return _ExpanderMouseLeaveCommand;
            }
        }
        /// <summary>
        /// Shows the expander tooltip only while the pointer is within the left part of the toggle
        /// button, measured in the button's own coordinates.
        /// </summary>
        private void ExpanderMouseMove(object sender)
        {
            try
            {
                ToggleButton toggleButton = sender as ToggleButton;
                ToolTip toolTip = toggleButton.FindName("ExpanderToolTip") as ToolTip;
                if (toolTip != null)
                {
                    // For example, a pointer at X = 160 hides the tooltip and one at X = 100 shows
                    // it.
                    if (Mouse.GetPosition(toggleButton).X > 154)
                    {
                        toolTip.Visibility = Visibility.Hidden;
                    }
                    else { toolTip.Visibility = Visibility.Visible; }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ExpanderMouseMove ", ex);
            }
        }
        /// <summary>
        /// Hides the expander tooltip when the pointer leaves; a sender that is not a ToggleButton
        /// throws on FindName and is only logged.
        /// </summary>
        private void ExpanderMouseLeave(object sender)
        {
            try
            {
                ToggleButton toggleButton = sender as ToggleButton;
                ToolTip toolTip = toggleButton.FindName("ExpanderToolTip") as ToolTip;
                if (toolTip != null)
                {
                    toolTip.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ExpanderMouseLeave ", ex);
            }
        }
        /// <summary>
        /// Expands or collapses a queue's bottom grid to match the toggle button and moves the
        /// tooltip to fit the new state.
        /// </summary>
        private void ExpandQueued(object sender)
        {
            try
            {
                ToggleButton toggleButton = sender as ToggleButton;
                // A toggle whose data context is a queue sets the queue's bottom grid visibility
                // from IsChecked.
                if (toggleButton?.DataContext is QueueMain)
                {
                    var queue = toggleButton?.DataContext as QueueMain;
                    if (queue != null)
                    {
                        queue.IsVisibleGridBottom = toggleButton?.IsChecked == true;

                        // The tooltip's placement rectangle differs only in its vertical offset, 5
                        // when checked and 33 when unchecked.
                        if (toggleButton.IsChecked == true)
                        {
                            ToolTip toolTip = toggleButton.FindName("ExpanderToolTip") as ToolTip;
                            toolTip.PlacementRectangle = new Rect(44, 5, 40, 30);
                        }
                        else
                        {
                            ToolTip toolTip = toggleButton.FindName("ExpanderToolTip") as ToolTip;
                            toolTip.PlacementRectangle = new Rect(44, 33, 40, 30);
                        }
                    }
                }
                else
                {
                    // A toggle inside a call row is forced back to unchecked, so calls never stay
                    // expanded.
                    if (toggleButton?.DataContext is Call)
                    {
                        toggleButton.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ExpandQueued ", ex);
            }
        }
        public QueueExtensionCommand SizeChangedCommand
        {
            get
            {
                if (_SizeChangedCommand == null)
                    _SizeChangedCommand = new QueueExtensionCommand((sender => SizeChanged(sender)), null);
                return _SizeChangedCommand;
            }
        }
        /// <summary>
        /// A size change doubles as the trigger for the chosen call action.
        /// </summary>
        private void SizeChanged(object sender)
        {
            Border border = sender as Border;
            // All three conditions must hold: the sender is a Border, its width equals
            // _WidthForActionClick and its Tag text is "1". The border's data context text is then
            // used as the call's IvrUniqueID.
            if (border != null && border.Width == _WidthForActionClick && border.Tag.ToString() == "1")
            {
                ActionClick(border.DataContext.ToString());
            }
        }
        /// <summary>
        /// Finds the call by IvrUniqueID, makes it SelectedCall, then runs the action chosen in its
        /// combobox, with indexes matching the order in SetActions.
        /// </summary>
        private void ActionClick(string ivrUniqueID)
        {
            try
            {
                // Takes the first queue that holds a call with this ID; if none does, queue and
                // SelectedCall end up null and nothing runs.
                var queue = ListColQueues?.Where(c =>
                            c.Calls.Where(__ => __.IvrUniqueID == ivrUniqueID).Any()).FirstOrDefault();
                SelectedCall = queue?.Calls?.Where(c => c.IvrUniqueID == ivrUniqueID).FirstOrDefault();
                if (SelectedCall != null)
                {
                    switch (SelectedCall.ActionSelectedIndex)
                    {
                        case 0: //Answer
                            QueueCall(ivrUniqueID);
                            break;
                        case 1: //Move to up
                            // Moving up wraps around: with three calls, the call at index 0 goes
                            // to index 2, and the call at index 1 goes to index 0.
                            int currentIndex1 = queue.Calls.IndexOf(SelectedCall);
                            queue.Calls.Move(currentIndex1, currentIndex1 == 0 ? queue.Calls.Count - 1 : currentIndex1 - 1);
                            break;
                        case 2: //Move to down
                            // Moving down wraps the other way: with three calls, the call at index
                            // 2 goes to index 0.
                            int currentIndex2 = queue.Calls.IndexOf(SelectedCall);
                            queue.Calls.Move(currentIndex2, currentIndex2 == queue.Calls.Count - 1 ? 0 : currentIndex2 + 1);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ActionClick ", ex);
            }
        }

        public QueueExtensionCommand ExitAssignToCommand
        {
            get
            {
                if (_ExitAssignToCommand == null)
                    _ExitAssignToCommand = new QueueExtensionCommand((sender => ExitAssignTo()), null);
                return _ExitAssignToCommand;
            }
        }
        /// <summary>
        /// Closes the assign-to panel of the selected call and brings back its action combobox;
        /// with no selected call it does nothing.
        /// </summary>
        private void ExitAssignTo()
        {
            try
            {
                if (SelectedCall != null)
                {
                    SelectedCall.IsVisibleAssignToPanel = false;
                    SelectedCall.IsVisibleActionCombobox = true;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ExitAssignTo ", ex);
            }
        }
        public QueueExtensionCommand GoAssignToCommand
        {
            get
            {
                if (_GoAssignToCommand == null)
                    _GoAssignToCommand = new QueueExtensionCommand((sender => GoAssignTo(sender)), null);
                return _GoAssignToCommand;
            }
        }
        public QueueExtensionCommand ColumnHeaderSortCommand
        {
            get
            {
                if (_ColumnHeaderSortCommand == null)
                    _ColumnHeaderSortCommand = new QueueExtensionCommand((sender => ColumnHeaderSort(sender)), null);
                return _ColumnHeaderSortCommand;
            }
        }
        /// <summary>
        /// Sorts the queue view by the property whose name is the clicked button's data context
        /// text, toggling the direction on each click.
        /// </summary>
        private void ColumnHeaderSort(object sender)
        {
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    // The direction flips based only on the current first sort description,
                    // whichever column it is for. If the view is sorted ascending by one column,
                    // clicking another column sorts that column descending.
                    if (ListColQueuesView.SortDescriptions.Any())
                    {
                        if (ListColQueuesView.SortDescriptions[0].Direction == ListSortDirection.Ascending)
                        {
                            ListColQueuesView.SortDescriptions.Clear();
                            // A null data context becomes an empty property name.
                            ListColQueuesView.SortDescriptions.Add(new SortDescription((button.DataContext ?? string.Empty).ToString(), ListSortDirection.Descending));
                        }
                        else
                        {
                            ListColQueuesView.SortDescriptions.Clear();
                            ListColQueuesView.SortDescriptions.Add(new SortDescription((button.DataContext ?? string.Empty).ToString(), ListSortDirection.Ascending));
                        }
                    }
                    else
                        ListColQueuesView.SortDescriptions.Add(new SortDescription((button.DataContext ?? string.Empty).ToString(), ListSortDirection.Ascending));

                    // After every re-sort, all queues' bottom grids are collapsed.
                    foreach (var item in ListColQueuesView)
                    {
                        var queue = (item as QueueMain);
                        queue.IsVisibleGridBottom = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ColumnHeaderSort ", ex);
            }
        }
        /// <summary>
        /// Shows a warning alert box and does nothing else.
        /// </summary>
        private void GoAssignTo(object sender)
        {
            try
            {
                AlertBox.Show("Attention", "Functionality is in the development phase...", MessageBoxType.Warning, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: GoAssignTo ", ex);
            }
        }
        #endregion
        #region QueueChangesAndSynchronization
        /// <summary>
        /// Starts a call for the queued caller through the main window, using the ID with a "qp_"
        /// prefix, the caller ID and the queue name.
        /// </summary>
        private void QueueCall(string ivrUniqueID)
        {
            try
            {
                if (!String.IsNullOrEmpty(ivrUniqueID))
                {
                    var queue = ListColQueues?.Where(c =>
                        c.Calls.Where(__ => __.IvrUniqueID == ivrUniqueID).Any()).FirstOrDefault();

                    SelectedCall = queue?.Calls?.Where(c => c.IvrUniqueID == ivrUniqueID).FirstOrDefault();
                    // An empty ID, or an ID found in no queue, leaves no call created.
                    // SelectedCall is overwritten by the lookup either way.
                    if (SelectedCall != null)
                    {
                        ((MainWindowView)Application.Current.MainWindow).
                        CreateCall("qp_" + SelectedCall.IvrUniqueID, SelectedCall.CallerID, queue.QueueName);
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: QueueCall ", ex);
            }
        }
        /// <summary>
        /// Treats the value as seconds after 1970-01-01 00:00:00, with an unspecified DateTime
        /// kind; 90 gives one minute and thirty seconds past that instant.
        /// </summary>
        private static DateTime GetDateTimeFromTimeStamp(int timestamp)
        {
            return (new DateTime(1970, 1, 1, 0, 0, 0, 0)).AddSeconds(Convert.ToInt32(timestamp));
        }
        /// <summary>
        /// Parses queue data in three ways. "ALL_QUEUES" replaces the whole list. "QUEUE" patches
        /// one queue by name. A non-empty fileName appends queues read from a JSON array file. The
        /// file step runs after the event step, even when data is null. Any exception is logged and
        /// leaves the list as far as it got.
        /// </summary>
        public void ParseQueuesFromJson(object data, string eventName = "", string fileName = "")
        {
            try
            {
                if (data != null)
                {
                    // A full snapshot: the list is cleared and rebuilt with each queue's calls
                    // ordered by join time, so position 1 is the caller who joined first.
                    if (eventName == "ALL_QUEUES")
                    {
                        var result = JsonConvert.DeserializeObject<RootObject>(data.ToString());
                        List<Queue> queues = result.queues;
                        // Clearing before adding means a repeated snapshot replaces the queues
                        // rather than duplicating them.
                        if (ListColQueues.Count != 0) ListColQueues.Clear();
                        foreach (var queue in queues)
                        {
                            List<Call> listCallsSort = queue.Calls.OrderBy(c => GetDateTimeFromTimeStamp(c.JoinTimeStamp)).ToList();
                            QueueMain queueMain = new QueueMain(queue.QueueID, queue.QueueName, TimeSpan.Zero.ToString(), result.servertime);
                            queueMain.QueueHeaderAdditional.CurrentCallers = listCallsSort?.Count ?? 0;
                            AddCallToTheQueue(listCallsSort, queueMain);
                            ListColQueues.Add(queueMain);
                            OnPropertyChanged(nameof(ListColQueues));
                        }
                    }
                    else if (eventName == "QUEUE")
                    {
                        // Events are ignored until a snapshot has filled the list, because a new
                        // queue copies its color from the first existing queue.
                        if (ListColQueues.Count != 0)
                        {
                            var result = JsonConvert.DeserializeObject<RootObjectQueueEvent>(data.ToString());
                            Queue queue = result.data;
                            QueueMain queueMain = new QueueMain(queue.QueueID, queue.QueueName,
                                "", result.servertime);
                            queueMain.Color = ListColQueues[0].Color;
                            AddCallToTheQueue(queue.Calls, queueMain);
                            // The reason is upper-cased, so matching is case-insensitive. Reasons
                            // other than the four listed change nothing, even though the new queue
                            // was already built.
                            switch (result.reason.ToUpper())
                            {
                                case "JOIN":
                                    // The matching queue, by name, is replaced by the newly built
                                    // one and moved to the top of the list. Its header statistics
                                    // are kept and its caller count goes up by one.
                                    for (int i = 0; i <= ListColQueues.Count - 1; i++)
                                    {
                                        var queueToRemove = (ListColQueues[i]);
                                        if (queueToRemove.QueueName == (queueMain.QueueName))
                                        {
                                            ListColQueues.Remove(queueToRemove);
                                            // The header object is shared, not copied, so the
                                            // increment below updates the same statistics the old
                                            // queue showed.
                                            queueMain.QueueHeaderAdditional = queueToRemove.QueueHeaderAdditional;
                                            ListColQueues.Insert(0, queueMain);
                                            OnPropertyChanged(nameof(ListColQueues));
                                            queueMain.QueueHeaderAdditional.CurrentCallers++;
                                        }
                                    }
                                    break;
                                case "ABANDONED":
                                case "EXIT":
                                case "ANSWER":
                                    // On a call leaving, only the matching queue's call list is
                                    // replaced by the event's list. Unlike the snapshot, these
                                    // calls are not reordered by join time, so positions follow
                                    // the order in the message.
                                    for (int i = 0; i <= ListColQueues.Count - 1; i++)
                                    {
                                        var queueLeave = ListColQueues[i];
                                        if (queueLeave.QueueName == (queueMain.QueueName))
                                        {
                                            queueLeave.Calls = queueMain.Calls;
                                            SetMaxTimeWaiting(queueLeave);
                                            OnPropertyChanged(nameof(ListColQueues));
                                            queueLeave.QueueHeaderAdditional.CurrentCallers--;
                                        }
                                    }
                                    // The selected call may have just left, so the selection is
                                    // cleared for these reasons even when no queue matched.
                                    SelectedCall = null;
                                    break;
                            }
                        }
                    }

                }
                if (!string.IsNullOrEmpty(fileName))
                {
                    using (StreamReader r = new StreamReader(fileName))
                    {
                        string json = r.ReadToEnd();
                        // The file holds a plain JSON array of queues, unlike the wrapped objects
                        // the events use.
                        List<Queue> queues = JsonConvert.DeserializeObject<List<Queue>>(json);
                        foreach (var queue in queues)
                        {
                            List<Call> listCallsSort = queue.Calls.OrderBy(c => GetDateTimeFromTimeStamp(c.JoinTimeStamp)).ToList();
                            // With server time 0, the wait is 0 minus a positive join time, which
                            // CalculateCallTime clamps to zero. Every call from the file therefore
                            // starts at 00:00:00.
                            QueueMain queueMain = new QueueMain(queue.QueueID, queue.QueueName, "", 0);
                            foreach (var call in listCallsSort)
                            {
                                // The position is the call's index in the sorted list plus one.
                                // Element [1] is the "hh:mm:ss" wait text.
                                queueMain.Calls.Add(new Call(call.CallerID, call.CallerName, (listCallsSort.IndexOf(call) + 1).ToString(),
                                                            CalculateDifferenceTimeStamps(call.JoinTimeStamp, queueMain.ServerTime, sender: this)[1],
                                                            call.JoinTimeStamp, call.IvrUniqueID));
                            }
                            // File queues skip AddCallToTheQueue, so they are neither expanded nor
                            // given a max waiting time here.
                            queueMain.QueueHeaderAdditional.CurrentCallers = (listCallsSort?.Count ?? 0);
                            ListColQueues.Add(queueMain);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: ParseQueuesFromJson ", ex);
            }
        }
        /// <summary>
        /// Rebuilds each call with its 1-based position and wait text, and adds it to the queue.
        /// </summary>
        private void AddCallToTheQueue(List<Call> listCallsSort, QueueMain queue)
        {
            try
            {
                foreach (var call in listCallsSort)
                {
                    // The wait is the server time minus the join time: a join at 1000 and a server
                    // time of 1075 give "00:01:15".
                    queue.Calls.Add(new Call(call.CallerID, call.CallerName, (listCallsSort.IndexOf(call) + 1).ToString(),
                                                     CalculateDifferenceTimeStamps(call.JoinTimeStamp, queue.ServerTime, sender: this)[1],
                                                     call.JoinTimeStamp, call.IvrUniqueID));
                    // A queue with at least one call is expanded; an empty list leaves IsExpanded
                    // as it was.
                    if (!queue.IsExpanded) queue.IsExpanded = true;
                }
                // Runs even for an empty list, which sets the max waiting time to zero.
                SetMaxTimeWaiting(queue);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: AddCallToTheQueue ", ex);
            }
        }

        /// <summary>
        /// A join time later than the server time gives zero instead of a negative duration.
        /// </summary>
        private static TimeSpan CalculateCallTime(DateTime starttime, DateTime servertime)
        {
            TimeSpan result = servertime.Subtract(starttime);
            if (result < TimeSpan.Zero) result = TimeSpan.Zero;
            return result;
        }
        /// <summary>
        /// Fills [0] with the full TimeSpan text and [1] with "hh:mm:ss" for the two known view
        /// model senders, and leaves [2] null for the caller to set. Any other sender gets an array
        /// of three nulls.
        /// </summary>
        private static void SetCurrentStatusDurationArrayDates(int joinTimeStamp, int serverTimeStamp, object sender, out String[] datesArray)
        {
            datesArray = new string[3];
            try
            {
                // Only holds the formatted text; its zero value never reaches the array.
                String answertimeStr = TimeSpan.Zero.ToString();
                // Queue monitoring formats the Hours component, which wraps at 24: 25h 3m 4s gives
                // "01:03:04".
                if (sender is QueueMonitoringViewModel)
                {
                    var starttime = GetDateTimeFromTimeStamp(joinTimeStamp);
                    var servertime = GetDateTimeFromTimeStamp(serverTimeStamp);
                    TimeSpan durationTo = CalculateCallTime(starttime, servertime);
                    answertimeStr = string.Format("{0:D2}:{1:D2}:{2:D2}",
                    durationTo.Hours, durationTo.Minutes, durationTo.Seconds);
                    datesArray[0] = durationTo.ToString();
                    datesArray[1] = answertimeStr;
                }
                else if (sender is TeamStaticticsViewModel)
                {
                    var starttime = GetDateTimeFromTimeStamp(joinTimeStamp);
                    var servertime = GetDateTimeFromTimeStamp(serverTimeStamp);
                    TimeSpan durationTo = CalculateCallTime(starttime, servertime);
                    // Team statistics use the whole TotalHours, so hours are not wrapped: 25h 3m
                    // 4s gives "25:03:04".
                    answertimeStr = string.Format("{0:D2}:{1:D2}:{2:D2}",
                    (int)durationTo.TotalHours, durationTo.Minutes, durationTo.Seconds);
                    datesArray[0] = durationTo.ToString();
                    datesArray[1] = answertimeStr;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: SetCurrentStatusDurationArrayDates ", ex);
            }
        }
        /// <summary>
        /// Returns [0] full duration, [1] "hh:mm:ss" and [2] the epoch the duration was measured
        /// from. Queue monitoring just measures from the join time and gets [2] as null. Team
        /// statistics first choose the start epoch from the call type and representative status.
        /// Senders of any other type, and any failure, get whatever the array holds at that point.
        /// </summary>
        public static String[] CalculateDifferenceTimeStamps(int joinTimeStamp, int serverTimeStamp, Object sender,
                                                            string callType = "", int lastAnsweredCallEventEpoch = 0, int lastCallEventEpoch = 0,
                                                            int representativeStatus = 0)
        {
            String[] datesArray = new string[3];
            try
            {
                int answerCallEventEpoch = 0;
                if (sender is QueueMonitoringViewModel)
                {
                    SetCurrentStatusDurationArrayDates(joinTimeStamp, serverTimeStamp, sender, out datesArray);
                }
                else if (sender is TeamStaticticsViewModel)
                {
                    // "talking" measures from the last answered call event; every other call type
                    // measures from the last call event.
                    if (callType == "talking")
                        answerCallEventEpoch = lastAnsweredCallEventEpoch;
                    else
                        answerCallEventEpoch = lastCallEventEpoch;

                    // With no call type, status 2 gives three empty strings, and status 1 uses the
                    // later of the event epoch and the join time. Any other status uses the join
                    // time.
                    if (callType == "")
                    {
                        if (representativeStatus != 1 && representativeStatus != 2)
                        {
                            SetCurrentStatusDurationArrayDates(joinTimeStamp, serverTimeStamp, sender, out datesArray); datesArray[2] = joinTimeStamp.ToString();
                        }
                        else
                        {
                            // Taking the later value means a stale event epoch, for example 500
                            // against a join of 800, falls back to the join time.
                            if (representativeStatus == 2) datesArray[0] = datesArray[1] = datesArray[2] = String.Empty;
                            else if (answerCallEventEpoch > joinTimeStamp) { SetCurrentStatusDurationArrayDates(answerCallEventEpoch, serverTimeStamp, sender, out datesArray); datesArray[2] = answerCallEventEpoch.ToString(); }
                            else { SetCurrentStatusDurationArrayDates(joinTimeStamp, serverTimeStamp, sender, out datesArray); datesArray[2] = joinTimeStamp.ToString(); }
                        }
                    }
                    else
                    {
                        // Ringing and dialing use the same later-of-two rule as status 1.
                        if (callType == "Ringing" || callType == "Dialing")
                        {
                            if (answerCallEventEpoch > joinTimeStamp)
                            {
                                SetCurrentStatusDurationArrayDates(answerCallEventEpoch, serverTimeStamp, sender, out datesArray);
                                datesArray[2] = answerCallEventEpoch.ToString();
                            }
                            else
                            {
                                SetCurrentStatusDurationArrayDates(joinTimeStamp, serverTimeStamp, sender, out datesArray);
                                datesArray[2] = joinTimeStamp.ToString();
                            }
                        }
                        else
                        {
                            // Every other call type, "talking" included, measures from the chosen
                            // event epoch even if it is earlier than the join time.
                            SetCurrentStatusDurationArrayDates(answerCallEventEpoch, serverTimeStamp, sender, out datesArray);
                            datesArray[2] = answerCallEventEpoch.ToString();
                        }
                    }
                    return datesArray;
                }
                // Queue monitoring and any other sender return here; only team statistics return
                // inside the branch above.
                return datesArray;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: CalculateDifferenceTimeStamps ", ex);
                return datesArray;
            }
        }
        /// <summary>
        /// Adds one second to a wait string and returns [0] the TimeSpan text and [1] the display
        /// text with total hours. Both elements start as "00:00:00", so a string TimeSpan.Parse
        /// rejects returns those zeros after the exception is logged.
        /// </summary>
        public static String[] CalculateSecondsWaitingEverySecond(string secondsWaiting, int interval = 0, int serverTime = 0)
        {
            String[] datesArray = new string[2];
            try
            {
                datesArray[0] = datesArray[1] = TimeSpan.Zero.ToString();
                // With the default interval and server time of zero, the condition holds and the
                // second is always added.
                if (serverTime >= interval)
                {
                    var ts = TimeSpan.Parse(secondsWaiting).Add(new TimeSpan(0, 0, 1));
                    String secondsWaitingStr;
                    // Under ten hours the hours get two digits ("00:00:59" becomes "00:01:00").
                    // From ten hours on they print plainly ("09:59:59" becomes "10:00:00").
                    if (ts.TotalHours < 10 && ts.TotalHours >= 0)
                        secondsWaitingStr = string.Format("{0:00}:{1:D2}:{2:D2}", Math.Truncate(ts.TotalHours), ts.Minutes, ts.Seconds);
                    else
                        secondsWaitingStr = string.Format("{0:G}:{1:D2}:{2:D2}", Math.Truncate(ts.TotalHours), ts.Minutes, ts.Seconds);
                    datesArray[0] = ts.ToString();
                    datesArray[1] = secondsWaitingStr;
                }
                return datesArray;
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: CalculateSecondsWaitingEverySecond ", ex);
                return datesArray;
            }
        }
        /// <summary>
        /// Sets the queue's max waiting time to the largest wait string among its calls, leaving
        /// out calls whose caller ID equals Resources.CallerID.
        /// </summary>
        private void SetMaxTimeWaiting(QueueMain queue)
        {
            try
            {
                // Strings are compared as text, which follows time order only while every value
                // has the same fixed "hh:mm:ss" width. If every call is excluded, Max over the
                // empty sequence gives null.
                queue.MaxTimeWaiting = (queue.Calls.Count != 0 ? queue.Calls.Where(c => c.CallerID != Resources.CallerID).Max(c => c.SecondsWaiting) : TimeSpan.Zero.ToString());
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: SetMaxTimeWaiting ", ex);
            }
        }
        /// <summary>
        /// Advances every call's wait by one second per run and refreshes each queue's max. Calls
        /// whose wait equals Resources.SecondsWaiting are left unchanged.
        /// </summary>
        public void UpdateQueues()
        {
            if (ListColQueues != null && ListColQueues.Count != 0)
            {
                foreach (var queue in ListColQueues)
                {
                    foreach (var call in queue.Calls)
                    {
                        // Only element [1], the display text, is stored back, and the next run
                        // parses it again.
                        if (call.SecondsWaiting != Resources.SecondsWaiting)
                        {
                            call.SecondsWaiting = CalculateSecondsWaitingEverySecond(call.SecondsWaiting)[1];
                        }
                    }
                    SetMaxTimeWaiting(queue);
                }
            }
        }
        /// <summary>
        /// Copies per-queue statistics from a JSON payload onto queues with a matching QueueID. A
        /// null payload, or a queue ID not in the list, changes nothing.
        /// </summary>
        public void SetQueuesHeaderAdditional(string fileName, byte[] data = null)
        {
            try
            {
                if (data != null)
                {
                    // The bytes are decoded as UTF-8 before deserializing.
                    var responseJsonString = Encoding.UTF8.GetString(data);
                    ListQueueHeaderJsonMapper listQueueHeaderJsonMapper = JsonConvert.DeserializeObject<ListQueueHeaderJsonMapper>(responseJsonString);
                    foreach (var queueHeaderJsonMapper in listQueueHeaderJsonMapper.Data)
                    {
                        foreach (var queue in ListColQueues)
                        {
                            if (queue.QueueID == queueHeaderJsonMapper.queue_id)
                            {
                                queue.QueueHeaderAdditional.TotalCalls = queueHeaderJsonMapper.CallCount;
                                string maxTimeWaiting = "";
                                string avgRingTime = "";
                                // Max ring time shows only the minutes and seconds components, so
                                // 3725 seconds (1h 2m 5s) shows as "02:05".
                                if (queueHeaderJsonMapper.MaxRingTime != 0)
                                {
                                    TimeSpan timeSpan2 = TimeSpan.FromSeconds(queueHeaderJsonMapper.MaxRingTime);
                                    maxTimeWaiting = string.Format("{0:D2}:{1:D2}",
                                    timeSpan2.Minutes,
                                    timeSpan2.Seconds);
                                }
                                if (queueHeaderJsonMapper.AvgRingTime != 0)
                                {
                                    // The "hh" custom format is the Hours component, so a
                                    // 90-second average gives "00:01:30".
                                    avgRingTime = TimeSpan.FromSeconds(queueHeaderJsonMapper.AvgRingTime)
                                .ToString(@"hh\:mm\:ss");
                                }
                                // Zero seconds become fixed defaults instead of formatted zero
                                // spans.
                                queue.QueueHeaderAdditional.MaxTimeWaiting = queueHeaderJsonMapper.MaxRingTime != 0 ? maxTimeWaiting : "00:00";
                                queue.QueueHeaderAdditional.AverageWaiting = queueHeaderJsonMapper.AvgRingTime != 0 ? avgRingTime : "00:00:00";

                                queue.QueueHeaderAdditional.InSLA = queueHeaderJsonMapper.InSLACount;
                                queue.QueueHeaderAdditional.OutOfSLA = queueHeaderJsonMapper.NotInSLACount;
                                // Exit types in the order QueueHeaderAdditional takes them: 1
                                // Answered, 2 Abandoned, 3 Exited, 4 Timeout.
                                queue.QueueHeaderAdditional.Answered = (queueHeaderJsonMapper.ExitCounts.Where(c => c.billing_cdr_queue_type == 1).FirstOrDefault()?.ExitTypeCount ?? 0);
                                // An exit type missing from ExitCounts gives a count of 0; if a
                                // type appears more than once, the first entry wins.
                                queue.QueueHeaderAdditional.Exited = (queueHeaderJsonMapper.ExitCounts.Where(c => c.billing_cdr_queue_type == 3).FirstOrDefault()?.ExitTypeCount ?? 0);
                                queue.QueueHeaderAdditional.Timeout = (queueHeaderJsonMapper.ExitCounts.Where(c => c.billing_cdr_queue_type == 4).FirstOrDefault()?.ExitTypeCount ?? 0);
                                queue.QueueHeaderAdditional.Abandoned = (queueHeaderJsonMapper.ExitCounts.Where(c => c.billing_cdr_queue_type == 2).FirstOrDefault()?.ExitTypeCount ?? 0);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: SetQueuesHeaderAdditional ", ex);
            }
        }
        /// <summary>
        /// Rebuilds the action list in a fixed order: index 0 answers, 1 moves up and 2 moves down,
        /// which ActionClick relies on.
        /// </summary>
        public void SetActions()
        {
            GetActions = new ObservableCollection<string>();
            GetActions.Add("Answer");
            GetActions.Add("Move to up");
            GetActions.Add("Move to down");
        }
        #endregion
    }
}
