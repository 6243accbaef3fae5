/*
 * Code-behind for a queue tree view. It relays tree selection, expander mouse movement and border
 * size changes to commands on the view model taken from DataContext, and it swallows double-clicks
 * on the tree. When DataContext is not a QueueMonitoringViewModel, the relayed events do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DradaTra.ViewModels;

namespace DradaTra.Views
{
    public partial class QueueMonitoring : UserControl
    {
        public QueueMonitoring()
        {
            InitializeComponent();
        }

        private void trvQueues_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling double-click as handled keeps handlers later on the route
            // from reacting to it, unless they ask for handled events too.
            e.Handled = true;
        }

        // Events that have no Command property hand their sender on to the view model's commands.
        private QueueMonitoringViewModel ViewModel => DataContext as QueueMonitoringViewModel;

        /// <summary>
        /// This passes the newly selected item rather than the sender, so the command receives null
        /// when the selection is cleared.
        /// </summary>
        private void trvQueues_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) => ViewModel?.SelectedItemChangedCommand.Execute(e.NewValue);

        private void Expander_MouseMove(object sender, MouseEventArgs e) => ViewModel?.ExpanderMouseMoveCommand.Execute(sender);

        private void Expander_MouseLeave(object sender, MouseEventArgs e) => ViewModel?.ExpanderMouseLeaveCommand.Execute(sender);

        private void ActionBorder_SizeChanged(object sender, SizeChangedEventArgs e) => ViewModel?.SizeChangedCommand.Execute(sender);
    }
}
