/*
 * Covers the conference action, the sound-level and timer-driven refresh handlers, and web
 * requests for statistics, queue header fields and login-token refresh. The refresh handlers use
 * Dispatcher.Invoke so that timers or background events can update the UI. Each web request posts
 * the empty JSON object {} with JSON Accept and Content-Type headers through
 * WebClient.UploadDataAsync. Its reply goes to a completion handler: UpdateStatistics,
 * UpdateQueuesHeaderAdditional, or one bound to UpdateLoginToken. Every request attempt ends with
 * a forced garbage collection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DradaTra.Helpers;
using System.Windows.Media.Animation;
using System.Net;
using Newtonsoft.Json;
using System.Text;
using System.Diagnostics;
using DradaTra.HelpWindows;
using DradaTra.Properties;
using System.Net.Http;
using System.Net.Http.Headers;
using DradaTra.ViewModels;

namespace DradaTra
{
    public partial class MainWindowView : Window
    {
        /// <summary>
        /// This function is called when user tell the phone to conference 
        /// </summary>
        /// <param name="elementToShow"></param>
        /// <returns></returns>
        internal Visibility ConferenceClick(Object elementToShow)
        {
            // Resetting to Hidden keeps an earlier failure from being reported again. Passing no
            // event args routes the error path to this field, and Dispatcher.Invoke finishes
            // before the handler returns. With one active call this returns Visible; with two or
            // more it returns Hidden.
            _IsVisibleConfInMiniView = System.Windows.Visibility.Hidden;
            ConferenceButton_Click(elementToShow, null);
            return _IsVisibleConfInMiniView;
        }


        /// <summary>
        /// Needs at least two active calls to merge. With fewer it plays an error sound and shows
        /// the alert: on the main window for a real click, or through _IsVisibleConfInMiniView
        /// when e is null.
        /// </summary>
        private void ConferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (sipController.activeCallsList.Count < 2)
            {
                PlayMp3("Multimedia-error");
                // ClearAllAlert runs first, so the merge alert is not shown next to the conference
                // alert.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ClearAllAlert();
                    if (e != null)
                        ConfAlertImg.Visibility = Visibility.Visible;
                    else
                    {
                        _IsVisibleConfInMiniView = System.Windows.Visibility.Visible;
                    }
                }));
                MainFocus();
            }
            else
            {
                try
                {
                    // If ConferenceAllCalls throws, the exception is logged and MainFocus is
                    // skipped.
                    sipController.ConferenceAllCalls();
                    MainFocus();
                }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.ErrorException("Got ConferenceButton_Click in sipController.ConferenceAllCalls()  exception.", ex);
                }
            }
        }


        /// <summary>
        /// The flag keeps overlapping calls from reading the levels concurrently: a call made while
        /// another is running returns at once. The flag is cleared after both steps, whether or not
        /// they failed.
        /// </summary>
        private void UpdateSoundLevel(object sender, EventArgs e)
        {
            if (UpdateSoundLevelIsRunning)
            {
                return;
            }
            UpdateSoundLevelIsRunning = true;
            // Both levels start at 0, so after a failed read the update calls still receive
            // defined values.
            Int32 speakervol = 0;
            Int32 micvol = 0;
            try
            {
                sipController.GetMicVolLevel(out micvol, out speakervol);
            }
            catch (Exception ex)
            {
                UpdateSoundLevelIsRunning = false;
                MilelixLogger.LOGGER.ErrorException("Got  exception in  sipController.GetMicVolLevel UpdateSoundLevel", ex);
            }
            try
            {
                UpdateMicLevel(micvol);
                UpdateSpeakerLevel(speakervol);
            }

            catch (Exception ex)
            {
                UpdateSoundLevelIsRunning = false;
                MilelixLogger.LOGGER.ErrorException("Got UpdateSoundLevel exception.", ex);
            }
            UpdateSoundLevelIsRunning = false;
        }

        /// <summary>
        /// The null defaults allow both direct calls and event-driven calls. The work is marshalled
        /// onto the UI thread.
        /// </summary>
        private void UpdateQueuesTime(object sender = null, EventArgs e = null)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                QueueMonitoringViewModel.UpdateQueues();
            }));
        }

        private void UpdateTeamExtensionsTime(object sender = null, EventArgs e = null)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                TeamStaticticsViewModel.UpdateTimeInfo();
            }));
        }

        #region Statistic

        /// <summary>
        /// Requests personal statistics only when statistics are enabled and the contacts panel is
        /// shown. ContactsButton_Click sets ContactsAreShown before calling this, so opening
        /// contacts triggers a request.
        /// </summary>
        private void UpdatePersonalMonitor(object sender = null, EventArgs e = null)
        {
            if (!Settings.Default.DisableStatistics)
            {
                if (!ContactsAreShown.Value)
                {
                    MilelixLogger.LOGGER.Trace("UpdatePersonalMonitor return : ContactsAreShown.Value is false");
                    return;
                }
                try
                {
                    using (var client = new WebClient())
                    {
                        MilelixLogger.LOGGER.Trace("UpdatePersonalMonitor sending :");
                        client.Headers[HttpRequestHeader.Accept] = "application/json";
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        var s = JsonConvert.SerializeObject(new { });
                        client.UploadDataCompleted += new UploadDataCompletedEventHandler(UpdateStatistics);
                        // The address is StatisticsUrl followed by ?code= and the user code. For a
                        // StatisticsUrl of …/stats, the request goes to …/stats?code=<user code>.
                        client.UploadDataAsync(new Uri(Settings.Default.StatisticsUrl + "?code=" + Settings.Default.MilelixUserCode), UTF8Encoding.UTF8.GetBytes(s));
                        MilelixLogger.LOGGER.Trace("UpdatePersonalMonitor sending sent :");
                    }
                }
                catch (Exception ex2)
                {
                    MilelixLogger.LOGGER.Error("UpdatePersonalMonitor Exception :" + ex2.ToString());
                }
                finally
                {
                    // Runs after every request attempt, including failed ones.
                    GC.Collect();
                }
            }
        }


        /// <summary>
        /// Sends the request only when queue monitoring is visible, a login token exists and a
        /// header URL is configured. The token is sent as a Bearer authorization header.
        /// </summary>
        private void UploadQueuesHeaderAdditional(object sender = null, EventArgs e = null)
        {
            if (!Settings.Default.HideQueueMonitoring && !string.IsNullOrEmpty(MilelixLoginTokenInfo?.Token))
            {
                if (!string.IsNullOrEmpty(Settings.Default.QueuesHeaderAdditionalUrl))
                {
                    try
                    {
                        using (var client = new WebClient())
                        {
                            MilelixLogger.LOGGER.Trace("Begin upload queues header additional field from API :");
                            client.Headers[HttpRequestHeader.Accept] = "application/json";
                            client.Headers[HttpRequestHeader.ContentType] = "application/json";
                            client.Headers[HttpRequestHeader.Authorization] = "Bearer " + MilelixLoginTokenInfo.Token;
                            var s = JsonConvert.SerializeObject(new { });
                            client.UploadDataCompleted += new UploadDataCompletedEventHandler(UpdateQueuesHeaderAdditional);
                            client.UploadDataAsync(new Uri(Settings.Default.QueuesHeaderAdditionalUrl), UTF8Encoding.UTF8.GetBytes(s));
                            MilelixLogger.LOGGER.Trace("End of uploading queues header additional field from API:");
                        }
                    }
                    catch (Exception ex2)
                    {
                        MilelixLogger.LOGGER.Error("UploadQueuesHeaderAdditional Exception :" + ex2.ToString());
                    }
                    finally
                    {
                        GC.Collect();
                    }
                }
            }
        }


        /// <summary>
        /// Passes the reply bytes to the queue view model only when there is no error and the reply
        /// is non-empty. The hand-off runs on the UI thread. When the error is null but the reply
        /// is empty, the trace line ends with an empty error text.
        /// </summary>
        private void UpdateQueuesHeaderAdditional(object sender, UploadDataCompletedEventArgs e)
        {
            MilelixLogger.LOGGER.Trace("UpdateQueuesHeaderAdditional begin");
            if (e.Error == null && e.Result != null && e.Result.Length > 0)
            {
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                         QueueMonitoringViewModel.SetQueuesHeaderAdditional(null, e.Result);
                    }));
                }
                catch (Exception ex2)
                {
                    MilelixLogger.LOGGER.Error("UpdateQueuesHeaderAdditional Exception :" + ex2.ToString());
                    System.Diagnostics.Debug.WriteLine(ex2.ToString());
                }
            }
            else
                MilelixLogger.LOGGER.Trace("UpdateQueuesHeaderAdditional error :" + e.Error?.ToString());
        }

        /// <summary>
        /// This method will refresh the  token  to get the new TokenExpiry date or RefreshTokenExpiry
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdateLoginToken(object sender, EventArgs e)
        {
            // Skipped after logout or when no token info or TokenExpiry is set. Both expiry
            // strings are parsed with Convert.ToDateTime and compared with the local time.
            if (!IsLogOut)
            {
                if (MilelixLoginTokenInfo != null)
                {
                    if (!string.IsNullOrEmpty(MilelixLoginTokenInfo.TokenExpiry))
                    {
                        MilelixLogger.LOGGER.Trace("Difference between TokenExpiry date and Current date " + Math.Round((Convert.ToDateTime(MilelixLoginTokenInfo.TokenExpiry).Subtract(DateTime.Now).TotalHours)).ToString());
                        // Hours until expiry are rounded with Math.Round, which rounds halves to
                        // even. For example, 1 h 20 min gives 1.33, which rounds to 1, so a
                        // refresh is attempted. 1 h 40 min gives 1.67, which rounds to 2, so
                        // nothing happens. Exactly 1.5 rounds to 2, and tokens already expired
                        // give negative values that also pass.
                        if (Math.Round((Convert.ToDateTime(MilelixLoginTokenInfo.TokenExpiry).Subtract(DateTime.Now).TotalHours)) <= 1)
                        {
                            // The refresh token must still be valid by more than half an hour. For
                            // example, 0.5 h rounds to 0 and fails the > 0 test, while 0.6 h
                            // rounds to 1 and passes.
                            if (!string.IsNullOrEmpty(MilelixLoginTokenInfo.RefreshTokenExpiry) && Math.Round((Convert.ToDateTime(MilelixLoginTokenInfo.RefreshTokenExpiry).Subtract(DateTime.Now).TotalHours)) > 0)
                            {
                                try
                                {
                                    using (var client = new WebClient())
                                    {
                                        MilelixLogger.LOGGER.Trace("Begin upload RefreshToken info from API :");
                                        client.Headers[HttpRequestHeader.Accept] = "application/json";
                                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                                        // The request authenticates with the refresh token, not
                                        // the access token.
                                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + MilelixLoginTokenInfo.RefreshToken;
                                        var s = JsonConvert.SerializeObject(new { });
                                        client.UploadDataCompleted += new UploadDataCompletedEventHandler(UpdateLoginToken);
                                        client.UploadDataAsync(new Uri(Settings.Default.RefreshTokenUrl), UTF8Encoding.UTF8.GetBytes(s));
                                        MilelixLogger.LOGGER.Trace("End upload RefreshToken info from API");
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    MilelixLogger.LOGGER.Error("UpdateLoginToken Exception :" + ex2.ToString());
                                }
                                finally
                                {
                                    GC.Collect();
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
