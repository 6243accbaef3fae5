using System.Windows.Controls;
using System.Windows.Input;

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
            // Marking the double-click handled keeps tree items from expanding or collapsing on
            // double-click.
            e.Handled = true;
        }
    }
}
