using System.Windows.Controls;

namespace DradaTra.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            // Builds the named combo boxes that Caliburn.Micro binds to view-model members by
            // name.
            InitializeComponent();
        }
    }
}
