/*
 * Turns server responses into main-window state and keeps the softphone connected. Two
 * upload-completion handlers decode a byte response on the UI thread. One stores fresh login
 * tokens and starts a relogin; the other fills the break bars, call counters and incoming/outgoing
 * split. UpdateStatistics stores DashboardStatistics and LastStatisticsUpdate, which
 * TimerTickStatistics then uses to keep the shift clock moving between server updates. The power
 * and network handlers stop the timers, reconnect SIP when a user name is set, and restart the
 * timers; the remaining helpers play click sounds, drive level meters, walk the visual tree and
 * skip hidden tabs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using NAudio.Wave;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MilelixRealtimeAPI;
using DradaTra.Helpers;
using DradaTra.Models;
using DradaTra.Views;
using DradaTra.SQLite;
using static DradaTra.Helpers.MilelixLogin;
using System.Net.NetworkInformation;
namespace DradaTra
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : Window
    {

        #region statistics update

        /// <summary>
        /// Runs when a token upload completes. A failed, empty or missing response is only logged.
        /// Otherwise the body is parsed into token data that is written to the database before a
        /// relogin is sent.
        /// </summary>
        private void UpdateLoginToken(object sender, UploadDataCompletedEventArgs e)
        {
            MilelixLogger.LOGGER.Trace("UpdateLoginToken begin");
            if (e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                MilelixLogger.LOGGER.Trace("UpdateLoginToken error :" + e.Error?.ToString());
            }
            else
            {
                try
                {
                    // Invoke runs the block synchronously on the UI thread, so any exception
                    // thrown inside it comes back out here and reaches the catch below.
                    this.Dispatcher.Invoke(() =>
                    {
                        string responseData = System.Text.Encoding.UTF8.GetString(e.Result);
                        // The body arrives as a quoted JSON string with escaped quotes; trimming
                        // the outer quotes and dropping backslashes turns "{\"Token\":\"a\"}" into
                        // {"Token":"a"} so it parses as an object.
                        responseData = responseData.Trim(new char[] { '"' });
                        responseData=responseData.Replace("\\","");
                        dynamic obj = JsonConvert.DeserializeObject<JObject>(responseData);
                        
                        MilelixLoginTokenInfo =  new MilelixLoginTokenInfo(
                            Convert.ToString(obj.Token),
                            Convert.ToString(obj.TokenExpiry),
                            Convert.ToString(obj.RefreshToken),
                            Convert.ToString(obj.RefreshTokenExpiry));
                        // The stored setting is loaded first so its existing VcToken can be passed
                        // along with the new token info when the row is updated.
                        var DB = new DB();
                        MilelixSetting SettingLogin = DB.LoadSettingFromDb();
                        DB.SettingUpdateToken(SettingLogin.VcToken, MilelixLoginTokenInfo);

                        // The status handler is taken from the application's main window rather
                        // than from this instance, so login status changes reach whichever window
                        // is currently main.
                        var login = new MilelixLogin();
                        login.LoginStatusChangeEvent += new EventHandler<MilelixRealtimeAPI.MilelixRealtimeResponseArgs>(((MainWindowView)System.Windows.Application.Current.MainWindow).LoginStatusChangeEventHandler);
                        login.SendReLogin(false,false);

                    });
                }
                catch (Exception Exp)
                {
                    MilelixLogger.LOGGER.Error("UpdateLoginToken Exception :"+ Exp.ToString());
                    System.Diagnostics.Debug.WriteLine(Exp.ToString());
                } 

            }

        }

        /// <summary>
        /// Only the hour, minute and second parts are shown. For example, 3725 becomes 01:02:05,
        /// and 90000 (one day and one hour) becomes 01:00:00 because the day part is dropped.
        /// </summary>
        string ToTimeFormattedString(int seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }

        public List<BreaksStatisticsUIData> StatusDuration { get; set; }
        /// <summary>
        /// The setter writes the same value to the backing field and to the application settings;
        /// nothing here saves the settings to disk.
        /// </summary>
        public string AuthResult
        {
            get => _AuthResult;
            set => _AuthResult = Properties.Settings.Default.AuthResult = value;
        }
        public int AuthResultLoginID
        {
            get => _AuthResultLoginID;
            set => _AuthResultLoginID = Properties.Settings.Default.AuthResultLoginID = value;
        }

        /// <summary>
        /// Runs when a statistics upload completes. On success it rebuilds the break list, binds
        /// both lists and writes every counter label on the UI thread; any parse or binding error
        /// is logged by the catch.
        /// </summary>
        private void UpdateStatistics(object sender, UploadDataCompletedEventArgs e)
        {
            MilelixLogger.LOGGER.Trace("UpdateStatistics begin");
            if (e.Error != null || e.Result == null || e.Result.Length == 0)
            {
                MilelixLogger.LOGGER.Trace("UpdateStatistics error !!!! :" + e.Error?.ToString());
            }
            else
            {
                try
                {
                        this.Dispatcher.Invoke(() =>
                    {
                          
                        // A new list is built on each response, and assigning it as ItemsSource
                        // below replaces the old rows rather than adding to them.
                        StatusDuration = new List<BreaksStatisticsUIData>();
                        string responseData = System.Text.Encoding.UTF8.GetString(e.Result);
                        SoftphoneDashboardStatisticsResponse softphoneStatisticsResponse = JsonConvert.DeserializeObject<SoftphoneDashboardStatisticsResponse>(responseData);
                        SoftphoneDashboardStatistics statistics = softphoneStatisticsResponse.Data;
                        
                        DashboardStatistics = statistics;
                        // This timestamp is the base from which TimerTickStatistics adds elapsed
                        // seconds to the shift duration.
                        LastStatisticsUpdate = DateTime.Now;
                        // Adding 1 keeps the divisor above zero when the list is empty or every
                        // duration is 0. With durations 60 and 120 the total is 181, so the first
                        // bar is 60/181 × 165 ≈ 54 pixels wide.
                        int totalBreaks = statistics.BreaksStatistics.Sum(breakData => breakData.Duration) + 1;
                        foreach (var statData in statistics.BreaksStatistics)
                        {
                            // Actions whose name starts with "End" get no bar of their own, but
                            // their durations are still counted in totalBreaks above.
                            if (!statData.ActionName.StartsWith("End"))
                            {
                                float barPercentage = (float)statData.Duration / totalBreaks;
                                string hex = "#61b5ff";
                                // The status is matched by name regardless of case. If
                                // LoginStatusList is null or nothing matches, the default blue is
                                // kept.
                                var status = MilelixLogin.LoginStatusList?.Where(c => c.LoginStatusName.ToUpper() == statData.ActionName.ToUpper()).FirstOrDefault();
                                if (status != null)
                                {
                                    // An empty colour or "#000" means the status has no usable
                                    // colour, so the string form of the brush from
                                    // createBrushesById is used instead.
                                    if (!String.IsNullOrEmpty(status.LoginStatusColor) && status.LoginStatusColor != "#000")
                                    {
                                        hex = status.LoginStatusColor;
                                    }
                                    else
                                    {
                                        hex = createBrushesById(status.LoginStatusId).ToString();
                                    }
                                }

                                StatusDuration.Add(new BreaksStatisticsUIData()
                                {
                                    ActionName = statData.ActionName,
                                    Duration = ToTimeFormattedString(statData.Duration),
                                    BarWidth = (int)(barPercentage * 165),
                                    FillColor = hex,
                                });
                            }
                        }

                        StatusDurationList.ItemsSource = StatusDuration;
                        StatusLogList.ItemsSource = statistics.Breaks;

                        totalCallsValue.Content = statistics.CallStatistics.TotalCalls.ToString();
                        // These values go through ToString and Convert.ToInt32 before formatting,
                        // so each one must hold a whole number or the catch below is reached.
                        shiftDurationValue.Content = ToTimeFormattedString(Convert.ToInt32(statistics.CallStatistics.ShiftDuration.ToString()));
                        totalCallsDurationValue.Content = ToTimeFormattedString(Convert.ToInt32(statistics.CallStatistics.TotalCallsDuration.ToString()));
                        totalCallsAverageDurationValue.Content = ToTimeFormattedString(Convert.ToInt32(statistics.CallStatistics.AvgCallsDuration.ToString()));
                        breaktimeAdministrativeDurationValue.Content = ToTimeFormattedString(Convert.ToInt32(statistics.CallStatistics.WorkDuration.ToString()));
                        breaktimeDurationValue.Content = ToTimeFormattedString(Convert.ToInt32(statistics.CallStatistics.PersonalBreaksDuration.ToString()));

                        AnswerdCallsIncomming.Content = statistics.AdditinalStatistics.AnswerdCallsIncomming.ToString();
                        AnswerdCallsOutgoing.Content = statistics.AdditinalStatistics.AnswerdCallsOutgoing.ToString();
                        TotalcallsIncomming.Content = statistics.AdditinalStatistics.TotalcallsIncomming.ToString();
                        TotalCallsOutgoing.Content = statistics.AdditinalStatistics.CallsOutgoing.ToString();
                        UniqueAnswerdCallsOutgoing.Content = statistics.AdditinalStatistics.UniqueAnswerdCallsOutgoing.ToString();

                        var outgoingCalls = statistics.AdditinalStatistics.AnswerdCallsOutgoing;
                        var incomingCalls = statistics.AdditinalStatistics.AnswerdCallsIncomming;
                        // This guard avoids dividing by zero. When both counts are 0, the
                        // percentage labels and fills keep their previous values. With 3 incoming
                        // and 1 outgoing the split is 75% and 25%.
                        if (outgoingCalls > 0 || incomingCalls > 0)
                        {
                            var incomingPercentage = Convert.ToInt32((float)incomingCalls / (float)(outgoingCalls + incomingCalls) * 100);
                            incomingCallsPercentageLabel.Content = incomingPercentage.ToString() + "%";
                            var outgoingPercentage = Convert.ToInt32((float)outgoingCalls / (float)(outgoingCalls + incomingCalls) * 100);
                            outgoingCallsPercentageLabel.Content = outgoingPercentage.ToString() + "%";
                            // Each percent is 2.6 pixels, so a full bar is 260 wide. With 1
                            // incoming and 2 outgoing, Convert.ToInt32 rounds 33.3 to 33 and 66.7
                            // to 67, giving widths of 85.8 and 174.2.
                            incomingCallsFill.Width = incomingPercentage == 0 ? 0 : (2.6f * (float)incomingPercentage);
                            outgoingCallsFill.Width = outgoingPercentage == 0 ? 0 : (2.6f * (float)outgoingPercentage);
                        }

                    });
                }
                catch (Exception Exp)
                {
                    MilelixLogger.LOGGER.Error("UpdateStatistics Exception :" + Exp.ToString());
                    System.Diagnostics.Debug.WriteLine(Exp.ToString());
                }


            }

        }

        /// <summary>
        /// Between server updates, the shift clock shows the last reported ShiftDuration plus the
        /// seconds since LastStatisticsUpdate; 3600 plus 30 elapsed seconds shows 01:00:30. Nothing
        /// is shown until the first successful update.
        /// </summary>
        private void TimerTickStatistics()
        {
            if (DashboardStatistics != null)
            {
                var updateTime = DateTime.Now - LastStatisticsUpdate;
                int shiftDuration = DashboardStatistics.CallStatistics.ShiftDuration + (int)updateTime.TotalSeconds;

                shiftDurationValue.Content = ToTimeFormattedString(shiftDuration);

            }


        }

        /// <summary>
        /// Nine named image pairs form the meter: positions up to level show their Active image and
        /// the rest show the plain one. At level 4, images 1–4 are active and 5–9 are inactive;
        /// level 0 or below clears them all, and 9 or above lights them all.
        /// </summary>
        private void UpdateMicLevel(int level)
        {
            for (var i = 1; i < 10; i++)
            {
                if (i > level)
                {
                    ((Image) this.FindName("MicLevel" + i + "Active")).Visibility = Visibility.Hidden;
                    ((Image) this.FindName("MicLevel" + i)).Visibility = Visibility.Visible;
                }
                else
                {
                    ((Image) this.FindName("MicLevel" + i)).Visibility = Visibility.Hidden;
                    ((Image)this.FindName("MicLevel" + i + "Active")).Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Works the same way as the microphone meter, using the lowercase speakerLevel image
        /// names.
        /// </summary>
        private void UpdateSpeakerLevel(int level)
        {
            for (var i = 1; i < 10; i++)
            {
                if (i > level)
                {
                    ((Image)this.FindName("speakerLevel" + i + "Active")).Visibility = Visibility.Hidden;
                    ((Image)this.FindName("speakerLevel" + i)).Visibility = Visibility.Visible;
                }
                else
                {
                    ((Image)this.FindName("speakerLevel" + i)).Visibility = Visibility.Hidden;
                    ((Image)this.FindName("speakerLevel" + i + "Active")).Visibility = Visibility.Visible;
                }
            }
        }
        #endregion

        #region connected listeners

        /// <summary>
        /// Does nothing while a connection attempt is already running.
        /// </summary>
        private void ConnectedStatusBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sipController.ConnectSipIsRunning)
            {
                MilelixLogger.LOGGER.Trace("ConnectedStatusBtn_Click call...ConnectSipIsRunning = true...return");
                return;
            }
            else
            {
                MilelixLogger.LOGGER.Trace("ConnectedStatusBtn_Click call...");
            }

            // A reconnect is only tried when there are no active or incoming calls. If either list
            // is null, the comparison is false and nothing happens.
            if (sipController.activeCallsList?.Count == 0 &&
                sipController.incomingCallsList?.Count == 0)
            {
                try
                {
                    // With no user name configured, the settings window opens instead of
                    // connecting.
                    if (Properties.Settings.Default.MilelixUserName.Length > 0)
                    {
                        sipController.ConnectSip();
                    }
                    else
                    {
                        LoadSettingWindow(false, "");
                    }
                    MainFocus();
                }
                catch (Exception Exp)
                {
                    MilelixLogger.LOGGER.ErrorException("ConnectedStatusBtn_Click   exception.", Exp);
                }
            }

        }



        /// <summary>
        /// On resume, SIP reconnects and the timers restart only when a user name is set. On
        /// suspend, the timers stop before the SIP registration is dropped.
        /// </summary>
        private void OnPowerChange(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    if (Properties.Settings.Default.MilelixUserName.Length > 0)
                    {
                        sipController.ConnectSip();

                        StartTimers();
                    }
                    break;
                case PowerModes.Suspend:

                    StopTimers();

                    sipController.SimpleUnRegister();
                    break;
            }
        }


        /// <summary>
        /// With the DNS check enabled, this returns true only when the service host resolves and
        /// the SIP controller reports connected; a lookup failure is logged and gives false. With
        /// the check disabled, it returns true without looking at either.
        /// </summary>
        public bool HasConnection()
        {
            if (!Properties.Settings.Default.DisableDNSCheck)
            {
                try
                {
                    System.Net.IPHostEntry i = System.Net.Dns.GetHostEntry("api.phone-service.example");
                    if (!sipController.Connected)
                        return false;
                    return true;
                }
                catch (Exception exp)
                {
                    MilelixLogger.LOGGER.ErrorException("HasConnection  exception", exp);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When a network change leaves no connection, Connected is cleared and nothing else
        /// happens. Otherwise Connected is set, and the timers are stopped before the SIP reconnect
        /// and started again after it.
        /// </summary>
        public void OnNetworkChange(object sender, EventArgs e)
        {
            if (!HasConnection())
            {
                MilelixLogger.LOGGER.Trace("SOFTLOG OnNetworkChange HasConnection is false, no network (Connected.Value = false) ");
                Connected.Value = false;
                return;
            }
            else
            {
                Connected.Value = true;
                MilelixLogger.LOGGER.Trace("SOFTLOG OnNetworkChange OK: Connected.Value = true");

                try
                {
                    // A failure to stop the timers is only logged, so the reconnect below still
                    // runs.
                    StopTimers();
                }
                catch (Exception Exp)
                {
                    MilelixLogger.LOGGER.ErrorException("SOFTLOG Got   StopTimers  exception.", Exp);
                }

                try
                {
                    if (Properties.Settings.Default.MilelixUserName.Length > 0)
                    {
                        if (Connected.Value)
                        {
                            // Connected.Value was set to true just above, so this flag is raised
                            // on every reconnect made from this handler.
                            sipController.IsNetWorkChanged = true;
                        }
                        sipController.ConnectSip();

                        StartTimers();
                    }
                }
                catch (Exception Exp)
                {
                    MilelixLogger.LOGGER.ErrorException("SOFTLOG Got sipController.RegisterToServer()  exception.", Exp);
                }
            }
        }

        #endregion

        /// <summary>
        /// Clicking the incoming call area stops the ring sound.
        /// </summary>
        private void MainIncomingItemGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            sipController.StopRinging();
        }

        /// <summary>
        /// Plays a click sound from the Click subfolder of the ring folder unless the speaker is
        /// muted. Playback starts without blocking, and failures such as a missing file or bad
        /// device setting are logged.
        /// </summary>
        public void PlayMp3(string mp3File)
        {
            if (MuteSpeakerState.Value)
                return;

            String mp3Src = mp3File;
            try
            {
                // Backslashes become forward slashes and ".mp3" is appended: a folder of C:\Rings\
                // and the name ok give C:/Rings/Click/ok.mp3. Until this line runs, an error log
                // shows only the bare name.
                mp3Src = (Properties.Settings.Default.RingFolder + "Click\\" + mp3File).Replace("\\", "/") + ".mp3";
                Mp3FileReader mp3 = new Mp3FileReader(mp3Src);
                var waveOut = new WaveOutEvent();
                // The device is set before Init opens it; both are released when the sound ends.
                waveOut.DeviceNumber = sipController.GetSpeakerRingDeviceID((int.Parse(Properties.Settings.Default.SpeakersRing)));
                waveOut.Init(mp3);
                // The reader and player are locals, so they are disposed here once playback stops
                // rather than being held by the window.
                waveOut.PlaybackStopped += (s, e) => { waveOut.Dispose(); mp3.Dispose(); };
                waveOut.Play();
            }
            catch (Exception Exp)
            {
                MilelixLogger.LOGGER.ErrorException("Got PlayMp3 " + mp3Src + " exception.", Exp);
            }
        }

        /// <summary>
        /// Walks the tree depth-first and yields each match before its own descendants. The search
        /// is lazy and runs only as the result is enumerated; a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        yield return (T)child;
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// When a hidden or collapsed tab becomes selected, the selection moves to the next index,
        /// which raises this event again. A run of hidden tabs is therefore passed over one at a
        /// time.
        /// </summary>
        private void StatsTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tabControl = sender as TabControl;
            if (e != null && e.AddedItems?.Count > 0)
            {
                var item = e.AddedItems[0] as TabItem;
                if (item != null)
                {
                    if (item.Visibility == Visibility.Collapsed || item.Visibility == Visibility.Hidden)
                    {
                        // Marking the routed event handled stops the selection of the hidden tab
                        // from bubbling up to ancestor handlers.
                        e.Handled = true;
                        tabControl.SelectedIndex++;
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void open_td_Click(object sender, RoutedEventArgs e)
        {

        }

        private void transfer_call_click(object sender, RoutedEventArgs e)
        {

        }

        private void answer_call_click(object sender, RoutedEventArgs e)
        {

        }
    }

}
