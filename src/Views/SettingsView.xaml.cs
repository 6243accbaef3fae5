/*
 * Save and sign-out clicks call the view model's methods directly. Because of the hard cast, the
 * handlers throw whenever DataContext is not a SettingsViewModel.
 */
using System.Windows.Controls;

namespace DradaTra.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((DradaTra.ViewModels.SettingsViewModel)DataContext).SaveButtonClick(true);
        }

        private void SignOutButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((DradaTra.ViewModels.SettingsViewModel)DataContext).SignOutClick();
        }
    }
}
