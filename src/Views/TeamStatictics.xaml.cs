/*
 * Code-behind for a team statistics grid. It keeps a header toggle in step with sorting and moves
 * keyboard focus out of one grid column. It also sets each row's Extension selector flag when a
 * cell or combo box loses focus, and relays dropdown, focus and size events to view-model
 * commands. Exceptions in the key and focus handlers are logged instead of being raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DradaTra.Helpers;
using DradaTra.ViewModels;

namespace DradaTra.Views
{
    public partial class TeamStatictics : UserControl
    {
        public TeamStatictics()
        {
            InitializeComponent();
        }

        private void dataGridTeamStatistics_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // e.Handled is left false, so the grid's own sort still runs. Queuing the work on the
            // dispatcher lets the toggle flip and the refresh happen after that sort has been
            // applied.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The toggle is the third child of a StackPanel header. Any other kind of header
                // skips the flip, but the items are still refreshed. A null IsChecked stays null
                // when negated.
                var toggle = (e.Column.Header as StackPanel)?.Children[2] as ToggleButton;
                if (toggle != null)
                {
                    toggle.IsChecked = !toggle.IsChecked;
                }
                (sender as DataGrid).Items.Refresh();
            }));
        }

        private void dataGridTeamStatistics_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter and the Up and Down arrows keep the grid's normal row navigation.
                if (e.Key != Key.Return && e.Key != Key.Down && e.Key != Key.Up)
                {
                    var grid = sender as DataGrid;
                    var element = e.OriginalSource as UIElement;
                    // This applies only to the column shown at display index 13, and not while a
                    // TextBox is being edited. With no current column the access throws, and the
                    // catch logs it.
                    if (grid.CurrentColumn.DisplayIndex == 13 && !(element is TextBox))
                    {
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        // The key is not swallowed here, so it continues routing after focus has
                        // moved on.
                        e.Handled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: dataGridTeamStatistics_PreviewKeyDown ", ex);
            }
        }

        private void DataGridCell_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                var cell = e.OriginalSource as DataGridCell;
                if (cell != null)
                {
                    var extension = cell.DataContext as Extension;
                    if (extension != null)
                    {
                        // The flag is true only when the cell's Tag reads exactly "-1". A null or
                        // any other Tag clears it.
                        extension.IsSelectorInactive = cell.Tag?.ToString() == "-1";
                    }
                }
                else if (e.OriginalSource is ComboBox)
                {
                    var comboBox = e.OriginalSource as ComboBox;
                    if (comboBox != null)
                    {
                        var extension = comboBox.DataContext as Extension;
                        if (extension != null)
                        {
                            // When a combo box in the row loses focus, the flag is always cleared.
                            extension.IsSelectorInactive = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: DataGridCell_LostFocus ", ex);
            }
        }

        // Events that have no Command property hand their sender on to the view model's commands.
        private TeamStaticticsViewModel ViewModel => DataContext as TeamStaticticsViewModel;

        /// <summary>
        /// The sender is passed on so the command can act on the specific actions control.
        /// </summary>
        private void Actions_DropDownOpened(object sender, EventArgs e) => ViewModel?.DropDownOpenedCommand.Execute(sender);

        private void Actions_LostFocus(object sender, RoutedEventArgs e) => ViewModel?.LostFocusCommand.Execute(sender);

        private void ActionBorder_SizeChanged(object sender, SizeChangedEventArgs e) => ViewModel?.SizeChangedCommand.Execute(sender);
    }
}
