/*
 * Confirms leaving the program and reports the choice through its own DialogResult property.
 * Opened with a mini view, it swaps the minimize button for a switch-to-full-view button, grows
 * wider and shifts its header, and accept closes the program through the main window. Opened
 * without one, accept first sets the login status to Offline when settings enable it and the
 * status combo is not already Offline, then returns true. Minimize returns false and cancel
 * returns null.
 */
using System;
using System.Windows;
using DradaTra.Helpers;
using DradaTra.Views;

namespace DradaTra.HelpWindows
{
    /// <summary>
    /// Interaction logic for ExitDialog.xaml
    /// </summary>
    public partial class ExitDialogForm
    {
        private MainWindowView _mainWindowView;
        private DradaTra.Views.MiniStyleSoftPhoneView _miniWindow;

        /// <summary>
        /// Hides Window.DialogResult, so setting it neither ends ShowDialog nor throws on a
        /// non-modal window. Callers read this property after Close.
        /// </summary>
        public new bool? DialogResult { get; set; }

        public ExitDialogForm()
        {
            InitializeComponent();
        }

        public ExitDialogForm(MainWindowView mainWindowView, DradaTra.Views.MiniStyleSoftPhoneView miniWindow)
        {
            try
            {
                InitializeComponent();
                _mainWindowView = mainWindowView;
                _miniWindow = miniWindow;
                justMinimizeButton.Visibility = Visibility.Collapsed;
                switchToFullViewButton.Visibility = Visibility.Visible;
                // Integer division: 31 / 2 is 15, so the header moves right by 15 of the 31 added
                // pixels.
                int outWidth = 31;
                Width += outWidth;
                header.Margin = new Thickness(header.Margin.Left + outWidth / 2, header.Margin.Top, header.Margin.Right, header.Margin.Bottom);
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("ExitDialogForm Exception ", ex);
            }
        }

        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (_miniWindow != null)
            {
                // This branch neither sets DialogResult nor calls Close.
                _mainWindowView.CloseProgram();
            }
            else
            {
                MilelixLogin milelixLogin = new MilelixLogin();
                try
                {
                    // Reads the status id from the selected combo item's DataContext. A missing or
                    // non-ComboBoxItem selection throws and is only logged, so the dialog still
                    // closes with true.
                    object item = ((MainWindowView)Application.Current.MainWindow).UserStatusCombo.SelectedItem;
                    System.Windows.Controls.ComboBoxItem typeItem = (System.Windows.Controls.ComboBoxItem)item;

                    int UserStatusComboId = Convert.ToInt32(typeItem.DataContext);//contain UserStatusCombo id
                    if (Properties.Settings.Default.HaveUserLoginStatus &&
                         (!(UserStatusComboId == (int)DradaTra.Common.Enums.LoginStatus.Offline)))
                        milelixLogin.SetLoginStatus((int)DradaTra.Common.Enums.LoginStatus.Offline, false);
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("acceptButton_Click Exception ", ex);
                }
                DialogResult = true;
                Close();
            }
        }

        private void justMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_miniWindow != null)
            {
                this.Close();
            }
            else
            {
                DialogResult = null;
                this.Close();
            }
        }

        private void switchToFullViewButton_Click(object sender, RoutedEventArgs e)
        {
            (_miniWindow as DradaTra.Views.MiniStyleSoftPhoneView).ShowFullView();
            this.Close();
        }
    }
}
