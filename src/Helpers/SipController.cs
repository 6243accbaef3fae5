/*
 * Drives one PortSIP softphone: it starts and registers the SIP stack, places, answers, holds,
 * transfers and conferences calls, and reacts to the library's callbacks. Calls live in two
 * observable lists, incomingCallsList for ringing offers and activeCallsList for dialing or
 * answered calls, and each call holds one of MAX_LINES line slots shared across both lists.
 * Callbacks such as onInviteIncoming, onReceivedSignaling and onInviteClosed feed these lists,
 * while UI-facing methods change them and copy the selected line's state into NotifyObject
 * properties the main window binds to. Connecting runs ConnectSip, then InitializeSip, then
 * RegisterToServer, and onRegisterSuccess then loads codecs and audio devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PortSIP;
using DradaTra.SpeedDialsResources;
using DradaTra.Enums;
using System.Net.NetworkInformation;
using DradaTra.Helpers;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;
using System.Net.Sockets;
using Microsoft.Win32;
using ObservableImmutable;
using DradaTra.ViewModels;
using DradaTra.HelpWindows;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using DradaTra;
using NAudio.Wave;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Implements SIPCallbackEvents so the PortSIPLib built in InitializeSip reports back to this
    /// object; every on... handler returns 0 to the library, and the empty ones ignore their event.
    /// </summary>
    public class SipController : SIPCallbackEvents
    {
        private const int MAX_LINES = 3;
        private const int FIRST_LINE = 0;
        /// <summary>
        /// Inclusive range that GetLocalPort scans for a port with no active local TCP connection.
        /// </summary>
        private const int MIN_PORT = 65000;
        private const int MAX_PORT = 66000;

        /// <summary>
        /// Ring-tone player, created lazily by soundPlayerInit and disposed and set to null by
        /// StopRinging, so each PlayRinging gets a fresh player on the current ring device.
        /// </summary>
        private WaveOutEvent soundPlayer;
        /// <summary>
        /// Reader behind the current ring tone, kept so StopRinging can dispose it together with
        /// the player.
        /// </summary>
        private Mp3FileReader ringFile;
        PortSIP.PortSIPLib portSipLib;
        /// <summary>
        /// Lazily created singleton, guarded by instanceLock inside Instance.
        /// </summary>
        private static SipController instance = null;
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Time of the last ConnectSip attempt that got past its one-second throttle.
        /// </summary>
        public DateTime ConnectSipLastRun;
        public SIP_STATES SipState = SIP_STATES.UNKNOWN;
        public AUTOANSWERMODE AutoAnswerMode = AUTOANSWERMODE.OFF;
        /// <summary>
        /// Line of the call the user is working with. The setter clamps into FIRST_LINE..MAX_LINES,
        /// so 5 becomes 3 and -2 becomes 0. It then shows the main window's popup button only when
        /// the session on that line has a stored popup URL in ActiveCall.popupButtonHeaders.
        /// Dispatcher.Invoke waits for the UI thread, so setting this from a background thread
        /// blocks until the UI update finishes.
        /// </summary>
        public int CurrentLine
        {
            get
            {
                return currentLine;
            }
            set
            {
                String headerVal = "";
                currentLine = value > MAX_LINES ? MAX_LINES : value < FIRST_LINE ? FIRST_LINE : value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                    if (ActiveCall.popupButtonHeaders.TryGetValue(GetCurrentCallSessionID(), out headerVal))
                    {
                        mainWindow.PopupButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        mainWindow.PopupButton.Visibility = Visibility.Collapsed;
                    }
                });
            }
        }
        /// <summary>
        /// 1 while the selected line has a call in progress and 0 after ResetCurrentCall; the UI
        /// binds to it.
        /// </summary>
        public NotifyObject<int> CurrentLineInCall
        {
            get
            {
                return currentLineInCall;
            }
            set
            {
                currentLineInCall = value;
            }
        }
        /// <summary>
        /// Mirrors whether the selected line's call is held. Hold and UnHold update it only for the
        /// session that GetCurrentCallSessionID returns.
        /// </summary>
        public NotifyObject<bool> CurrentLineHoldStatus
        {
            get
            {
                return currentLineHoldStatus;
            }
            set
            {
                currentLineHoldStatus = value;
            }
        }
        /// <summary>
        /// Do-not-disturb flag; ToggleDND flips it and sends it to the library.
        /// </summary>
        public NotifyObject<bool> DND
        {
            get
            {
                return dnd;
            }
            set
            {
                dnd = value;
            }
        }
        /// <summary>
        /// Microphone mute flag; muteMicrophone flips it and sends the new value to the library.
        /// </summary>
        public NotifyObject<bool> MuteState
        {
            get
            {
                return muteState;
            }
            set
            {
                muteState = value;
            }
        }
        /// <summary>
        /// Speaker mute flag. Besides muting the library, it silences local sounds: PlayRinging and
        /// SipControllerShortPlayMp3 return early while it is true.
        /// </summary>
        public NotifyObject<bool> MuteSpeakerState
        {
            get
            {
                return muteSpeakerState;
            }
            set
            {
                muteSpeakerState = value;
            }
        }
        /// <summary>
        /// Last volume passed to SetVolSpeaker.
        /// </summary>
        public NotifyObject<int> VolSpeakerState
        {
            get
            {
                return volSpeakerState;
            }
            set
            {
                volSpeakerState = value;
            }
        }
        private NotifyObject<int> currentLineInCall = new NotifyObject<int>();
        private NotifyObject<bool> currentLineHoldStatus = new NotifyObject<bool>();
        private NotifyObject<bool> dnd = new NotifyObject<bool>();
        private NotifyObject<bool> muteState = new NotifyObject<bool>();
        private NotifyObject<bool> muteSpeakerState = new NotifyObject<bool>();
        private NotifyObject<int> volSpeakerState = new NotifyObject<int>();

        /// <summary>
        /// Backing field for CurrentLine; GetCurrentCallSessionID and RemoveActiveCall read it
        /// directly.
        /// </summary>
        private int currentLine = 0;
        /// <summary>
        /// Set outside this class when the network changes. While it is true, InitializeSip does
        /// not uninitialize the old library and builds the new one with other constructor
        /// arguments, and onRegisterFailure shows no alert. onRegisterSuccess clears it.
        /// </summary>
        public bool IsNetWorkChanged { get; set; } = false;


        public int CurrentConferenceID = 0;
        private bool connected = false;
        /// <summary>
        /// A flag to indicate PortSIP library has initialized or not.
        /// By default it's value is false.
        /// </summary>
        private bool _SIPInitialized = false;


        /// <summary>
        /// Passed to the library's call so outgoing INVITEs carry an SDP offer.
        /// </summary>
        private bool hasSDP = true;
        /// <summary>
        /// Video stays off for both call and answerCall.
        /// </summary>
        private bool enableVideoCalls = false;

        public NotifyObject<bool> _IsSIPInitialized = new NotifyObject<bool>();
        public NotifyObject<bool> isConnected = new NotifyObject<bool>();
        public event EventHandler IncomingCallEvent;

        /// <summary>
        /// Registration state. The setter also pushes the value into IsConnected so bound UI
        /// updates. onRegisterSuccess sets it true; onRegisterFailure, SimpleUnRegister and
        /// ConnectSip set it false.
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
                IsConnected.Value = value;
            }
        }

        /// <summary>
        /// True from a successful initialize until a teardown; the setter mirrors it into
        /// IsSIPInitialized.
        /// </summary>
        public bool SIPInitialized
        {
            get
            {
                return _SIPInitialized;
            }
            set
            {
                _SIPInitialized = value;
                IsSIPInitialized.Value = value;
            }
        }
        public CallHistoryController historyController = CallHistoryController.Instance;
        /// <summary>
        /// Calls that are dialing, talking, held or in conference. Each has a Line that no other
        /// active or incoming call uses while it lives.
        /// </summary>
        public ObservableImmutableList<ActiveCall> activeCallsList { get; set; }
        /// <summary>
        /// Ringing inbound offers. IncomingToActiveCall moves one into activeCallsList on answer;
        /// RemoveIncomingCall drops it otherwise.
        /// </summary>
        public ObservableImmutableList<ActiveCall> incomingCallsList { get; set; }

        private bool PlayingDialtone = false;
        /// <summary>
        /// Set by ConnectSip while a connect is under way, so a second ConnectSip returns -550.
        /// onRegisterSuccess, onRegisterFailure and the failure paths clear it. While it is true,
        /// onReceivedSignaling ignores incoming messages.
        /// </summary>
        public bool ConnectSipIsRunning = false;
        public bool NetworkStatus = true;
        /// <summary>
        /// Time of the last signaling message handled by onReceivedSignaling; SipCheckStatus
        /// reconnects when it is over 150 seconds old.
        /// </summary>
        public DateTime SipSignalingLastTimeStamp = DateTime.Now;
        private SipController()
        {
            activeCallsList = new ObservableImmutableList<ActiveCall>();
            incomingCallsList = new ObservableImmutableList<ActiveCall>();
        }
        /// <summary>
        /// Every access takes the lock, so the first caller creates the controller and every later
        /// caller gets the same object.
        /// </summary>
        public static SipController Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new SipController();

                    return instance;
                }
            }
        }

        public NotifyObject<bool> IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                isConnected = value;
            }
        }

        public NotifyObject<bool> IsSIPInitialized
        {
            get
            {
                return _IsSIPInitialized;
            }
            set
            {
                _IsSIPInitialized = value;
            }
        }
   
        public bool GetNewLine(out int line)
        {
            line = -1;
            try
            {
                if (!activeCallsList.Any() && !incomingCallsList.Any())
                {
                    line = FIRST_LINE;
                    return true;
                }
                if ((activeCallsList.Count + incomingCallsList.Count) < MAX_LINES)
                {
                    int candidateLine = FIRST_LINE;
                    while (candidateLine < MAX_LINES)
                    {
                        if (!activeCallsList.Where(x => x.Line == candidateLine).Any() &&
                                         !incomingCallsList.Where(x => x.Line == candidateLine).Any())
                        {
                            line = candidateLine;
                            return true;
                        }
                        candidateLine++;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got onRegisterFailure set connected ", e);
            }
            return false;
        }

        /// <summary>
        /// Marks the active call on the given line as Selected and clears Selected on every other
        /// active call; if no call is on that line, all active calls end up cleared. Incoming calls
        /// are not touched.
        /// </summary>
        public void SetCurrentLine(int line)
        {
            try
            {
                if (activeCallsList != null && activeCallsList.Any())
                {
                    foreach (ActiveCall ac in activeCallsList.Where(x => (x.Line != line)))
                    {
                        ac.Selected = false;
                    }
                    if (activeCallsList.Where(x => (x.Line == line)).Any())
                        activeCallsList.Where(x => (x.Line == line)).FirstOrDefault().Selected = true;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: SetCurrentLine ", e);
            }
        }
        /// <summary>
        /// Raises IncomingCallEvent through BeginInvoke, so the library callback that calls this
        /// does not wait for the handlers.
        /// </summary>
        public void sendEventOnIncomingCall()
        {
            try
            {
                if (IncomingCallEvent != null)
                    IncomingCallEvent.BeginInvoke(this, null, null, null);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: sendEventOnIncomingCall ", e);
            }
        }

        /// <summary>
        /// Creates the ring player once. GetSpeakerRingDeviceID picks the WaveOut device matching
        /// the saved ring device name and falls back to the saved SpeakersRing index. A non-numeric
        /// SpeakersRing makes int.Parse throw, which is logged and leaves soundPlayer null.
        /// </summary>
        public void soundPlayerInit()
        {
            try
            {
                if (soundPlayer == null)
                {
                    soundPlayer = new WaveOutEvent();
                    soundPlayer.DeviceNumber = GetSpeakerRingDeviceID(int.Parse(Properties.Settings.Default.SpeakersRing));
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: soundPlayerInit", e);
            }
        }

        /// <summary>
        /// Reads live audio levels; the library fills its first out value into speakerVolume and
        /// its second into micVolume.
        /// </summary>
        public void GetMicVolLevel(out int micVolume, out int speakerVolume)
        {
            portSipLib.getDynamicVolumeLevel(out speakerVolume, out micVolume);
        }

        public void PlayRinging()
        {
            if (Properties.Settings.Default.RingMusic == "" || MuteSpeakerState.Value)
            {
                return;
            }
            try
            {
                // Builds the ring file path from folder and name, with forward slashes and an .mp3
                // suffix. The reader is opened before StopRinging, so a missing file throws and
                // leaves any current ring playing.
                string RingMusic = ((Properties.Settings.Default.RingFolder + Properties.Settings.Default.RingMusic).Replace("\\", "/")) + ".mp3";
                Mp3FileReader mp3File = new Mp3FileReader(RingMusic);
                StopRinging();
                ringFile = mp3File;
                soundPlayerInit();
                // LoopStream repeats the file, so the ring keeps going until StopRinging runs.
                LoopStream loop = new LoopStream(mp3File);
                soundPlayer.Volume = 1;
                soundPlayer.Init(loop);
                soundPlayer.Play();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("PlayRinging exception ", e);
            }
        }
        /// <summary>
        /// Stops and disposes the player and sets it to null, so the next soundPlayerInit builds a
        /// new one. Does nothing when no player exists.
        /// </summary>
        public void StopRinging()
        {
            if (soundPlayer != null)
            {
                try
                {
                    if (soundPlayer.PlaybackState == PlaybackState.Playing)
                        soundPlayer.Stop();
                    soundPlayer.Dispose();
                    soundPlayer = null;
                    ringFile?.Dispose();
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("StopRinging Error ", e);
                }
            }
        }

        /// <summary>
        /// Flips the mute state instead of only muting: the flag changes first, then the library
        /// gets the new value. unMuteMicrophone below forces unmute without touching MuteState.
        /// </summary>
        public void muteMicrophone()
        {
            if (!SIPInitialized || !Connected)
                return;
            if (MuteState.Value)
            {
                MuteState.Value = false;
            }
            else
            {
                MuteState.Value = true;
            }
            portSipLib.muteMicrophone(MuteState.Value);
        }

        public void unMuteMicrophone()
        {
            if (!SIPInitialized || !Connected)
                return;

            portSipLib.muteMicrophone(false);
        }

        /// <summary>
        /// Flips speaker mute and returns the resulting state. When not initialized or not
        /// connected it returns false and changes nothing; on an exception the current flag is
        /// returned.
        /// </summary>
        public bool muteSpeaker()
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return false;
                if (MuteSpeakerState.Value)
                {
                    MuteSpeakerState.Value = false;
                }
                else
                {
                    MuteSpeakerState.Value = true;
                }
                portSipLib.muteSpeaker(MuteSpeakerState.Value);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: muteSpeaker", e);
            }
            return MuteSpeakerState.Value;
        }

        /// <summary>
        /// Sends vol to the library, then sets the mute flag from it: a positive value first clears
        /// mute, and a value below 5 then sets it. So 0 ends muted, 3 ends muted whether or not it
        /// was muted before, and 50 ends unmuted. Only MuteSpeakerState changes here; the library's
        /// speaker mute is not called.
        /// </summary>
        public void SetVolSpeaker(int vol)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                VolSpeakerState.Value = vol;
                portSipLib.setSpeakerVolume(VolSpeakerState.Value);
                if (vol > 0 && MuteSpeakerState.Value) MuteSpeakerState.Value = false;
                if (vol < 5 && !MuteSpeakerState.Value)
                {
                    MuteSpeakerState.Value = true;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: OpenNewLine", e);
            }
        }

        /// <summary>
        /// Returns 0 when not ready; otherwise returns the library's current speaker volume.
        /// </summary>
        public int GetVolSpeaker()
        {
            if (!SIPInitialized || !Connected)
                return 0;
            return portSipLib.getSpeakerVolume();
        }

        /// <summary>
        /// Returns false only when GetNewLine finds no free slot. Otherwise it clears the selected
        /// line's hold and in-call flags so the UI shows an idle line, and returns true, also after
        /// a caught exception. No slot is taken here; Call picks its line again.
        /// </summary>
        public bool OpenNewLine()
        {
            try
            {
                int line;
                if (GetNewLine(out line))
                {
                    ResetCurrentCall();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: OpenNewLine", e);
            }

            return true;
        }

        /// <summary>
        /// Sends the digit to every active call that is talking or in conference, so in a
        /// conference every leg receives it. Each tone lasts 160 ms, is also played locally, and
        /// uses the DTMF method from settings.
        /// </summary>
        public void sendDTMF(int dtmf)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                int durationMs = 160;
                bool playDtmfTone = true;
                DTMF_METHOD dTMF_METHOD = Properties.Settings.Default.DTMFMode;
                if (activeCallsList != null && activeCallsList.Any())
                {
                    foreach (ActiveCall ac in activeCallsList)
                    {
                        if (ac.State == CALL_STATES.talking || ac.State == CALL_STATES.conf)
                        {
                            portSipLib.sendDtmf(ac.SessionID, dTMF_METHOD, dtmf, durationMs, playDtmfTone);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: sendDTMF ", e);
            }
        }

        /// <summary>
        /// Returns the configured LocalAddress unless it is blank, loopback or Auto. In those cases
        /// it asks the OS which local address routes to the SIP server.
        /// </summary>
        public string getLocalIP()
        {
            MilelixLogger.LOGGER.Trace("getLocalIP start");
            var localAddress = Properties.Settings.Default.LocalAddress.Trim();

            if (localAddress == null || string.IsNullOrWhiteSpace(localAddress) || localAddress == "127.0.0.1" || localAddress == "Auto")
            {
                // Get the source IP via open Socket
                var endPoint = new IPEndPoint(Dns.GetHostAddresses(Properties.Settings.Default.SipServer).First(a => a.AddressFamily == AddressFamily.InterNetwork), 5060);

                // Connecting a UDP socket sends no packet but binds it to the interface the OS
                // would route through, so LocalEndPoint gives the source address. The target is
                // the first IPv4 address DNS returns for SipServer; First throws when there is
                // none, and port 5060 only completes the endpoint.
                using (Socket socket = new Socket(endPoint.AddressFamily, System.Net.Sockets.SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(endPoint);
                    IPEndPoint endPoint1 = socket.LocalEndPoint as IPEndPoint;
                    return endPoint1.Address.ToString();
                }
            }
            else
                return string.IsNullOrWhiteSpace(localAddress) ? "127.0.0.1" : localAddress;
        }

        public string getMainLocalIP()
        {
            // Get the current active interface
            MilelixLogger.LOGGER.Trace("getMainLocalIP start");
            var iFaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up && adapter.Supports(NetworkInterfaceComponent.IPv4) && adapter.GetIPProperties().GatewayAddresses.Count > 0 && adapter.GetIPProperties().GatewayAddresses[0].Address.ToString() != "0.0.0.0");

            if ((iFaces.Count()) > 1)
            {
                MilelixLogger.LOGGER.Error("getMainLocalIP: The default IPv4 address could not be determined as there are two interfaces with gateways.");

            }


            try
            {
                var iFace = iFaces.First();


                // get the IP Address based on the Active interface
                UnicastIPAddressInformationCollection unicastIPs = iFace.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation unicastIP in unicastIPs)
                {
                    // Return first IP that is not localIP
                    if (unicastIP.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(unicastIP.Address))
                    {
                        return unicastIP.Address.ToString();
                    }
                }

            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("getMainLocalIP exception", e);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Switches the user to the given call: other calls are held and this one unheld, its line
        /// becomes current, and the hold and in-call flags are copied from the call.
        /// ResetCurrentCall must come before the copying because it zeroes the same flags. A null
        /// call does nothing.
        /// </summary>
        public void SetCurrentCall(ActiveCall call)
        {
            try
            {
                if (call != null)
                {
                    HoldOtherCalls(call.SessionID);
                    ResetCurrentCall();
                    CurrentLine = call.Line;
                    this.currentLineHoldStatus.Value = call.OnHold;
                    this.currentLineInCall.Value = call.InCall ? 1 : 0;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: SetCurrentCall ", e);
            }
        }

        /// <summary>
        /// Dials a number on a free line. Nothing happens when not ready, when the number is blank,
        /// or when GetNewLine finds no free line.
        /// </summary>
        public void Call(string numberToCall, string numberToShow = "", string queueName = "")
        {
            MilelixLogger.LOGGER.Trace("Sipconroller.Call start number:" + numberToCall);
            if (!SIPInitialized || !Connected)
            {
                MilelixLogger.LOGGER.Trace("Sipconroller.Call not connected:");
                return;
            }

            if (String.IsNullOrWhiteSpace(numberToCall))
            {
                return;
            }

            // Turns the number into sip:number@domain. The free line is looked up before any UI
            // work, so when every line is taken the call is dropped without notice.
            string destination = GetSipURL(numberToCall);
            int line;
            if (GetNewLine(out line))
            {
                // The rest runs on the UI thread because it reads the speed-dial list and changes
                // activeCallsList and CurrentLine, which the main window binds to.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindowView = ((MainWindowView)(System.Windows.Application.Current.MainWindow));
                    string CallFrom = "Unknown";
                    try
                    {
                        // Takes the speed-dial name for the exact number. When none matches, First
                        // throws, the error is logged and CallFrom stays Unknown.
                        CallFrom = mainWindowView.SpeedDialObserv.Where(s => s.Number.Equals(numberToCall)).First().Name;
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine(String.Format("ERROR IN (Call)\n{0}", e));
                        MilelixLogger.LOGGER.ErrorException("ERROR: IN (Call)", e);
                    }
                    // Session 0 matches no active call, so every active call not already held is
                    // put on hold before dialing and none is unheld.
                    HoldOtherCalls(0);
                    // The library's return value becomes the new call's SessionID; later callbacks
                    // find the call by this value.
                    int isCall = portSipLib.call(destination, hasSDP, enableVideoCalls);
                    var call = new ActiveCall();
                    call.Direction = CALL_DIRECTION.OUTGOING;
                    call.SessionID = isCall;
                    call.CallerID = NormalizeCallerName(destination);
                    if (CallFrom == "Unknown")
                    {
                        CallFrom = call.CallerID;
                    }
                    // Keeps the text after the first ')'. "(Sales)Front desk" gives "Front desk";
                    // without a ')', IndexOf returns -1, so the whole string is kept.
                    call.CallerName = CallFrom.Substring(CallFrom.IndexOf(')') + 1);
                    // Destinations containing qp_ show the given queue name and numberToShow
                    // instead of the dialed target.
                    if (call.CallerID.Contains("qp_"))
                    {
                        call.CallerName = queueName;
                        call.CallerID = numberToShow;
                    }
                    call.OnHold = false;
                    call.Line = line;
                    call.State = CALL_STATES.dialing;
                    activeCallsList.Add(call);
                    CurrentLine = line;
                    CurrentLineInCall.Value = 1;
                });
            }
        }

        /// <summary>
        /// Returns the session on currentLine. When no active call is on that line, First throws
        /// and the catch falls back to the first active call. With no active calls it returns 0,
        /// which HangUpCurrentCall and HoldUpCurrentCall pass on unchanged.
        /// </summary>
        public int GetCurrentCallSessionID()
        {
            int sessionID = 0;
            if (activeCallsList != null && activeCallsList.Any())
            {
                try
                {
                    sessionID = activeCallsList.Where(x => x.Line == currentLine).First().SessionID;
                }
                catch (Exception e)
                {
                    sessionID = activeCallsList.First().SessionID;
                    MilelixLogger.LOGGER.ErrorException("GetCurrentCallSessionID exception ", e);
                }
            }
            return sessionID;
        }

        public void HangUpCurrentCall()
        {
            HangupCall(GetCurrentCallSessionID());
        }

        /// <summary>
        /// Ends the session in the library, then removes it from activeCallsList, which also writes
        /// call history, and plays the hangup sound when enabled.
        /// </summary>
        public void HangupCall(int sessionId)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                portSipLib.hangUp(sessionId);
                RemoveActiveCall(sessionId);
                if (Properties.Settings.Default.HangUpSound)
                    SipControllerShortPlayMp3("Hangup", true);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: HangupCall", e);
            }
        }

        /// <summary>
        /// Answers a ringing offer in this order: hold other calls, answer in the library,
        /// optionally stop the ring, move the call to the active list, then decide on the popup.
        /// </summary>
        public void AnswerCall(int sessionId, bool IsClick2Call = false, bool stopRinging = true)
        {

            if (!SIPInitialized || !Connected)
                return;
            var isPrevPopupInActiveCall = false;
            try
            {
                // Records whether more than one call was active before answering; when
                // PrevPopupInActiveCall is set, this suppresses the automatic popup.
                if (activeCallsList.Count > 1)
                    isPrevPopupInActiveCall = true;

                // The answered call is not in activeCallsList yet, so this only holds the other
                // calls; the unhold step finds nothing.
                HoldOtherCalls(sessionId);
                portSipLib.answerCall(sessionId, enableVideoCalls);
                if (stopRinging)
                {
                    StopRinging();
                }

                // Moves the call to the active list, sets it talking and makes its line current
                // before the popup is considered.
                IncomingToActiveCall(sessionId, IsClick2Call);
                MilelixLogger.LOGGER.Info(String.Format("POPUP STATE AnswerCall: AutoPopup = {0},  PrevPopupInActiveCall = {1}, inActiveCall = {2}", Properties.Settings.Default.AutoPopup, Properties.Settings.Default.PrevPopupInActiveCall, isPrevPopupInActiveCall));
                // Opens the popup at answer time only when AutoPopup is on and
                // PrevPopupInActiveCall plus earlier calls do not block it. When AutoPopup is off,
                // onReceivedSignaling opens it instead.
                if (Properties.Settings.Default.AutoPopup && !(Properties.Settings.Default.PrevPopupInActiveCall && isPrevPopupInActiveCall))
                {
                    MilelixLogger.LOGGER.Info("IF POPUP  AnswerCall \n");
                    OpenVcJsonUrl(sessionId);
                }
                else
                {
                    MilelixLogger.LOGGER.Info(String.Format("ELSE POPUP AnswerCall Condition = {0} \n", (Properties.Settings.Default.AutoPopup && !(Properties.Settings.Default.PrevPopupInActiveCall && isPrevPopupInActiveCall))));
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Answer call - set as active Exception", e);
            }
        }

        /// <summary>
        /// Reads the X-VC-JSON-URL header from the INVITE stored for the session. When the header
        /// is present, the method records it in popupButtonHeaders so the popup button can show for
        /// that line. The 1024-length StringBuilder is the buffer the library writes into. With no
        /// stored INVITE, header is null, ToString throws, and the method logs and returns false.
        /// </summary>
        private bool SavePopupUrl(int sessionId)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return false;
                var sb = new StringBuilder() { Length = 1024 };
                ActiveCall.inviteHeaders.TryGetValue(sessionId, out var header);
                portSipLib.getExtensionHeaderValue(header.ToString(), "X-VC-JSON-URL", sb);
                if (!String.IsNullOrEmpty(sb.ToString()))
                {
                    ActiveCall.popupButtonHeaders.TryAdd(sessionId, sb.ToString());
                    return true;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.Error(String.Format("SavePopupUrl error {0} \n", e.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Starts the popup request for a session. It reads X-VC-JSON-URL from the stored INVITE,
        /// fills in the extension name and posts to the header URL without waiting;
        /// Client_UploadStringCompleted opens the link the service returns. Nothing happens when
        /// not ready, when no INVITE is stored, or when the header is empty.
        /// </summary>
        public void OpenVcJsonUrl(int sessionId, bool openWithCmd = false)
        {
            MilelixLogger.LOGGER.Info("Inside OpenHeaderURL step1 \n");
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                var Username = Properties.Settings.Default.MilelixUserName;
                var lastPopupURL = "";
                var openHeader = ActiveCall.inviteHeaders.TryGetValue(sessionId, out var header);
                MilelixLogger.LOGGER.Info(String.Format("Inside OpenHeaderURL step2 Session ID = {0}\n", sessionId));
                if (openHeader)
                {
                    var sb = new StringBuilder() { Length = 1024 };
                    MilelixLogger.LOGGER.Info(String.Format("User - {0}: Entry to OpenHeaderURL ", Username));
                    portSipLib.getExtensionHeaderValue(header.ToString(), "X-VC-JSON-URL", sb);
                    if (!String.IsNullOrEmpty(sb.ToString()))
                    {
                        var popupUrl = sb.ToString();
                        lastPopupURL = popupUrl;
                        // Skips the request when the header URL equals the last one handled,
                        // unless openWithCmd forces it. The single | evaluates both sides but
                        // gives the same result as ||.
                        if ((ActiveCall.LastPopupURL != lastPopupURL)|openWithCmd) 
                        {
                            // Fills the extension-name placeholder with the SIP user name.
                            popupUrl = popupUrl.Replace("{|extention_Name|}", Properties.Settings.Default.SipUserName);
                            MilelixLogger.LOGGER.Info(String.Format("User - {0}: JSONURL URL1 after replace {1}", Username, popupUrl));
                           
                            try
                            {
                                string urlToUpload = string.Empty;
                                // Create a new WebClient instance.
                                using (WebClient myWebClient = new WebClient())
                                {
                                    try
                                    {
                                        myWebClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                                        // Each request carries its own session, mode and URL to its completion.
                                        myWebClient.UploadStringCompleted += (s, e) => Client_UploadStringCompleted(s, e, sessionId, openWithCmd, lastPopupURL);
                                        string requestUrl = popupUrl.Split('?')[0];
                                        // Only http and https targets are requested; any other
                                        // scheme is logged and skipped.
                                        if (IsWebUrl(requestUrl))
                                        {
                                            myWebClient.UploadStringAsync(new Uri(requestUrl), popupUrl.Split('?')[1]);
                                        }
                                        else
                                        {
                                            MilelixLogger.LOGGER.Info("JSONFORPOPUP request URL is not an http or https address: " + requestUrl);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        MilelixLogger.LOGGER.Info("Error while request for JSONFORPOPUP  UploadStringAsync method"+ex.ToString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MilelixLogger.LOGGER.Error("Error in OpenHeader"+ex.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.Error("Error2 in OpenHeader"+ex.ToString());
            }
        }

        /// <summary>
        /// Handles the popup service's reply for one session. An error or an empty body is only
        /// logged or ignored. Otherwise the body is unwrapped into plain JSON, parsed as an object,
        /// and its URL property becomes the link to open.
        /// </summary>
        private void Client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e, int sessionId, bool openWithCmd, string lastPopupURL)
        {
            if (e.Error != null)
            {
                MilelixLogger.LOGGER.Info("Error while request for JSONFORPOPUP Client_UploadStringCompleted method" + e.Error?.ToString());
            }
            else if(!string.IsNullOrEmpty(e.Result))
            {
                try
                {                    
                    string popupLink = "";
                    var Username = Properties.Settings.Default.MilelixUserName;
                    String response = e.Result;
                    // A reply that is a quoted JSON string with escaped inner quotes becomes the
                    // bare object text once the outer quotes and every backslash are removed;
                    // backslashes inside values are removed as well.
                    response = response.Trim(new Char[] { '"' });
                    response = response.Replace("\\", "");
                    dynamic jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(response);

                    popupLink = jsonObj.URL;
                    MilelixLogger.LOGGER.Info(String.Format("User - {0}: JSONURL URL2 popup URL {1}", Username, popupLink));
                    MilelixLogger.LOGGER.Info(response);
                    if (!string.IsNullOrEmpty(popupLink)) 
                    {
                        // Spaces are encoded as %20 before the scheme check and the launch.
                        popupLink= popupLink.Replace(" ", "%20");
                        if (!IsWebUrl(popupLink))
                        {
                            MilelixLogger.LOGGER.Info(String.Format("User - {0}: popup URL is not an http or https address {1}", Username, popupLink));
                        }
                        else
                            if (ProcessStarter.Start(popupLink, false, openWithCmd)) 
                                {
                                    // A successful launch records the session's INVITE in
                                    // openedInviteHeaders, which stops onReceivedSignaling from
                                    // opening a popup for that session again. If RemoveActiveCall
                                    // already cleared the session, the indexer throws and the
                                    // outer catch logs it.
                                    ActiveCall.openedInviteHeaders.TryAdd(sessionId, ActiveCall.inviteHeaders[sessionId]);
                                }
                            }
                    // LastPopupURL is updated after any parsed reply, even when no link opened, so
                    // the same header URL is not requested again unless openWithCmd forces it.
                    ActiveCall.LastPopupURL = lastPopupURL;
                    } 
                catch (Exception ex)
                {
                MilelixLogger.LOGGER.Error("Error in OpenHeader"+ex.ToString());
                }
            }
        }

        /// <summary>
        /// True only for absolute URIs with an http or https scheme; relative paths, file URIs and
        /// unparsable strings give false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Rejects the offer with SIP 603 Decline, stops the ring, and removes the offer with
        /// history on but not missed, so it is logged as INCOMING.
        /// </summary>
        public void DeclineCall(int sessionId)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                portSipLib.rejectCall(sessionId, 603);
                StopRinging();
                RemoveIncomingCall(sessionId, false, true);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: DeclineCall", e);
            }
        }

        /// <summary>
        /// Flips do-not-disturb and sends the new value to the library.
        /// </summary>
        public void ToggleDND()
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                var dnd = this.DND.Value ? 0 : 1;
                this.DND.Value = dnd == 1;
                portSipLib.setDoNotDisturb(this.DND.Value);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: ToggleDND", e);
            }
        }

        public void HoldUpCurrentCall()
        {
            HoldToggle(GetCurrentCallSessionID());
        }

        /// <summary>
        /// Finds the offer by session and passes it on. The team statistics view is told about the
        /// removal even when no incoming call matched, as happens from onInviteClosed for calls
        /// that were already answered.
        /// </summary>
        public void RemoveIncomingCall(int sessionID, bool isMissed = false, bool addToHistory = true)
        {
            try
            {
                ActiveCall ac = incomingCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                RemoveIncomingCall(ac, isMissed, addToHistory);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                    mainWindow.TeamStaticticsViewModel.SetSessionIDafterRemoveCall(sessionID);
                });
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("RemoveIncomingCall Exception", e);
            }

        }

        /// <summary>
        /// Removes the offer, marks it missed if asked, and writes history; AddCallToCallHistory
        /// then picks MISSED or INCOMING from isMissed. A null call is ignored.
        /// </summary>
        public void RemoveIncomingCall(ActiveCall activeCall, bool isMissed = false, bool addToHistory = true)
        {
            try
            {
                if (activeCall == null)
                    return;
                incomingCallsList.Remove(activeCall);
                if (isMissed)
                    activeCall.isMissed = true;
                if (addToHistory)
                    AddCallToCallHistory(activeCall);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: RemoveIncomingCall", e);
            }
        }

        /// <summary>
        /// Moves an answered offer into activeCallsList. Does nothing when the session is not in
        /// incomingCallsList.
        /// </summary>
        public void IncomingToActiveCall(int sessionID, bool IsClick2Call = false)
        {
            try
            {
                ActiveCall ac;
                IEnumerable<ActiveCall> ac1 = incomingCallsList.Where(x => x.SessionID == sessionID);
                if (ac1.Count() > 0)
                {
                    ac = ac1.First();
                    // Removed without history because the call goes on as an active call and is
                    // recorded when it ends.
                    RemoveIncomingCall(ac, false, false);

                    // The timer restarts at answer, so the logged duration covers talk time only;
                    // hasDuration makes AddCallToCallHistory compute it.
                    ac.resetCallTime();

                    ac.State = CALL_STATES.talking;
                    // Click-to-call legs arrive as incoming INVITEs but are recorded as outgoing.
                    if (IsClick2Call)
                        ac.Direction = CALL_DIRECTION.OUTGOING;
                    ac.hasDuration = true;
                    activeCallsList.Add(ac);
                    CurrentLine = ac.Line;
                    // ResetCurrentCall clears the hold and in-call flags, and CurrentLineInCall is
                    // set to 1 right after, so the line ends unheld and in a call.
                    ResetCurrentCall();
                    CurrentLineInCall.Value = 1;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: IncomingToActiveCall", e);
            }
        }

        /// <summary>
        /// Looks in the active list first, then in the incoming list; a session in neither list
        /// writes nothing.
        /// </summary>
        public void AddCallToCallHistory(int sessionID, CALL_HISTORY_TYPES callType = CALL_HISTORY_TYPES.UNKNOWN)
        {
            try
            {
                ActiveCall ac = activeCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                if (ac == null)
                    ac = incomingCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                AddCallToCallHistory(ac, callType);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: AddCallToCallHistory", e);
            }
        }

        /// <summary>
        /// Writes one history entry. When callType is UNKNOWN it comes from the call: outgoing with
        /// TransferredTo gives TRANSFERRED, other outgoing gives OUTGOING, missed incoming gives
        /// MISSED, and other incoming gives INCOMING. Duration is zero unless hasDuration is set; a
        /// call answered at 10:00:00 and ended at 10:02:30 logs 2 min 30 s.
        /// </summary>
        public void AddCallToCallHistory(ActiveCall call, CALL_HISTORY_TYPES callType = CALL_HISTORY_TYPES.UNKNOWN)
        {
            try
            {
                if (call == null)
                    return;
                TimeSpan duration = new TimeSpan();
                if (callType == CALL_HISTORY_TYPES.UNKNOWN)
                {
                    switch (call.Direction)
                    {
                        case CALL_DIRECTION.OUTGOING:
                            if (!string.IsNullOrEmpty(call.TransferredTo))
                                callType = CALL_HISTORY_TYPES.TRANSFERRED;
                            else
                                callType = CALL_HISTORY_TYPES.OUTGOING;
                            break;
                        case CALL_DIRECTION.INCOMING:
                            if (call.isMissed)
                                callType = CALL_HISTORY_TYPES.MISSED;
                            else
                                callType = CALL_HISTORY_TYPES.INCOMING;
                            break;
                    }
                }
                if (call.hasDuration)
                    duration = DateTime.Now - call.CallStart;
                historyController.AddHistoryCalls(call.OriginalCallStartTime,
                        call.CallerName,
                        call.CallerID, callType, duration, call.TransferredTo);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: AddCallToCallHistory", e);
            }
        }

        /// <summary>
        /// Full teardown for one session. It removes the active call and writes its history, drops
        /// its stored INVITE, opened marker and popup URL, and updates the UI. endCall is read
        /// before the removal, so only calls that had been answered trigger EndCallStatusChange,
        /// which runs in finally even if a later step threw.
        /// </summary>
        public void RemoveActiveCall(int sessionID)
        {
            bool endCall = false;
            try
            {
                ActiveCall ac = activeCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                endCall = ac != null ? ac.hasDuration : false;
                RemoveActiveCall(ac);
                ActiveCall.inviteHeaders.TryRemove(sessionID, out _);
                ActiveCall.openedInviteHeaders.TryRemove(sessionID, out _);
                ActiveCall.popupButtonHeaders.TryRemove(sessionID, out _);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                    // The popup button is hidden only when no session still has a popup URL.
                    if (ActiveCall.popupButtonHeaders.Count < 1) mainWindow.PopupButton.Visibility = Visibility.Hidden;
                    mainWindow.TeamStaticticsViewModel.SetSessionIDafterRemoveCall(sessionID); 
                });
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("RemoveActiveCall Exception on sessionID:" + sessionID, e);
            }
            finally
            {
                if (endCall)
                    EndCallStatusChange();

            }
           

        }

        /// <summary>
        /// If the removed call is on the current line, that line's hold and in-call flags are
        /// cleared first. The call is then removed, written to history, and any taskbar flashing
        /// stops.
        /// </summary>
        public void RemoveActiveCall(ActiveCall activeCall)
        {
            try
            {
                if (activeCall == null)
                    return;
                if (activeCall.Line == currentLine)
                    ResetCurrentCall();
                activeCallsList.Remove(activeCall);
                AddCallToCallHistory(activeCall);

                TaskBarHelper.StopFlashingWindow();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: RemoveActiveCall", e);
            }
        }

        /// <summary>
        /// Sends a REFER for the session, using the current call when sessionID is 0. A library
        /// result of 0 means the REFER was sent. The call then gets TransferredTo, so an outgoing
        /// call is logged as TRANSFERRED, and it is removed locally without waiting for the
        /// transfer to finish. On a non-zero result nothing changes.
        /// </summary>
        public void BlindTransfer(string referTo, int sessionID = 0)
        {
            if (!SIPInitialized || !Connected)
                return;
            MilelixLogger.LOGGER.Trace("BlindTransfer call sessionID " + sessionID + ",referTo" + referTo);
            if (sessionID == 0)
                sessionID = GetCurrentCallSessionID();
            string destination = GetSipURL(referTo);
            int isCall = portSipLib.refer(sessionID, destination);
            if (isCall == 0)
            {
                try
                {
                    ActiveCall call = activeCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                    call.TransferredTo = referTo;
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("BlindTransfer exception", e);
                }
                RemoveActiveCall(sessionID);
                ResetCurrentCall();
            }
        }

        /// <summary>
        /// Makes sure a conference exists before calls join. If any active call is already in conf,
        /// the existing conference is reused and 0 is returned. Otherwise it creates an audio-only
        /// conference; on failure it destroys any leftover conference and tries once more,
        /// returning -530 if that fails too.
        /// </summary>
        public int StartConference()
        {
            if (!SIPInitialized || !Connected)
                return -530;
            MilelixLogger.LOGGER.Trace("StartConference");


            if (activeCallsList.Where(x => x.State == CALL_STATES.conf).Count() == 0)
            {
                MilelixLogger.LOGGER.Trace("createConference 1");

                if (portSipLib.createConference(IntPtr.Zero, VIDEO_RESOLUTION.VIDEO_NONE, false) != PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    MilelixLogger.LOGGER.Trace("Call portSipLib.destroyConference()");
                    portSipLib.destroyConference();
                    MilelixLogger.LOGGER.Trace("createConference 2");
                    if (portSipLib.createConference(IntPtr.Zero, VIDEO_RESOLUTION.VIDEO_NONE, false) != PortSIP.PortSIP_Errors.ECoreErrorNone)
                    {
                        MilelixLogger.LOGGER.Trace("createConference  = -530");
                        return -530;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Joins one session to the conference and marks it conf when the library succeeds. Once
        /// the readiness check passes it returns 0 whether or not the join worked, so a failed join
        /// shows only as the call's state staying the same. A session not in activeCallsList makes
        /// call.State throw, and the exception is logged.
        /// </summary>
        public int MoveToConf(int sessionID)
        {
            if (!SIPInitialized || !Connected)
                return -530;
            MilelixLogger.LOGGER.Trace("MoveToConf call sessionID " + sessionID);
            try
            {
                MilelixLogger.LOGGER.Trace("joinToConference");
                int ret = portSipLib.joinToConference(sessionID);
                if (ret == PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    ActiveCall call = activeCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                    call.State = CALL_STATES.conf;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Exception: MoveToConf call sessionID " + sessionID, e);
            }
            return 0;
        }

        /// <summary>
        /// Connects two calls to each other. Returns -100 when not ready or with fewer than two
        /// calls. Returns -200 when more than two calls exist and neither two held calls nor two
        /// talking-or-conference calls can be chosen. Returns -500 on a lookup or library
        /// exception, and otherwise the library's result.
        /// </summary>
        public int attendedRefer()
        {
            if (!SIPInitialized || !Connected)
                return -100;

            List<ActiveCall> calls;

            try
            {
                calls = activeCallsList.ToList();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("attendedRefer exception", e);
                calls = null;
            }

            // With three calls, one talking and two held, the two held calls are chosen; with one
            // held and two talking, the two talking calls are chosen.
            if (calls.Count() > 2)
            {
                calls = activeCallsList.Where(x => x.State == CALL_STATES.hold).ToList();
                if (calls.Count() != 2)
                    calls = activeCallsList.Where(x => x.State == CALL_STATES.talking || x.State == CALL_STATES.conf).ToList();
                if (calls.Count() != 2)
                    return -200;
            }
            else if (calls.Count() < 2)
                return -100;
            // The first chosen call is the REFER target and the second one receives the REFER; the
            // SIP URI sent is built from the second call's CallerID.
            int referTosessionID = calls[0].SessionID;
            string referTocallerID = calls[0].CallerID;
            int sessionID = calls[1].SessionID;
            string CallerID = calls[1].CallerID;
            string destination = GetSipURL(CallerID);
            try
            {
                // Each call is tagged with the other party's CallerID so both history entries show
                // the transfer.
                ActiveCall call = activeCallsList.Where(x => x.SessionID == referTosessionID).FirstOrDefault();
                call.TransferredTo = CallerID;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Finding call in attendedRefer Fail  1", e);
                return -500;
            }
            try
            {
                ActiveCall call2 = activeCallsList.Where(x => x.SessionID == sessionID).FirstOrDefault();
                call2.TransferredTo = referTocallerID;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Finding call in attendedRefer Fail  2", e);
                return -500;
            }
            int isCall;
            try
            {
                isCall = portSipLib.attendedRefer(sessionID, referTosessionID, destination);
            }
            catch (Exception e)
            {
                isCall = -500;
                MilelixLogger.LOGGER.ErrorException("portSipLib.attendedRefer Exception ", e);
            }

            // On success both calls are removed, each writing history, and the current line's
            // flags are reset.
            if (isCall == 0)
            {
                foreach (ActiveCall ac in calls)
                {
                    RemoveActiveCall(ac);
                }
                ResetCurrentCall();
            }

            return isCall;
        }

        /// <summary>
        /// Re-entry guard: a second ConferenceAllCalls while one is running returns at once.
        /// </summary>
        public bool ConferenceAllCallsIsRunning = false;

        /// <summary>
        /// Puts every active call that is neither ringing nor already in conference into the
        /// conference. Held calls are unheld first, and a call whose unhold fails is still passed
        /// to MoveToConf. If StartConference fails, no call is moved and the guard flag is cleared
        /// before returning.
        /// </summary>
        public void ConferenceAllCalls()
        {
            if (!SIPInitialized || !Connected)
                return;
            if (ConferenceAllCallsIsRunning)
                return;
            ConferenceAllCallsIsRunning = true;
            MilelixLogger.LOGGER.Trace("ConferenceAllCalls Start...");
            CurrentLineHoldStatus.Value = false;
            if (activeCallsList != null && activeCallsList.Any())
            {
                try
                {
                    if (StartConference() != 0)
                    {
                        ConferenceAllCallsIsRunning = false;
                        return;
                    }

                    foreach (ActiveCall ac in activeCallsList.Where(x => x.State != CALL_STATES.ringing && x.State != CALL_STATES.conf))
                    {
                        try
                        {
                            if (ac.State == CALL_STATES.hold)
                            {
                                if (portSipLib.unHold(ac.SessionID) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                                {
                                    ac.State = CALL_STATES.talking;
                                    ac.OnHold = false;
                                }
                            }
                            MoveToConf(ac.SessionID);
                        }
                        catch (Exception e)
                        {
                            MilelixLogger.LOGGER.ErrorException("MoveToConf loop Error ", e);
                        }
                    }
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("MoveToConf Error ", e);
                }

                ResetCurrentCall();
            }
            ConferenceAllCallsIsRunning = false;
        }

        /// <summary>
        /// Clears the selected line's hold and in-call flags; it changes no call and sends nothing
        /// to the library.
        /// </summary>
        public void ResetCurrentCall()
        {
            CurrentLineHoldStatus.Value = false;
            currentLineInCall.Value = 0;
        }

        /// <summary>
        /// Holds each active call other than sessionID that is not already held, then unholds
        /// sessionID. HoldToggle decides by OnHold, so these calls are held when OnHold agrees with
        /// State. A session not in the list, such as 0, only causes the holds.
        /// </summary>
        public void HoldOtherCalls(int sessionID)
        {
            if (activeCallsList.Any())
            {
                try
                {

                    foreach (ActiveCall call in activeCallsList.Where(x => x.SessionID != sessionID && x.State != CALL_STATES.hold))
                    {
                        HoldToggle(call.SessionID);
                    }
                    UnHold(sessionID);
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("HoldOtherCalls UnHold exception.", e);
                }
            }
        }

        /// <summary>
        /// Holds or unholds an active call according to its OnHold flag; unknown sessions are
        /// ignored.
        /// </summary>
        public void HoldToggle(int sessionId)
        {
            MilelixLogger.LOGGER.Trace("HoldToggle");
            var ac = activeCallsList.Where(x => x.SessionID == sessionId).FirstOrDefault();
            if (ac == null)
                return;
            else if (ac.OnHold)
                UnHold(ac);
            else
                Hold(ac);
        }

        public void Hold(int sessionID)
        {
            var ac = activeCallsList.Where(rx => rx.SessionID == sessionID).FirstOrDefault();
            if (ac != null)
                Hold(ac);
        }

        public void UnHold(int sessionID)
        {
            var ac = activeCallsList.Where(rx => rx.SessionID == sessionID).FirstOrDefault();
            if (ac != null)
                UnHold(ac);
        }


        /// <summary>
        /// State and OnHold change only when the library confirms the hold; a failed hold leaves
        /// the call as it was.
        /// </summary>
        public void Hold(ActiveCall call)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                if (portSipLib.hold(call.SessionID) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    call.State = CALL_STATES.hold;
                    call.OnHold = true;
                    if (call.SessionID == GetCurrentCallSessionID())
                        CurrentLineHoldStatus.Value = true;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got SipController Hold exception.", e);
            }

        }

        /// <summary>
        /// After a confirmed unhold, every other talking call is held, so at most one active call
        /// is talking once this succeeds. Conference calls are not in the talking state and are
        /// left alone.
        /// </summary>
        public void UnHold(ActiveCall call)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                if (portSipLib.unHold(call.SessionID) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    call.State = CALL_STATES.talking;
                    call.OnHold = false;
                    if (call.SessionID == GetCurrentCallSessionID())
                        CurrentLineHoldStatus.Value = false;
                    List<ActiveCall> holdCalls = activeCallsList.Where(x => x.State == CALL_STATES.talking && x.SessionID != call.SessionID).ToList();
                    foreach (ActiveCall ac in holdCalls)
                    {
                        Hold(ac);
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got SipController UnHold exception.", e);
            }
        }

        /// <summary>
        /// Builds and initializes the library object. The user agent is a fixed prefix plus the app
        /// version, and library logs go under LocalApplicationData. If initialize fails, it
        /// releases the callback handlers and returns false. Otherwise it sets SIPInitialized,
        /// applies the license key and SRTP policy, and returns true; a trial or wrong key is only
        /// logged.
        /// </summary>
        public bool InitializeSip()
        {
            MilelixLogger.LOGGER.Trace("InitializeSip");
            int nRet = -1;
            TRANSPORT_TYPE transportType = Properties.Settings.Default.TransportType;
            string AgentInfo = "JalviNix " + Properties.Settings.Default.Version;

            string LogFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Milelix\\logs\\");
            string LicenseKey = "YOUR_PORTSIP_LICENSE_KEY";

            MilelixLogger.LOGGER.Trace("Start InitializeSip agent:" + AgentInfo);

            // A normal re-initialization tears the previous instance down first. After a network
            // change the old instance is not uninitialized, and the new one is created with other
            // constructor arguments.
            if (portSipLib != null && SIPInitialized && !IsNetWorkChanged)
            {
                portSipLib.unInitialize();
                portSipLib.releaseCallbackHandlers();
                SIPInitialized = false;
            }
            if (IsNetWorkChanged)
                portSipLib = new PortSIP.PortSIPLib(1, 1, this);
            else
                portSipLib = new PortSIP.PortSIPLib(0, 0, this);

            // createCallbackHandlers is paired with releaseCallbackHandlers, which runs on
            // initialize failure and in UnInitializeSipServer.
            portSipLib.createCallbackHandlers();

            // Library logging is off unless the app's logger level is Full, which selects debug
            // output.
            PORTSIP_LOG_LEVEL level = PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE;
            if (MilelixLogger.loggerLEVEL == "Full")
            {
                level = PORTSIP_LOG_LEVEL.PORTSIP_LOG_DEBUG;
            }

            // MAX_LINES is passed as the library's line count, matching the slots GetNewLine hands
            // out.
            nRet = portSipLib.initialize(
                transportType,
                level,
                LogFilePath,
                MAX_LINES,
                AgentInfo,
                false,
                false
                );

            if (nRet != PortSIP.PortSIP_Errors.ECoreErrorNone)
            {
                MilelixLogger.LOGGER.Error("Failed to connect. Error: Initialization failed." + nRet);
                portSipLib.releaseCallbackHandlers();
                return false;
            }

            SIPInitialized = true;


            MilelixLogger.LOGGER.Error("Initialized successfully");
            nRet = portSipLib.setLicenseKey(LicenseKey);

            if (nRet == PortSIP.PortSIP_Errors.ECoreTrialVersionLicenseKey)
            {
                MilelixLogger.LOGGER.Error("The license is limited. Calls are limited");
            }
            else if (nRet == PortSIP.PortSIP_Errors.ECoreWrongLicenseKey)
            {
                MilelixLogger.LOGGER.Error("Wrong license :PortSIP_Errors.ECoreWrongLicenseKey");
            }


            // SetEncryption returns early unless SIPInitialized is true, so it has to follow the
            // flag being set.
            SetEncryption();

            return true;
        }

        /// <summary>
        /// Returns the first port from MIN_PORT to MAX_PORT with no active local TCP connection; if
        /// 65000 is in use and 65001 is not, port is 65001. Only established TCP connections are
        /// checked, not listeners or UDP. Returns false with port 0 when every port in the range is
        /// busy or an exception occurs.
        /// </summary>
        public bool GetLocalPort(out int port)
        {
            port = 0;
            try
            {
                IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
                TcpConnectionInformation[] tcpConnections = ipProperties.GetActiveTcpConnections();

                for (int Port = MIN_PORT; Port <= MAX_PORT; Port++)
                {
                    if (!tcpConnections.Where(x => x.LocalEndPoint.Port == Port).Any())
                    {
                        port = Port;
                        return true;
                    };
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: GetLocalPort", e);
            }
            return false;
        }

        /// <summary>
        /// Applies the SRTP policy from settings. Returns false only when not initialized, and true
        /// otherwise, even when the library call threw.
        /// </summary>
        public bool SetEncryption()
        {
            if (!SIPInitialized)
                return false;

            MilelixLogger.LOGGER.Trace("SetEncryption");
            try
            {
                SRTP_POLICY Encryption = Properties.Settings.Default.EncryptionMode;
                portSipLib.setSrtpPolicy(Encryption);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: SetEncryption", e);
            }

            return true;
        }

        /// <summary>
        /// Sets the SIP account and starts registration; the registration outcome arrives later
        /// through onRegisterSuccess or onRegisterFailure. Return codes: -401 when not initialized
        /// or when setUser fails, 400 when user name, password or server is empty, 500 when
        /// registerServer fails, and 0 when the request went out.
        /// </summary>
        public int RegisterToServer()
        {
           
            if (!SIPInitialized)
            {
                ConnectSipIsRunning = false;
                return -401;
            }

            MilelixLogger.LOGGER.Trace("SOFTLOG RegisterToServer Start");
            string agent = Properties.Settings.Default.SipUserName.Trim();
            // AuthName holds the password from settings and is passed as USER_PASSWORD; the user
            // name is also passed as the auth name in setUser.
            string AuthName = Properties.Settings.Default.SipPassword.Trim();

            string DISPLAY_NAME = string.Empty;
            string USER_NAME = agent;

            string USER_PASSWORD = AuthName;

            string SIP_SERVER = Properties.Settings.Default.SipServer.Trim();
            string SIP_SERVER_Domain = Properties.Settings.Default.SipDomain.Trim();

            int SIP_PORT = Properties.Settings.Default.SipPort;

            // Uses the untrimmed StunServer when it has any non-space text; otherwise an empty
            // server is passed.
            string STUN_SERVER = Properties.Settings.Default.StunServer.Trim() != "" ? Properties.Settings.Default.StunServer : "";

            int STUN_PORT = Properties.Settings.Default.StunPort;

            if (!string.IsNullOrEmpty(agent) && !string.IsNullOrEmpty(AuthName) && !string.IsNullOrEmpty(SIP_SERVER))
            {
                // Set user as normal SIP account
                string LOCAL_IP_ADDRESS = getLocalIP();

                int LOCAL_SIP_PORT = 0;
                // Binding a UDP client to port 0 lets the OS choose a free port. The client is
                // closed right away, and that port number is given to the library as the local SIP
                // port.
                using (var udpClient = new UdpClient(0, AddressFamily.InterNetwork))
                    LOCAL_SIP_PORT = ((IPEndPoint)udpClient.Client.LocalEndPoint).Port;
                int nRet = portSipLib.setUser(USER_NAME, DISPLAY_NAME, USER_NAME,
                    USER_PASSWORD, LOCAL_IP_ADDRESS, LOCAL_SIP_PORT,
                    SIP_SERVER_Domain, SIP_SERVER, SIP_PORT,
                    STUN_SERVER, STUN_PORT, "", 0);

                if (nRet != PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    // A failed setUser uninitializes the library completely, so the next
                    // ConnectSip starts over.
                    UnInitializeSipServer();
                    return -401;
                }

                // A registration failure uninitializes the library and clears both flags; the
                // check below then returns 500.
                nRet = portSipLib.registerServer(60, 5);
                if (nRet != PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    SIPInitialized = false;
                    ConnectSipIsRunning = false;
                    portSipLib.unInitialize();
                    portSipLib.releaseCallbackHandlers();
                }
                // Performance regarding media traffic  
                portSipLib.setKeepAliveTime(30);

                if (nRet != PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    SIPInitialized = false;
                    ConnectSipIsRunning = false;

                    MilelixLogger.LOGGER.Error("SOFTLOG Failed to connect. Error: Connection failed.");
                    return 500;
                }

                return 0;
            }

            ConnectSipIsRunning = false;
            return 400;
        }

        /// <summary>
        /// Unregisters and marks the controller disconnected, but leaves the library initialized,
        /// unlike UnInitializeSipServer.
        /// </summary>
        public void SimpleUnRegister()
        {
            if (!SIPInitialized || !Connected) return;
            MilelixLogger.LOGGER.Trace("SOFTLOG SimpleUnRegister start ");
            try
            {
                int retval = portSipLib.unRegisterServer();
                Connected = false;

                MilelixLogger.LOGGER.Trace($"SOFTLOG SimpleUnRegister return value =  {retval} ");
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got portSipLib.unRegisterServer exception.", e);
            }
        }

        /// <summary>
        /// Reconnects from scratch: unregisters if connected, re-initializes and registers again.
        /// It returns -1 when any call exists, and -500 when the last attempt that got past this
        /// check was under one second ago, also clearing Connected. It returns -550 while another
        /// connect runs and -600 when InitializeSip returns false. Otherwise it returns
        /// RegisterToServer's result, which stays -500 if that call throws.
        /// </summary>
        public int ConnectSip()
        {
            MilelixLogger.LOGGER.Trace("SOFTLOG Connect SIP");
            if ((activeCallsList != null && activeCallsList.Any()) || (incomingCallsList != null && incomingCallsList.Any()))
            {
                return -1;
            }
            var timeFromPrev = ConnectSipLastRun;
            var totalTimeWithoutReConnect = DateTime.Now.Subtract(ConnectSipLastRun).TotalSeconds;
            if (totalTimeWithoutReConnect < 1)
            {
                MilelixLogger.LOGGER.Trace("SOFTLOG Stop ConnectSip, too Many Retries in 15 Sec");
                Connected = false;
                return -500;
            }
            // The timestamp moves only for attempts that pass the throttle, so at most one attempt
            // per second gets past it.
            ConnectSipLastRun = DateTime.Now;

            MilelixLogger.LOGGER.Trace("SOFTLOG Start ConnectSip() : ConnectSipIsRunning " + ConnectSipIsRunning);

            if (ConnectSipIsRunning)
            {
                return -550;
            }
            ConnectSipIsRunning = true;
            int result = -500;
            if (Connected)
            {
                try
                {
                    portSipLib.unRegisterServer();
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("SOFTLOG Got ConnectSip portSipLib.unRegisterServer exception.", e);
                }
                Connected = false;
            }

            try
            {
                if (!InitializeSip())
                {
                    MilelixLogger.LOGGER.Warn("SOFTLOG Failed to initializa SIP");
                    ConnectSipIsRunning = false;
                    Connected = false;
                    return -600;
                }
            }
            catch (Exception ex)
            {
                MilelixLogger.LOGGER.ErrorException("SOFTLOG InitializeSip", ex);
            }
            
            try
            {
                result = RegisterToServer();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("SOFTLOG Got ConnectSip portSipLib.RegisterServer exception.", e);
                ConnectSipIsRunning = false;
            }
            

            return result;
        }

        /// <summary>
        /// Tears the library down and clears both the initialized and connect-in-progress flags;
        /// RegisterToServer uses it when setUser fails.
        /// </summary>
        protected internal void UnInitializeSipServer()
        {
            portSipLib.unInitialize();
            portSipLib.releaseCallbackHandlers();
            SIPInitialized = false;
            ConnectSipIsRunning = false;
        }

        /// <summary>
        /// Reapplies the saved audio devices on a worker thread and returns true at once. It counts
        /// recording devices, waits one second and counts again; if the count did not change it
        /// waits two more seconds. LoadAudioDevices therefore runs one second after a count change,
        /// or three seconds when none was seen.
        /// </summary>
        public bool ReloadAudioDevices()
        {
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    if (!SIPInitialized || !Connected)
                        return;
                    int devicesCount = portSipLib.getNumOfRecordingDevices();
                    Thread.Sleep(1000);
                    int devicesCount1 = portSipLib.getNumOfRecordingDevices();
                    if (devicesCount == devicesCount1)
                    {
                        Thread.Sleep(2000);
                    }
                    LoadAudioDevices();
                }
                catch (Exception e)
                {
                    MilelixLogger.LOGGER.ErrorException("ReloadAudioDevices exception", e);
                }
            });
            return true;
        }

        /// <summary>
        /// Applies the saved microphone and speaker indices to the library and returns true only
        /// when the library accepts them. An exception shows a warning box and returns false.
        /// </summary>
        public bool LoadAudioDevices()
        {
            if (!SIPInitialized || !Connected)
                return false;
            int nRet = -1;
            try
            {
                nRet = portSipLib.setAudioDeviceId(Properties.Settings.Default.Microphone, Properties.Settings.Default.Speakers);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("setAudioDevice ErrorException", e);
                DradaTra.HelpWindows.AlertBox.Show("Attention", "AudioDevice error, doesn't support device", MessageBoxType.Warning, DradaTra.HelpWindows.MessageBoxImage.Warning);
            }
            if (nRet == PortSIP.PortSIP_Errors.ECoreErrorNone)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each recording-device index to its name. The 256-length StringBuilder is the buffer
        /// the library fills. Devices whose name lookup fails are left out, so keys can have gaps.
        /// Names pass through EncodeUTF8Hebrew, and an empty map is returned when not initialized
        /// or not connected.
        /// </summary>
        public Dictionary<int, string> MicrophoneDevices()
        {
            Dictionary<int, string> Microphones = new Dictionary<int, string>();
            if (!SIPInitialized || !Connected)
                return Microphones;
            try
            {
                int deviceCount = 0;

                deviceCount = portSipLib.getNumOfRecordingDevices();
                for (int i = 0; i < deviceCount; i++)
                {
                    StringBuilder deviceName = new StringBuilder();
                    deviceName.Length = 256;

                    if (portSipLib.getRecordingDeviceName(i, deviceName, 256) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                    {
                        Microphones.Add(i, EncodeUTF8Hebrew(deviceName.ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: MicrophoneDevices", e);
            }

            return Microphones;
        }

        /// <summary>
        /// Same as MicrophoneDevices, but for playout devices.
        /// </summary>
        public Dictionary<int, string> SpeakerDevices()
        {
            Dictionary<int, string> Speakers = new Dictionary<int, string>();
            if (!SIPInitialized || !Connected)
                return Speakers;
            try
            {
                int deviceCount = 0;

                deviceCount = portSipLib.getNumOfPlayoutDevices();
                for (int i = 0; i < deviceCount; i++)
                {
                    StringBuilder deviceName = new StringBuilder();
                    deviceName.Length = 256;
                    if (portSipLib.getPlayoutDeviceName(i, deviceName, 256) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                    {
                        Speakers.Add(i, EncodeUTF8Hebrew(deviceName.ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: SpeakerDevices", e);
            }


            return Speakers;
        }

        /// <summary>
        /// Returns the playout device name for index i, or empty when not ready, when the lookup
        /// fails or when it throws. Unlike SpeakerDevices it does not re-encode the name.
        /// </summary>
        public String GetSpeakerName(int i)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return String.Empty;
                StringBuilder deviceName = new StringBuilder();
                deviceName.Length = 256;
                if (portSipLib.getPlayoutDeviceName(i, deviceName, 256) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    return deviceName.ToString();
                }
                return String.Empty;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: GetSpeakerName", e);
            }

            return String.Empty;
        }

        /// <summary>
        /// Recording-device counterpart of GetSpeakerName; it also returns the name without
        /// re-encoding it.
        /// </summary>
        public String GetMicrophoneName(int i)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return String.Empty;

                StringBuilder deviceName = new StringBuilder();
                deviceName.Length = 256;

                if (portSipLib.getRecordingDeviceName(i, deviceName, 256) == PortSIP.PortSIP_Errors.ECoreErrorNone)
                {
                    return deviceName.ToString();
                }
                return String.Empty;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: GetMicrophoneName", e);
            }
            return String.Empty;
        }

        /// <summary>
        /// Rebuilds the codec list. It clears the list and adds the saved codecs in order, or G729,
        /// PCMU and PCMA when none are saved. It adds the DTMF payload codec when DTMF mode is RFC
        /// 2833, so telephone events can be negotiated. Returns true once past the readiness check,
        /// also after an exception.
        /// </summary>
        public bool LoadAudioCodecs()
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return false;
                MilelixLogger.LOGGER.Trace("LoadAudioCodecs");
                List<AUDIOCODEC_TYPE> audioCodecs = Properties.Settings.Default.AudioCodecs;

                portSipLib.clearAudioCodec();

                if (audioCodecs == null || !audioCodecs.Any())
                {
                    portSipLib.addAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_G729);
                    portSipLib.addAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_PCMU);
                    portSipLib.addAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_PCMA);
                }
                else
                {
                    foreach (AUDIOCODEC_TYPE ac in audioCodecs)
                    {
                        portSipLib.addAudioCodec(ac);
                    }
                }

                if (Properties.Settings.Default.DTMFMode == DTMF_METHOD.DTMF_RFC2833)
                    portSipLib.addAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_DTMF);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: LoadAudioCodecs", e);
            }
            return true;
        }

        /// <summary>
        /// Clears every video codec, so no video is offered.
        /// </summary>
        public void LoadVideoCodecs()
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                MilelixLogger.LOGGER.Trace("LoadVideoCodecs");
                portSipLib.clearVideoCodec();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: LoadVideoCodecs", e);
            }
        }

        public void LoadAudioEffects()
        {

        }

        public string NormalizeCallerName(string rawCallerName)
        {
            string normalized = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(rawCallerName))
                    return normalized;

                var splitted = rawCallerName.Split(new[] { "@" }, StringSplitOptions.None);
                normalized = splitted[0].Replace("sip:", "");
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: NormalizeCallerName", e);
            }
            return normalized;
        }

        public string GetSipURL(string dest)
        {
            MilelixLogger.LOGGER.Trace("GetSipURL");
            string SIP_SERVER_Domain = string.IsNullOrWhiteSpace(Properties.Settings.Default.SipDomain) ? Properties.Settings.Default.SipServer : Properties.Settings.Default.SipDomain;
            return String.Format("sip:{0}@{1}", dest.Trim(), string.IsNullOrWhiteSpace(SIP_SERVER_Domain) ? "127.0.0.1" : SIP_SERVER_Domain);
        }

        /// <summary>
        /// Shuts down calls before unregistering. It hangs up each active call, rejects each
        /// incoming offer with 486 Busy Here and logs it to history, then unregisters if still
        /// connected. Does nothing when not initialized or not connected.
        /// </summary>
        public void Close()
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return;
                if (activeCallsList != null && activeCallsList.Any())
                {
                    foreach (ActiveCall ac in activeCallsList)
                    {
                        HangupCall(ac.SessionID);
                    }
                }


                if (incomingCallsList != null && incomingCallsList.Any())
                {
                    foreach (ActiveCall ac in incomingCallsList)
                    {
                        portSipLib.rejectCall(ac.SessionID, 486);
                        RemoveIncomingCall(ac, false, true);
                    }
                }
                MilelixLogger.LOGGER.Info("ONClose" + this.Connected);

                if (Connected)
                {
                    portSipLib.unRegisterServer();
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERRR: SIP Close", e);
            }

        }
        #region PortSIP CallBack Handlers

        /// <summary>
        /// Runs when registration succeeds. Connected must be set first because LoadAudioCodecs,
        /// LoadVideoCodecs and LoadAudioDevices all return early when not connected. Device lists
        /// in an open settings window are filled only when they exist and are empty; a null list
        /// stays null because null?.Count == 0 is false. AutoAnswerMode is parsed from its settings
        /// string, and clearing ConnectSipIsRunning lets later connects and signaling handling go
        /// ahead.
        /// </summary>
        public int onRegisterSuccess(int callbackIndex, int callbackObject, String statusText, int statusCode)
        {
            MilelixLogger.LOGGER.Trace($"Sip controller onRegisterSuccess call: statusText = {statusText}, statusCode = {statusCode} ");

            this.Connected = true;
            IsNetWorkChanged = false;


            LoadAudioCodecs();
            LoadVideoCodecs();
            LoadAudioDevices();

            Application.Current.Dispatcher.Invoke(() =>
            {
                var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                if (mainWindow.settings != null)
                {
                    if (mainWindow.settings.GetMicrophones?.Count == 0) mainWindow.settings.GetMicrophones = MicrophoneDevices();
                    if (mainWindow.settings.GetSpeakers?.Count == 0) mainWindow.settings.GetSpeakers = SpeakerDevices();
                }
            });
            AutoAnswerMode = (AUTOANSWERMODE)Enum.Parse(typeof(AUTOANSWERMODE), Properties.Settings.Default.AutoAnswerMode);
            ConnectSipIsRunning = false;
            return 0;
        }

        /// <summary>
        /// Marks the controller disconnected and idle and returns 0. The finally block shows the
        /// unregistered-extension alert on the UI thread unless the failure follows a network
        /// change.
        /// </summary>
        public int onRegisterFailure(int callbackIndex, int callbackObject, String statusText, int statusCode)
        {
            MilelixLogger.LOGGER.Trace($"Sip controller onRegisterFailure call: statusText = {statusText}, statusCode = {statusCode} ");

            

            int ret;
            try
            {
                this.Connected = false;
                ConnectSipIsRunning = false;
                ret = 0;
                return ret;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got onRegisterFailure set connected ", e);
                ret = -100;
                return ret;
            }
            finally
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!IsNetWorkChanged)
                    {
                        DradaTra.HelpWindows.AlertBox.Show("Unregistered Extension", "You have successfully logged in, but was unable to register the extension. " + Environment.NewLine + " Please confirm that your external IP address exists in:", MessageBoxType.Warning, DradaTra.HelpWindows.MessageBoxImage.UnregistereExtension);
                    }
                });
                
                
            }
        }

        /// <summary>
        /// Accepts or rejects a new inbound call. It rejects with 500 when no microphone is listed,
        /// and with 486 Busy Here when calls exist and call waiting is off, or when no line is
        /// free. An accepted call goes into incomingCallsList as ringing on its own line and
        /// IncomingCallEvent fires. The ring plays unless silent call waiting applies because other
        /// calls already exist.
        /// </summary>
        public int onInviteIncoming(int callbackIndex,
                                int callbackObject,
                                int sessionId,
                                String callerDisplayName,
                                String caller,
                                String calleeDisplayName,
                                String callee,
                                String audioCodecNames,
                                String videoCodecNames,
                                bool existsAudio,
                                bool existsVideo)
        {
            try
            {
                if (!SIPInitialized || !Connected)
                    return 0;

                if (MicrophoneDevices().Count() == 0)
                {
                    portSipLib.rejectCall(sessionId, 500);
                    return 0;
                }

                
                MilelixLogger.LOGGER.Trace("onInviteIncoming call callerDisplayName:" + callerDisplayName);

                IntPtr strBuf = Marshal.StringToHGlobalUni(callerDisplayName);
                Marshal.FreeHGlobal(strBuf);

                bool playRinging = true;
                if (incomingCallsList.Any() || activeCallsList.Any())
                {
                    if (!Properties.Settings.Default.CallWaiting)
                    {
                        portSipLib.rejectCall(sessionId, 486);
                        return 0;
                    }
                    else if (Properties.Settings.Default.SilentCallWaiting)
                        playRinging = false;
                }
                int line;
                if (!GetNewLine(out line))
                {
                    portSipLib.rejectCall(sessionId, 486);
                    return -1;
                }

                var call = new ActiveCall();
                call.State = CALL_STATES.ringing;
                call.SessionID = sessionId;
                call.CallerID = NormalizeCallerName(caller);
                // The display name is used only when it is non-blank and differs from the
                // normalized number; otherwise both name fields fall back to the number.
                if (!string.IsNullOrWhiteSpace(callerDisplayName) && call.CallerID != callerDisplayName)
                {
                    call.CallerName = callerDisplayName;
                }
                else
                {
                    call.CallerName = call.CallerID;
                    call.callerName = call.CallerID;
                }

                call.CallerID = NormalizeCallerName(caller);

                call.Line = line;
                call.Direction = CALL_DIRECTION.INCOMING;
                incomingCallsList.Add(call);
                sendEventOnIncomingCall();
                if (playRinging)
                    PlayRinging();
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: onInviteIncoming ", e);
            }
            return 0;
        }

        /// <summary>
        /// Plays the OnDial clip on the call speaker when that setting is on.
        /// </summary>
        public int onInviteTrying(int callbackIndex, int callbackObject, int sessionId)
        {
            if (Properties.Settings.Default.OnDialSound)
                SipControllerShortPlayMp3("OnDial", true);
            return 0;
        }

        public int onInviteSessionProgress(int callbackIndex,
                        int callbackObject,
                        int sessionId,
                        String audioCodecNames,
                        String videoCodecNames,
                        bool existsEarlyMedia,
                        bool existsAudio,
                        bool existsVideo)
        {
            return 0;
        }

        /// <summary>
        /// Only looks the call up; remote ringing changes no state.
        /// </summary>
        public int onInviteRinging(int callbackIndex,
                        int callbackObject,
                        int sessionId,
                        String statusText,
                        int statusCode)
        {
            try
            {
                ActiveCall call = activeCallsList.Where(x => x.SessionID == sessionId).FirstOrDefault();
                if (call == null)
                    return 0;
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: onInviteRinging", e);
            }
            return 0;
        }

        /// <summary>
        /// Called when the far end answers an outgoing call. The call starts counting duration and
        /// takes the callee's display name when one is given. It takes the callee number unless
        /// that contains qp_, which keeps the number set in Call. If the user switched to another
        /// line meanwhile, the answered call is put on hold.
        /// </summary>
        public int onInviteAnswered(int callbackIndex,
                         int callbackObject,
                         int sessionId,
                         String callerDisplayName,
                         String caller,
                         String calleeDisplayName,
                         String callee,
                         String audioCodecNames,
                         String videoCodecNames,
                         Boolean existsAudio,
                         Boolean existsVideo)
        {

            try
            {
                ActiveCall call = activeCallsList.Where(x => x.SessionID == sessionId).FirstOrDefault();
                if (call == null)
                    return 0;

                call.hasDuration = true;
                if (calleeDisplayName != "")
                    call.CallerName = calleeDisplayName;
                if (!callee.Contains("qp_"))
                    call.CallerID = NormalizeCallerName(callee);
                if (CurrentLine != call.Line)
                    Hold(call);
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: onInviteAnswered", e);
            }
            return 0;
        }

        /// <summary>
        /// A failed outgoing call is removed and written to history like a hangup.
        /// </summary>
        public int onInviteFailure(int callbackIndex, int callbackObject, int sessionId, String reason, int code)
        {
            RemoveActiveCall(sessionId);
            return 0;
        }

        public int onInviteUpdated(int callbackIndex, int callbackObject, int sessionId,
                        String audioCodecNames, String videoCodecNames, Boolean existsAudio, Boolean existsVideo)
        {
            return 0;
        }

        /// <summary>
        /// When media connects, restarts the call timer and marks the call talking. The ring is
        /// stopped one second later on a worker thread, so this callback does not block.
        /// </summary>
        public int onInviteConnected(int callbackIndex, int callbackObject, int sessionId)
        {
            try
            {
                ActiveCall ac = activeCallsList.Where(x => x.SessionID == sessionId).FirstOrDefault();
                if (ac != null)
                {
                    ac.resetCallTime();
                    ac.State = CALL_STATES.talking;
                    ac.hasDuration = true;
                }
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        Thread.Sleep(1000);
                        StopRinging();
                    }
                    catch (Exception e)
                    {
                        MilelixLogger.LOGGER.ErrorException("onInviteConnected exception", e);
                    }
                });
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: onInviteConnected", e);
            }

            return 0;
        }

        public int onInviteBeginingForward(int callbackIndex, int callbackObject, String forwardTo)
        {
            return 0;
        }

        /// <summary>
        /// Handles a remote hangup for either list. RemoveActiveCall covers dialing or answered
        /// calls. RemoveIncomingCall with isMissed true logs a never-answered offer as MISSED and
        /// finds nothing for calls that were already active.
        /// </summary>
        public int onInviteClosed(int callbackIndex, int callbackObject, int sessionId)
        {
            RemoveActiveCall(sessionId);
            RemoveIncomingCall(sessionId, true);
            StopRinging();
            TaskBarHelper.StopFlashingWindow();

            if (Properties.Settings.Default.HangUpSound)
                SipControllerShortPlayMp3("Hangup", true);
            return 0;
        }

        /// <summary>
        /// After an answered call ends, selects the user status stored in SoftphoneEndCallStatus,
        /// when that feature is enabled and the value is not negative. Items are matched by their
        /// DataContext converted to int, and an open mini view is synced to NotifySelectedIndex.
        /// Nothing changes when no item matches.
        /// </summary>
        private void EndCallStatusChange()
        {           
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Properties.Settings.Default.SoftphoneEndCallStatus > -1 && Properties.Settings.Default.SoftphoneEndCallStatusEnabled)
                    {
                        var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                        var comboItems = mainWindow.UserStatusCombo.Items;

                        foreach (object it in mainWindow.UserStatusCombo.Items)
                        {
                            if (Convert.ToInt32(((dynamic)it).DataContext) == Properties.Settings.Default.SoftphoneEndCallStatus)
                            {
                                mainWindow.UserStatusCombo.SelectedItem = it;
                                if (mainWindow.MiniView != null) mainWindow.MiniView.UserStatusComboMini.SelectedIndex = mainWindow.NotifySelectedIndex.Value; 
                                return;
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.Error("ERROR: EndCallStatusChange", e);
            }
        }

        /// <summary>
        /// Remote hold and unhold leave the local call state unchanged.
        /// </summary>
        public int onRemoteHold(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        public int onRemoteUnHold(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames, string videoCodecNames, Boolean existsAudio, Boolean existsVideo)
        {
            return 0;
        }

        /// <summary>
        /// Inbound REFER and transfer progress events are ignored.
        /// </summary>
        public int onReceivedRefer(int callbackIndex,
                    int callbackObject,
                    int sessionId,
                    int referId,
                    String to,
                    String from,
                    String referSipMessage)
        {
            return 0;
        }

        public int onReferAccepted(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        public int onReferRejected(int callbackIndex, int callbackObject, int sessionId, String reason, int code)
        {
            return 0;
        }
        public int onTransferTrying(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        public int onTransferRinging(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        public int onACTVTransferSuccess(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        public int onACTVTransferFailure(int callbackIndex, int callbackObject, int sessionId, String reason, int code)
        {
            return 0;
        }

        /// <summary>
        /// Answers automatically when the INVITE asks for it. In mode ON it also answers when no
        /// call is active and at most the offer being decided is ringing, so a second concurrent
        /// offer is not auto-answered by mode.
        /// </summary>
        bool CheckAutoAnswerMode(bool SipHdrAutoAnswer)
        {
            // Header based autoanswer, always on
            if (SipHdrAutoAnswer)
            {
                return true;
            }
            else if (AutoAnswerMode == AUTOANSWERMODE.ON && activeCallsList.Count == 0 && incomingCallsList.Count <= 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inspects each received SIP message unless a connect is running, and every such message
        /// refreshes the liveness timestamp. For an INVITE seen for the first time in its session,
        /// the raw message is stored for later header reads, its popup URL is saved, the popup
        /// button area is shown, and the call may be auto-answered.
        /// </summary>
        public int onReceivedSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling)
        {
            if (!ConnectSipIsRunning)
            {
                MilelixLogger.LOGGER.Info(String.Format("onReceivedSignaling: {0}", signaling.ToString()));
                // Update last signal to keep the active connection alive
                SipSignalingUpdateTimeStamp();
                // get headers signaling
                if (signaling.ToString().StartsWith("INVITE"))
                {
                    try
                    {
                        if (!ActiveCall.inviteHeaders.ContainsKey(sessionId))
                        {
                            ActiveCall.inviteHeaders.TryAdd(sessionId, signaling);
                            SavePopupUrl(sessionId); // selected header added popup button
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                var mainWindow = (MainWindowView)System.Windows.Application.Current.MainWindow;
                                mainWindow.PopupButtonAreShown.Value = true;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        MilelixLogger.LOGGER.Info($"ERROR in onReceivedSignaling SavePopupUrl: ERROR = {ex.ToString()}");
                    }

                    try
                     {
                        // A message containing delay=0 counts as a header auto-answer request; the
                        // answer passes IsClick2Call, so such calls are logged as outgoing.
                        if (CheckAutoAnswerMode(signaling.ToString().Contains("delay=0")))
                        {
                        StopRinging();
                        SipControllerShortPlayMp3("AutoAnswerBeep", false);
                        AnswerCall(sessionId, true, true);
                         }
                    }
                    catch (Exception ex)
                    {
                        MilelixLogger.LOGGER.Info($"ERROR in onReceivedSignaling CheckAutoAnswerMode: ERROR = {ex.ToString()}");
                    }
                }
                try
                {
                    var isPrevPopupInActiveCall = activeCallsList.Any()? true:false;
                    MilelixLogger.LOGGER.Info(String.Format("POPUP STATE: onReceivedSignaling: AutoPopup = {0},  PrevPopupInActiveCall = {1}, inActiveCall = {2}", Properties.Settings.Default.AutoPopup, Properties.Settings.Default.PrevPopupInActiveCall, isPrevPopupInActiveCall));
                    // Opens the popup at signaling time only when AutoPopup is off, an INVITE is
                    // stored, the session has not opened one yet, and PrevPopupInActiveCall with
                    // active calls does not block it. This check runs for every later message of
                    // the session as well, so openedInviteHeaders and LastPopupURL keep it from
                    // repeating.
                    if (!ActiveCall.openedInviteHeaders.ContainsKey(sessionId) && ActiveCall.inviteHeaders.ContainsKey(sessionId) && !Properties.Settings.Default.AutoPopup && !(Properties.Settings.Default.PrevPopupInActiveCall && isPrevPopupInActiveCall))
                    {
                        MilelixLogger.LOGGER.Info("IF POPUP  onInviteIncoming \n");
                        OpenVcJsonUrl(sessionId);
                    }
               }
                catch (Exception ex)
                {
                    MilelixLogger.LOGGER.Info($"ERROR in onReceivedSignaling: ERROR = {ex.ToString()}");
                }
            }

            return 0;
        }

        private void SipSignalingUpdateTimeStamp()
        {
            SipSignalingLastTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Reconnect watchdog meant to be called periodically. It does nothing while any call is
        /// active. Otherwise, when no signaling has arrived for over 150 seconds, it runs
        /// ConnectSip with SipCheckStatusReconnectActive set to true for the duration.
        /// </summary>
        public void SipCheckStatus()
        {
            try
            {
                if (activeCallsList.Count > 0)
                    return;

                if (DateTime.Now.Subtract(SipSignalingLastTimeStamp).TotalSeconds > 150)
                {
                    SipCheckStatusReconnectActive = true;
                    try
                    {
                        ConnectSip();
                    }
                    catch (Exception e)
                    {
                        MilelixLogger.LOGGER.ErrorException("Got SipController SipCheckStatus exception.", e);
                    }
                    SipCheckStatusReconnectActive = false;
                }
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("ERROR: SipCheckStatus", e);
            }


        }

        /// <summary>
        /// True only while SipCheckStatus is running its reconnect.
        /// </summary>
        public bool SipCheckStatusReconnectActive { get; set; }

        public int onSendingSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling)
        {

            return 0;
        }

        /// <summary>
        /// Message-waiting, DTMF, OPTIONS, INFO, presence and messaging events are ignored.
        /// </summary>
        public int onWaitingVoiceMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return 0;
        }

        public int onWaitingFaxMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return 0;
        }

        public int onRecvDtmfTone(int callbackIndex, int callbackObject, int sessionId, int tone)
        {
            return 0;
        }

        public int onRecvOptions(int callbackIndex, int callbackObject, StringBuilder optionsMessage)
        {
            return 0;
        }

        public int onRecvInfo(int callbackIndex, int callbackObject, StringBuilder infoMessage)
        {
            return 0;
        }

        public int onPresenceRecvSubscribe(int callbackIndex, int callbackObject, int subscribeId, string fromDisplayName, string from, string subject)
        {
            return 0;
        }

        public int onPresenceOnline(int callbackIndex, int callbackObject, string fromDisplayName, string from, string stateText)
        {
            return 0;
        }

        public int onPresenceOffline(int callbackIndex, int callbackObject, string fromDisplayName, string from)
        {
            return 0;
        }

        public int onRecvMessage(int callbackIndex, int callbackObject, int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            return 0;
        }

        public int onRecvOutOfDialogMessage(int callbackIndex, int callbackObject, string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            return 0;
        }

        public int onSendMessageSuccess(int callbackIndex, int callbackObject, int sessionId, int messageId)
        {
            return 0;
        }

        public int onSendMessageFailure(int callbackIndex, int callbackObject, int sessionId, int messageId, string reason, int code)
        {
            return 0;
        }

        public int onSendOutOfDialogMessageSuccess(int callbackIndex, int callbackObject, int messageId, string fromDisplayName, string from, string toDisplayName, string to)
        {
            return 0;
        }

        public int onSendOutOfDialogMessageFailure(int callbackIndex, int callbackObject, int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code)
        {
            return 0;
        }

        public int onPlayAudioFileFinished(int callbackIndex, int callbackObject, int sessionId, string fileName)
        {
            return 0;
        }

        public int onPlayVideoFileFinished(int callbackIndex, int callbackObject, int sessionId)
        {
            return 0;
        }

        #endregion
        /// <summary>
        /// Packet and raw-media callbacks ignore their data and return 0.
        /// </summary>
        public int onReceivedRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio, byte[] RTPPacket, int packetSize)
        {
            return 0;
        }

        public int onSendingRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio, byte[] RTPPacket, int packetSize)
        {
            return 0;
        }

        public int onAudioRawCallback(IntPtr callbackObject, int sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz)
        {
            return 0;
        }

        public int onVideoRawCallback(IntPtr callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength)
        {
            return 0;
        }

        /// <summary>
        /// Plays a named clip from the Events subfolder of the ring folder on a worker thread,
        /// unless speakers are muted. Call sounds go to the WaveOut device whose name equals the
        /// call speaker's name cut to 31 characters, falling back to the ring device; other sounds
        /// use the ring device. The player is disposed after one second, so only the first second
        /// of a clip is heard.
        /// </summary>
        public void SipControllerShortPlayMp3(string mp3File,bool isCall=false)
        {
            if (MuteSpeakerState.Value)
                return;
            var mp3FilePath = mp3File;
            try
            {
                ThreadPool.QueueUserWorkItem(x =>
                {
                    try
                    {
                        mp3FilePath = (AppDomain.CurrentDomain.BaseDirectory + Properties.Settings.Default.RingFolder + "Events\\" + mp3File).Replace("\\", "/") + ".mp3";
                        using (Mp3FileReader mp3 = new Mp3FileReader(mp3FilePath))
                        {
                            using (WaveOutEvent players = new WaveOutEvent())
                            {
                                if (isCall)
                                {
                                    try
                                    {
                                        int deviceNumber = GetSpeakerRingDeviceID(int.Parse(Properties.Settings.Default.SpeakersRing));
                                        // WaveOut product names hold at most 31 characters, so the
                                        // library's device name is cut to that length before
                                        // comparing; when several devices match, the last one
                                        // wins.
                                        var outputDeviceName = GetSpeakerName(Properties.Settings.Default.Speakers).Length <= 31 ? GetSpeakerName(Properties.Settings.Default.Speakers) : GetSpeakerName(Properties.Settings.Default.Speakers).Substring(0, 31);
                                        for (int n = 0; n < WaveOut.DeviceCount; n++)
                                        {
                                            if (WaveOut.GetCapabilities(n).ProductName == outputDeviceName)
                                            {
                                                deviceNumber = n;
                                            }
                                        }
                                        players.DeviceNumber = deviceNumber;
                                    }
                                    catch (Exception e)
                                    {
                                        MilelixLogger.LOGGER.ErrorException("Failed playing sound SipControllerShortPlayMp3 - reader", e);
                                    }
                                }
                                else
                                    players.DeviceNumber = GetSpeakerRingDeviceID(int.Parse(Properties.Settings.Default.SpeakersRing));

                                players.Init(mp3);
                                players.Play();
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MilelixLogger.LOGGER.ErrorException("Failed playing sound SipControllerShortPlayMp3", e);
                    }
                });
            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("Got SipControllerShortPlayMp3 " + mp3FilePath + " exception.", e);
            }

        }

        /// <summary>
        /// Returns the first WaveOut device whose product name appears inside the saved ring device
        /// name; Contains is used because WaveOut names are cut to 31 characters. With no match or
        /// on an error it returns currentDeviceID.
        /// </summary>
        public int GetSpeakerRingDeviceID(int currentDeviceID)
        {
            try
            {
                for (int n = 0; n < WaveOut.DeviceCount; n++)
                {
                    var capabilities = WaveOut.GetCapabilities(n);
                    if (Properties.Settings.Default.SpeakersRingDeviceName.Contains(capabilities.ProductName))
                    {
                        return n;
                    }
                }
                return currentDeviceID;

            }
            catch (Exception e)
            {
                MilelixLogger.LOGGER.ErrorException("GetSpeakerRingDeviceID exception.", e);
            }
            return currentDeviceID;
        }

        //convert hebrew
        public string EncodeUTF8Hebrew(string element)
        {
            // Turns the string into bytes with the system default code page and reads those bytes
            // back as UTF-8. A name whose UTF-8 bytes were read as default-code-page characters
            // comes back as the original text; other text can be altered.
            return Encoding.UTF8.GetString(Encoding.Default.GetBytes(element));
        }
    }
}
