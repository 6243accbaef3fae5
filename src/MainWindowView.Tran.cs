/*
 * Handles the small per-call conference and transfer buttons in the calls list, where each
 * button's DataContext holds a call's session ID. The conference button passes that ID to
 * sipController to move the call into the conference. The transfer button opens the transfer panel
 * for that call, or cancels the transfer if that call is already selected.
 * SmallTranPressedStyleChange restyles every small transfer button so that only the selected one
 * looks active, and it refreshes each button's call time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DradaTra.Helpers;

namespace DradaTra
{
    public partial class MainWindowView : Window
    {
        #region Small tran buttons

        /// <summary>
        /// Parses the button's DataContext as the session ID. A non-numeric value throws a
        /// FormatException, which is not caught here.
        /// </summary>
        private void SmallConfPressed(object sender, RoutedEventArgs e)
        {
            var dataContext = ((Button)sender).DataContext;
            sipController.MoveToConf(int.Parse(dataContext.ToString()));
        }

        private void SmallTranPressed(object sender, RoutedEventArgs e)
        {
            int sessionID;
            try
            {
                sessionID = int.Parse(((Button)sender).DataContext.ToString());

                // First throws if no active call has this session ID; the catch logs it and leaves
                // the transfer panel unchanged.
                var _callInTran = sipController.activeCallsList.Where(x => x.SessionID == sessionID).First();
                var callerID = _callInTran.CallerID;

                // Pressing the small transfer button of the call already being transferred cancels
                // the transfer instead. The comparison uses text because MainTranBtn.DataContext
                // is set to the int below.
                if (MainTranBtn.DataContext.ToString() == sessionID.ToString())
                {
                    TransferCancelButton_Click(sender, e);
                    return;
                }

                SmallTranPressedStyleChange(sessionID);
                TranLabelCaller.Content = callerID;
                TranGrid.Visibility = Visibility.Visible;
                MainTranBtn.DataContext = sessionID;
                MilelixLogger.LOGGER.Debug("SmallTranPressed, TranDialInput Focus");
                TranDialInput.Focus();
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("SmallTranPressed Fail  ", ex);
            }
        }

        /// <summary>
        /// With no argument the ID is -1, which marks no button active unless a session really has
        /// ID -1.
        /// </summary>
        private void SmallTranPressedStyleChange(int TranSessionID = -1)
        {
            foreach (var tb in FindVisualChildren<Button>(CallsData))
            {
                if (tb.Name == "SmallTranBtn")
                {
                    System.Diagnostics.Debug.WriteLine(tb + "--Name:" + tb.Name + "--DataContext:" + tb.DataContext);
                    // Invoke runs each button's update synchronously on the UI thread. The catch
                    // inside the lambda means a failure on one button, such as a call that has
                    // ended, skips only that button.
                    this.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            if (tb.DataContext.ToString() == TranSessionID.ToString())
                            {
                                tb.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("SmallTranButtonActive");
                            }
                            else
                            {
                                tb.Template = (System.Windows.Controls.ControlTemplate)this.FindResource("SmallTranButton");
                            }
                            // Sets the button's content to its call's HumanCallTime, so every call
                            // also refreshes the displayed call time.
                            tb.Content=sipController.activeCallsList.Where(x => x.SessionID == int.Parse(tb.DataContext.ToString())).First().HumanCallTime;
                        }
                        catch (Exception ex) {
                            MilelixLogger.LOGGER.ErrorException("Failed update Calltime", ex);
                        }
                    });
                }
            }
        }

        #endregion
    }
}
