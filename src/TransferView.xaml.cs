/*
 * Dialog that transfers one call session to the number in CallNumber. Transfer passes the session
 * id and number to the main view's SendTransferBySessionId. It then hides the send button and
 * shows the result and a close button; on success it also hides the dial input.
 */
using System.Windows;
using System.Windows.Controls;

#pragma warning disable SA1300

namespace DradaTra
{
    /// <summary>
    /// Interaction logic for TransferView.xaml
    /// </summary>
    public partial class TransferView : Window
    {
        private MainWindowView _mainWindowView;
        /// <summary>
        /// Identifies the call to transfer and is fixed for the life of this dialog.
        /// </summary>
        private int _sessionId;

        public TransferView(MainWindowView mainView, int sessionId)
        {
            this.InitializeComponent();
            _mainWindowView = mainView;
            _sessionId = sessionId;
        }

        /// <summary>
        /// Read only when Transfer runs, so the value at click time is what gets sent and
        /// displayed.
        /// </summary>
        public string CallNumber { get; set; }

        public void Transfer(object sender, RoutedEventArgs e)
        {
            var success = _mainWindowView.SendTransferBySessionId(_sessionId, CallNumber);
            if (success == true)
            {
                SendTransferButton.Visibility = Visibility.Collapsed;
                CloseButton.Visibility = Visibility.Visible;
                DialInput.Visibility = Visibility.Collapsed;
                MainLabel.Content = "Transferring to: " + CallNumber;
            }
            else
            {
                // With the send button hidden, a failed transfer cannot be retried from this
                // dialog; only closing remains.
                SendTransferButton.Visibility = Visibility.Collapsed;
                MainLabel.Content = "Transferring failed";
                CloseButton.Visibility = Visibility.Visible;
            }
        }

        public void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
