/*
 * Shows a custom modal message window, styled by image kind, and returns which button closed it,
 * much like MessageBox.Show. Every Show overload ends in the four-argument one. That overload
 * builds a fresh window into the static _messageBox and hides the buttons outside the requested
 * set. It then sets the icon, footers, rectangles and accent colour on the window's view model,
 * places the window relative to the main window and blocks on ShowDialog. Button_Click writes the
 * static _result before closing, and Show reads it back once the dialog returns. Because the
 * window and result are static, each call replaces the previous call's window and result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DradaTra.Helpers;
using DradaTra.ViewModels;

namespace DradaTra.HelpWindows
{
    /// <summary>
    /// Interaction logic for AlertBox.xaml
    /// </summary>
    public partial class AlertBox : Window
    {
        /// <summary>
        /// This result is shared by every box and reset to No by each Show, so a box closed
        /// without one of its buttons returns No.
        /// </summary>
        private static MessageBoxResult _result = MessageBoxResult.No;

        /// <summary>
        /// Holds the window being built or shown. SetVisibilityOfButtons works on this field, so it
        /// must be assigned before that call.
        /// </summary>
        public static AlertBox _messageBox;

        public AlertBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the message kind to a button set. The two confirmation kinds give Yes/No and
        /// Yes/No/Cancel, while Information, Error and Warning all give OK only. The image passes
        /// through unchanged. Any other kind shows no window and returns No.
        /// </summary>
        public static MessageBoxResult Show(string caption, string msg, MessageBoxType type, MessageBoxImage image = MessageBoxImage.Warning)
        {
            switch (type)
            {
                case MessageBoxType.ConfirmationWithYesNo:
                    return Show(caption, msg, MessageBoxButton.YesNo, image);

                case MessageBoxType.ConfirmationWithYesNoCancel:
                    return Show(caption, msg, MessageBoxButton.YesNoCancel, image);

                case MessageBoxType.Information:
                    return Show(caption, msg, MessageBoxButton.OK, image);

                case MessageBoxType.Error:
                    return Show(caption, msg, MessageBoxButton.OK, image);

                case MessageBoxType.Warning:
                    return Show(caption, msg, MessageBoxButton.OK, image);

                default:
                    return MessageBoxResult.No;
            }
        }

        public static MessageBoxResult Show(string msg, MessageBoxType type)
        {
            // Passes an empty caption and the Warning image whatever the type.
            return Show(string.Empty, msg, type, MessageBoxImage.Warning);
        }

        public static MessageBoxResult Show(string msg)
        {
            // MessageBoxImage.None matches no case in the styling switch, so the footers,
            // rectangles and colour keep whatever the view model starts with.
            return Show(string.Empty, msg, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string caption, string text)
        {
            return Show(caption, text, MessageBoxButton.OK, MessageBoxImage.None);
        }

        /// <summary>
        /// Encodes the drawing bitmap as PNG into memory and loads it as a WPF image. The stream is
        /// rewound so the decoder reads from the start. It is not disposed here, because the image
        /// keeps it as StreamSource.
        /// </summary>
        public static BitmapImage ConvertBitmap(System.Drawing.Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            var image = new BitmapImage();
            image.BeginInit();
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();
            return image;
        }

        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button)
        {
            return Show(caption, text, button, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage image)
        {
            // Each call creates a new window and assigns the static reference before
            // SetVisibilityOfButtons reads it.
            _messageBox = new AlertBox { txtMsg = { Text = text }, MessageTitle = { Text = caption } };

            SetVisibilityOfButtons(button);

            var vm = _messageBox.DataContext as AlertBoxViewModel;
            // The icon is chosen by the image's numeric enum value.
            vm.ErrorIcon = (int)image;

            // Each image kind picks which of two footers and two rectangles show, plus an accent
            // colour. For example, NoInternet shows both footers, no rectangles and #EE4242, the
            // same colour as NoAudioDevice and AnErrorHasOccured. Kinds without a case leave all
            // of these untouched.
            switch (image)
            {
                case MessageBoxImage.Warning:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = vm.IsVisibleFirstRectangle = vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#154756";
                    break;
                case MessageBoxImage.NoInternet:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = true;
                    vm.IsVisibleFirstRectangle = vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#EE4242";
                    break;
                case MessageBoxImage.UnregistereExtension:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = true;
                    vm.IsVisibleFirstRectangle = false;
                    vm.IsVisibleSecondRectangle = true;
                    vm.Color = "#154756";
                    break;
                case MessageBoxImage.NoAudioDevice:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = true;
                    vm.IsVisibleFirstRectangle = vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#EE4242";
                    break;
                case MessageBoxImage.UserNameOrPassIsIncorrect:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = true;
                    vm.IsVisibleFirstRectangle = vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#154756";
                    break;
                case MessageBoxImage.IsAlreadyRunning:
                    vm.IsVisibleFirstFooter = vm.IsVisibleSecondFooter = false;
                    vm.IsVisibleFirstRectangle = true;
                    vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#154756";
                    break;
                case MessageBoxImage.AnErrorHasOccured:
                    vm.IsVisibleFirstFooter = false;
                    vm.IsVisibleSecondFooter = true;
                    vm.IsVisibleFirstRectangle = vm.IsVisibleSecondRectangle = false;
                    vm.Color = "#EE4242";
                    break;
            }

            // Places the box 300 below and 40 right of the main window's top-left corner, so
            // Application.Current.MainWindow must exist.
            _messageBox.Top = Application.Current.MainWindow.Top + 300;
            _messageBox.Left = Application.Current.MainWindow.Left + 40;

            _result = MessageBoxResult.No;
            // ShowDialog blocks until the window closes, and only then is _result read back, after
            // Button_Click may have set it.
            _messageBox.ShowDialog();
            return _result;
        }

        /// <summary>
        /// Collapses the buttons outside the set and focuses a default: OK for OK, Cancel for
        /// OKCancel and YesNoCancel, and No for YesNo. Any other value changes nothing.
        /// </summary>
        private static void SetVisibilityOfButtons(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    _messageBox.btnCancel.Visibility = _messageBox.btnNo.Visibility = _messageBox.btnYes.Visibility = System.Windows.Visibility.Collapsed;
                    _messageBox.btnOk.Focus();
                    break;

                case MessageBoxButton.OKCancel:
                    _messageBox.btnNo.Visibility = _messageBox.btnYes.Visibility = System.Windows.Visibility.Collapsed;
                    _messageBox.btnCancel.Focus();
                    break;

                case MessageBoxButton.YesNo:
                    _messageBox.btnOk.Visibility = _messageBox.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                    _messageBox.btnNo.Focus();
                    break;

                case MessageBoxButton.YesNoCancel:
                    _messageBox.btnOk.Visibility = System.Windows.Visibility.Collapsed;
                    _messageBox.btnCancel.Focus();
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Maps the clicked button to a result. Any other sender wired to this handler gives
            // None.
            if (sender == btnOk) _result = MessageBoxResult.OK;
            else if (sender == btnYes) _result = MessageBoxResult.Yes;
            else if (sender == btnNo) _result = MessageBoxResult.No;
            else if (sender == btnCancel) _result = MessageBoxResult.Cancel;
            else _result = MessageBoxResult.None;
            Close();
        }

        /// <summary>
        /// Lets the window be dragged by a left press anywhere on it. DragMove throws if the left
        /// button is no longer down, and that exception is logged instead of escaping.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                this.DragMove();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("Got OnMouseLeftButtonDown exception.", ex);
            }
        }
    }
}
