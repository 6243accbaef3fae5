/*
 * Switches the window's side panels (contacts, speed dial, history, settings) and handles several
 * small window events. A panel counts as open when its Width is above 0. When a button is clicked
 * while another panel is open, the open panel is collapsed with SlideInGrid, and the target panel
 * is queued in the shared fields op, currentGrid and currentWidth. board_Completed then opens the
 * target once the collapse storyboard ends. Shown-state flags record which panel is open, and
 * opening contacts requests fresh statistics through UpdatePersonalMonitor. The remaining handlers
 * show incoming-call balloons and size the incoming-calls grid, copy a history call into the dial
 * box, reset the history filter, open a single update window and hide alert images.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DradaTra.Helpers;
using System.Windows.Media.Animation;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Diagnostics;
using DradaTra.HelpWindows;
using DradaTra.Properties;
using System.Net.Http;
using System.Net.Http.Headers;
using DradaTra.ViewModels;

namespace DradaTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// Does nothing unless ContactsButtonIsEnabled is true. For example, with history open at
        /// 310 wide, a click sets op to SlideOutGrid, currentGrid to ContactsGrid and currentWidth
        /// to 750, then collapses history over 0.2 s. When that storyboard completes,
        /// board_Completed calls SlideOutGrid(ContactsGrid, 750).
        /// </summary>
        private void ContactsButton_Click(object sender, RoutedEventArgs e)
        {
            if (ContactsButtonIsEnabled.Value)
            {
                // Clearing op first means that if no other panel is open, a later collapse
                // completes without reopening anything. A second click that closes contacts
                // therefore leaves all panels closed.
                op = null;
                // Each of the three blocks below handles one panel that may already be open. It
                // queues contacts at 750 wide to open after that panel collapses, and it updates
                // the shown flags.
                if (HistoryGrid.Width > 0)
                {
                    currentWidth = 750;
                    currentGrid = ContactsGrid;
                    op = new OpenClose(SlideOutGrid);

                    HistoryIsShown.Value = false;
                    SlideInGrid(HistoryGrid);
                    ContactsAreShown.Value = true;
                    UpdatePersonalMonitor(null, null);
                }

                if (SpeedDialGrid.Width > 0)
                {
                    currentWidth = 750;
                    currentGrid = ContactsGrid;
                    op = new OpenClose(SlideOutGrid);

                    SpeedDialTab.Value = false;
                    SlideInGrid(SpeedDialGrid);
                    ContactsAreShown.Value = true;
                    UpdatePersonalMonitor(null, null);
                }

                // Settings has no shown flag to clear, so only its collapse is started.
                if (SettingsGrid.Width > 0)
                {
                    currentWidth = 750;
                    currentGrid = ContactsGrid;
                    op = new OpenClose(SlideOutGrid);

                    SlideInGrid(SettingsGrid);
                    ContactsAreShown.Value = true;
                    UpdatePersonalMonitor(null, null);
                }

                // Width above 0 means contacts is open or still animating, so this click collapses
                // it. Otherwise it slides out at once, and the queued call from above starts a new
                // animation only if the width has not yet reached 750.
                if (ContactsGrid.Width > 0)
                {
                    SlideInGrid(ContactsGrid);

                    ContactsAreShown.Value = false;
                }
                else
                {
                    SlideOutGrid(ContactsGrid, 750);

                    ContactsAreShown.Value = true;
                    UpdatePersonalMonitor(null, null);
                }
                MainFocus();
            }
        }

        /// <summary>
        /// Same pattern as the contacts button but at 310 wide, and gated on the DisableContacts
        /// setting instead of ContactsButtonIsEnabled. The UpdatePersonalMonitor calls here follow
        /// ContactsAreShown being set to false, so they return without sending a request.
        /// </summary>
        private void SpeedDialButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Default.DisableContacts)
            {
                op = null;
                if (ContactsGrid.Width > 0)
                {
                    currentWidth = 310;
                    currentGrid = SpeedDialGrid;
                    op = new OpenClose(SlideOutGrid);

                    ContactsAreShown.Value = false;
                    SlideInGrid(ContactsGrid);
                    SpeedDialTab.Value = true;
                    UpdatePersonalMonitor(null, null);

                }

                if (HistoryGrid.Width > 0)
                {
                    currentWidth = 310;
                    currentGrid = SpeedDialGrid;
                    op = new OpenClose(SlideOutGrid);

                    HistoryIsShown.Value = false;
                    SlideInGrid(HistoryGrid);
                    SpeedDialTab.Value = true;
                    UpdatePersonalMonitor(null, null);
                }

                if (SettingsGrid.Width > 0)
                {
                    currentWidth = 310;
                    currentGrid = SpeedDialGrid;
                    op = new OpenClose(SlideOutGrid);

                    SlideInGrid(SettingsGrid);
                    SpeedDialTab.Value = true;
                    UpdatePersonalMonitor(null, null);
                }

                if (SpeedDialGrid.Width > 0)
                {
                    SlideInGrid(SpeedDialGrid);
                    SpeedDialTab.Value = false;
                }
                else
                {
                    SlideOutGrid(SpeedDialGrid, 310);
                    SpeedDialTab.Value = true;
                }
                MainFocus();
            }

        }

        /// <summary>
        /// Has no enable check. It uses the same collapse-then-queue pattern at 310 wide and never
        /// requests statistics.
        /// </summary>
        private void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            op = null;
            if (ContactsGrid.Width > 0)
            {
                currentWidth = 310;
                currentGrid = HistoryGrid;
                op = new OpenClose(SlideOutGrid);

                ContactsAreShown.Value = false;
                SlideInGrid(ContactsGrid);
                HistoryIsShown.Value = true;
            }

            if (SpeedDialGrid.Width > 0)
            {
                currentWidth = 310;
                currentGrid = HistoryGrid;
                op = new OpenClose(SlideOutGrid);

                SpeedDialTab.Value = false;
                SlideInGrid(SpeedDialGrid);
                HistoryIsShown.Value = true;
            }

            if (SettingsGrid.Width > 0)
            {
                currentWidth = 310;
                currentGrid = HistoryGrid;
                op = new OpenClose(SlideOutGrid);

                SlideInGrid(SettingsGrid);
                HistoryIsShown.Value = true;
            }

            if (HistoryGrid.Width > 0)
            {
                SlideInGrid(HistoryGrid);
                HistoryIsShown.Value = false;
            }
            else
            {
                SlideOutGrid(HistoryGrid, 310);
                HistoryIsShown.Value = true;
            }
            MainFocus();
        }

        /// <summary>
        /// Opens a panel by animating Width to the target and Opacity to 1 over 0.2 s. If Width
        /// already equals the target, nothing happens, so a repeated call does not restart the
        /// fade. The storyboard replaces board but gets no Completed handler, so opening a panel
        /// never runs op.
        /// </summary>
        private void SlideOutGrid(Grid grid, double width)
        {
            if (grid.Width != width)
            {
                // Opacity is set to 0 first so that the fade always starts from invisible.
                grid.Opacity = 0;
                var animation = new DoubleAnimation(width, new Duration(TimeSpan.FromSeconds(0.2)));
                var animation2 = new DoubleAnimation(1, new Duration(TimeSpan.FromSeconds(0.2)));
                board = new Storyboard();
                board.Children.Add(animation);
                board.Children.Add(animation2);
                Storyboard.SetTarget(animation, grid);
                Storyboard.SetTarget(animation2, grid);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Width)"));
                Storyboard.SetTargetProperty(animation2, new PropertyPath("(Opacity)"));
                board.Begin();
            }
        }

        /// <summary>
        /// Runs when a collapse storyboard from SlideInGrid ends. It calls the queued opener with
        /// currentGrid and currentWidth as they stand at that moment, so the target of the latest
        /// click is the one opened.
        /// </summary>
        private void board_Completed(object sender, EventArgs e)
        {
            if (op != null)
                op(currentGrid, currentWidth);

        }

        /// <summary>
        /// Collapses a panel by animating both Width and Opacity to 0 over 0.2 s. IsSettingsGrid
        /// replaces grid with SettingsGrid; otherwise grid must be non-null because its Width is
        /// read. An already collapsed grid gets no storyboard, so no completion fires and any
        /// queued op does not run from this call.
        /// </summary>
        public void SlideInGrid(Grid grid = null, bool IsSettingsGrid = false)
        {
            if (IsSettingsGrid)
            {
                grid = SettingsGrid;
            }
            if (grid.Width > 0)
            {
                var animation = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.2)));
                var animation2 = new DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(0.2)));
                board = new Storyboard();
                board.Children.Add(animation);
                board.Children.Add(animation2);
                Storyboard.SetTarget(animation, grid);
                Storyboard.SetTarget(animation2, grid);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Width)"));
                Storyboard.SetTargetProperty(animation2, new PropertyPath("(Opacity)"));
                // Each collapse builds a new storyboard, so the handler is attached once per
                // storyboard and fires once per collapse.
                board.Completed += new EventHandler(board_Completed);
                board.Begin();

            }
            MainFocus();
        }

        private void OpenMilelixSite(object sender, RoutedEventArgs e)
        {
            OpenMilelixWebSite();
        }

        /// <summary>
        /// Passes a fixed web address to Process.Start, which hands it to the system to open, then
        /// returns keyboard focus to the main window.
        /// </summary>
        public void OpenMilelixWebSite()
        {
            System.Diagnostics.Process.Start("http://www.softphone-vendor.example");
            MainFocus();
        }

        /// <summary>
        /// The balloon text reads "Incoming call from &lt;name&gt;-&lt;id&gt;" and uses the caller
        /// name as its title. It is shown for 5000 ms with the info icon.
        /// </summary>
        private void IncomingCallsDataBalloon(ActiveCall newCall)
        {
            tray.ShowBalloon("Incoming call from " + newCall.CallerName + "-" + newCall.CallerID, newCall.CallerName, 5000, System.Windows.Forms.ToolTipIcon.Info);
        }

        /// <summary>
        /// Only Add actions raise a balloon, and only for the first new item, so several calls
        /// added in one notification produce one balloon. A balloon failure is logged and does not
        /// stop the height update below.
        /// </summary>
        private void IncomingCallsDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    IncomingCallsDataBalloon((ActiveCall)e.NewItems[0]);
                }
            }
            catch (Exception ex1)
            {
                MilelixLogger.LOGGER.ErrorException("IncomingCallsDataBalloon Exception", ex1);
            }

            // Dispatcher.Invoke lets this run when the collection changes off the UI thread. A
            // height of NaN sizes the grid to its rows, and 0 hides it when the list is empty.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (IncomingCallsData.Items.Count > 0)
                    IncomingCallsDataGrid.Height = double.NaN;
                else
                    IncomingCallsDataGrid.Height = 0;
            }));
        }

        /// <summary>
        /// Copies the caller ID of the chosen history row into DialInput so it can be redialled.
        /// </summary>
        private void CallHistorySelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var lv = sender as ListView;
                // Clearing the selection below raises SelectionChanged again with no selected
                // item, and this return ends that nested call quietly.
                if (lv == null || lv.SelectedItem == null) return;
                // An item that is not a HistoryCall leaves call null, so the next line throws; the
                // exception is caught and logged.
                var call = lv.SelectedItem as HistoryCall;
                DialInput.Text = call.CallerID;
                ((ListView)sender).SelectedIndex = -1; //Unselect the row
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("CallHistorySelected Exception ", ex);
            }
            MainFocus();
        }

        /// <summary>
        /// Acts only while the filter is shown. It restores the default filter choices, hides the
        /// filter and removes the view's predicate so that every history call is listed again.
        /// </summary>
        private void CallHistoryFilterAll(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FilterHistoryIsShown.Value)
                {
                    SetFilterCallsHistoryByDefault();
                    FilterHistoryIsShown.Value = false;
                    _CallHistoryView.Filter = null;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("CallHistoryFilterAll exception", ex);
            }
            MainFocus();
        }

        private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdate();
        }

        /// <summary>
        /// Allows one update window at a time: while updateWindow holds a window, further calls
        /// return at once. Setting Owner to this keeps the window above the main window and closes
        /// it along with it. Failures are logged, not thrown.
        /// </summary>
        public void CheckForUpdate()
        {
            try
            {
                if (updateWindow != null)
                    return;
                updateWindow = new UpdateWindow();
                updateWindow.Owner = this;
                updateWindow.Show();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("CheckForUpdate exception  ", ex);
            }
        }

        /// <summary>
        /// Clicking the merge alert image dismisses it.
        /// </summary>
        private void MergeAlertImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MergeAlertImg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Clicking the conference alert image dismisses it.
        /// </summary>
        private void ConfAlertImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ConferenceButton_Click calls this before showing its alert, so the conference alert is
        /// not shown alongside a stale merge alert.
        /// </summary>
        private void ClearAllAlert()
        {
            ConfAlertImg.Visibility = Visibility.Hidden;
            MergeAlertImg.Visibility = Visibility.Hidden;
        }
    }
}
