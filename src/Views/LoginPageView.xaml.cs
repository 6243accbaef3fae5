/*
 * Code-behind for the login window. It lets the user drag the window and clears the username
 * placeholder or the password when those fields are clicked or focused. Loading and password key
 * presses go to the LoginPageViewModel held in DataContext. Pressing Return in the username box
 * moves focus onward instead of being passed on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DradaTra.Helpers;

namespace DradaTra.Views
{
    /// <summary>
    /// Interaction logic for LoginPageView.xaml
    /// </summary>
    public partial class LoginPageView : Window
    {

        public LoginPageView()
        {
            InitializeComponent();
        }
        private void LoginPageView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the exception is
                // logged so that a missed drag does not end the window.
                DragMove();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("LoginPageView_OnMouseLeftButtonDown exception", ex);
            }
        }
        private void LoginTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the exact placeholder text is cleared, so a username the user has already typed
            // survives a click.
            if (((sender as System.Windows.Controls.TextBox).Text) == "Enter your username / Email")
                ((sender as System.Windows.Controls.TextBox).Text) = "";
        }
        /// <summary>
        /// Any click empties the password box, so the user retypes the whole password.
        /// </summary>
        private void PasswordBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((sender as System.Windows.Controls.PasswordBox).Password) = "";
        }

        private void PasswordBox_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

            // Clears the password when focus arrives by a plain Tab or Return. With Shift held,
            // neither branch matches, so Shift+Tab back from a later field keeps the password.
            if (!e.KeyboardDevice.IsKeyDown(Key.LeftShift) && !e.KeyboardDevice.IsKeyDown(Key.RightShift) &&
                e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((sender as System.Windows.Controls.PasswordBox).Password) = "";
            }

            else if (!e.KeyboardDevice.IsKeyDown(Key.LeftShift) && !e.KeyboardDevice.IsKeyDown(Key.RightShift) &&
                     e.KeyboardDevice.IsKeyDown(Key.Return))
            {
                ((sender as System.Windows.Controls.PasswordBox).Password) = "";
            }
        }

        /// <summary>
        /// Same placeholder rule as the mouse handler, so tabbing into the field also removes the
        /// placeholder.
        /// </summary>
        private void UIElement_OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (((sender as System.Windows.Controls.TextBox).Text) == "Enter your username / Email")
                ((sender as System.Windows.Controls.TextBox).Text) = "";
        }

        /// <summary>
        /// The DataContext must be a LoginPageViewModel; any other type makes this cast throw.
        /// </summary>
        private void LoginPageView_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((DradaTra.ViewModels.LoginPageViewModel)DataContext).OnLoaded(this);
        }

        /// <summary>
        /// The key event is wrapped in a Caliburn.Micro ActionExecutionContext, and the view model
        /// reads the key from its EventArgs.
        /// </summary>
        private void PasswordBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            ((DradaTra.ViewModels.LoginPageViewModel)DataContext).PasswordBox_PreviewKeyDown(new Caliburn.Micro.ActionExecutionContext { EventArgs = e });
        }

        private void LoginTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;

            if (e.Key == Key.Return)
            {
                // Marking the event handled stops Return from reaching later handlers, and focus
                // then moves to the next control in tab order.
                e.Handled = true;
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
    }
}
