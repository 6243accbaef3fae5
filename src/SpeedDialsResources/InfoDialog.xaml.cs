/*
 * A short-lived info window that closes itself when it loses activation, when its close control is
 * used, or when Space, Up or Down is pressed. GetInfoDialog returns a fresh instance after closing
 * any instance passed in, and a name text block taller than one line gets tighter spacing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DradaTra.Helpers;
using DradaTra.Properties;
namespace DradaTra.SpeedDialsResources
{
    /// <summary>
    /// Interaction logic for InfoDialog.xaml
    /// </summary>
    public partial class InfoDialog : Window
    {
        /// <summary>
        /// Set before an explicit Close so that the deactivation that follows closing doesn't call
        /// Close a second time.
        /// </summary>
        private bool _IsClosed = false;

        public InfoDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A non-null argument is closed and the recursive call gets null, so it recurses once and
        /// returns a new window. Only the return value holds that window, because the caller's own
        /// variable is not changed.
        /// </summary>
        public static InfoDialog GetInfoDialog(InfoDialog _InfoDialog)
        {
            if (_InfoDialog == null)
            {
                _InfoDialog = new InfoDialog();
            }
            else
            {
                _InfoDialog.Close();
                _InfoDialog = null;
                _InfoDialog = GetInfoDialog(_InfoDialog);
            }

            return _InfoDialog;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (!_IsClosed)
                Close();
        }

        private void Close_Info(object sender, RoutedEventArgs e)
        {
            _IsClosed = true;
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Down || e.Key == Key.Up)
            {
                // Close_Info does not use its arguments, so passing null is enough.
                Close_Info(null, null);
                e.Handled = true;
            }
        }

        private void SDContactName_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the measured height goes over 27, the line height is set to 22 and 5 bottom
            // padding is added. This relies on the text block's parent being a Border.
            if (e.NewSize.Height > 27)
            {
                (sender as TextBlock).LineHeight = 22;
                (((sender as TextBlock).Parent as Border).Padding) = new Thickness(0, 0, 0, 5);
            }
        }
    }
}
