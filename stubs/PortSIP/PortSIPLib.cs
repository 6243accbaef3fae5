// Stand-in for the PortSIP SIP engine and its audio devices, which cannot be had here. It keeps
// session, hold, mute, conference and volume state from its inputs and answers through
// SIPCallbackEvents on its own thread. Registration and calls go to the service stand-in
// (stubs/Server) on the line's server and SIP port, in that stand-in's plain protocol over HTTP
// instead of SIP: it checks the line's password, routes calls and rings the line, which reads its
// signalling while registered, and hands transfers to it. There is no audio. setLicenseKey always
// refuses the key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PortSIP
{
    public class PortSIPLib
    {
        private const string Microphone = "Stand-in microphone";
        private const string Speaker = "Stand-in speaker";

        private readonly SIPCallbackEvents _events;
        private readonly BlockingCollection<Action> _callbacks = new BlockingCollection<Action>();
        private readonly ConcurrentDictionary<int, bool> _sessions = new ConcurrentDictionary<int, bool>(); // id -> on hold
        private readonly HashSet<int> _conference = new HashSet<int>();
        // Each session's call at the service and its side of it ("caller" or "callee").
        private readonly ConcurrentDictionary<int, (string CallId, string Side)> _calls = new ConcurrentDictionary<int, (string, string)>();
        // The party each dialled (or transferred) session is calling, as a SIP URI.
        private readonly ConcurrentDictionary<int, string> _dialled = new ConcurrentDictionary<int, string>();
        private readonly List<AUDIOCODEC_TYPE> _audioCodecs = new List<AUDIOCODEC_TYPE>();
        private int _lastSessionId;
        private bool _initialized;
        private bool _conferenceCreated;
        private string _user, _password, _server;
        private int _port;
        private int _speakerVolume = 255;

        public PortSIPLib(int callbackIndex, int callbackObject, SIPCallbackEvents events)
        {
            _events = events;
        }

        private volatile bool Registered;
        /// <summary>
        /// MicrophoneMuted, SpeakerMuted and DoNotDisturb are only stored and nothing reads them,
        /// so do-not-disturb does not turn away incoming INVITEs as the SDK does.
        /// </summary>
        private bool MicrophoneMuted;
        private bool SpeakerMuted;
        private bool DoNotDisturb;

        public void createCallbackHandlers()
        {
            var thread = new Thread(() =>
            {
                foreach (var callback in _callbacks.GetConsumingEnumerable())
                {
                    // An exception in the handler stops at the engine, as it would in native code.
                    try { callback(); }
                    catch (Exception e) { Trace.WriteLine("SIP callback failed: " + e); }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void releaseCallbackHandlers()
        {
            _callbacks.CompleteAdding();
        }

        /// <summary>
        /// Every argument is ignored and the call always succeeds; the SDK sets up its SIP
        /// transport and logging from them.
        /// </summary>
        public int initialize(TRANSPORT_TYPE transport, PORTSIP_LOG_LEVEL logLevel, string logFilePath, int maxLines, string agent, bool videoDeviceLayer, bool videoRender)
        {
            _initialized = true;
            return PortSIP_Errors.ECoreErrorNone;
        }

        public void unInitialize()
        {
            _initialized = false;
            Registered = false;
            _sessions.Clear();
        }

        public int setLicenseKey(string key)
        {
            return PortSIP_Errors.ECoreWrongLicenseKey;
        }

        /// <summary>
        /// The policy is ignored; only whether initialize has run decides the result.
        /// </summary>
        public int setSrtpPolicy(SRTP_POLICY policy)
        {
            return Ready();
        }

        /// <summary>
        /// Only the user name, password, SIP server and port are kept; the display and auth names,
        /// local address, STUN and outbound servers are ignored.
        /// </summary>
        public int setUser(string userName, string displayName, string authName, string password, string localIp, int localSipPort,
            string userDomain, string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            if (!_initialized) return PortSIP_Errors.ECoreNotInitialized;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(sipServer)) return PortSIP_Errors.ECoreUserNotSet;
            _user = userName;
            _password = password;
            _server = sipServer;
            _port = sipServerPort;
            return PortSIP_Errors.ECoreErrorNone;
        }

        /// <summary>
        /// expires and retryTimes are ignored: one register is sent, with no retry or refresh,
        /// where the SDK re-registers before the registration expires.
        /// </summary>
        public int registerServer(int expires, int retryTimes)
        {
            if (!_initialized) return PortSIP_Errors.ECoreNotInitialized;
            if (_user == null) return PortSIP_Errors.ECoreUserNotSet;
            string user = _user;
            Task.Run(() =>
            {
                // The registrar checks the line's password; no answer is a failure too (408).
                int code = Send("register", new JObject { ["user"] = user, ["password"] = _password }, out _);
                bool listening = Registered;
                Registered = code == 200;
                if (Registered && !listening)
                    new Thread(() => Listen(user)) { IsBackground = true }.Start();
                Post(() =>
                {
                    if (code == 200) _events.onRegisterSuccess(0, 0, "OK", 200);
                    else _events.onRegisterFailure(0, 0, code == 401 ? "Unauthorized" : "Request Timeout", code == 0 ? 408 : code);
                });
            });
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int unRegisterServer()
        {
            Registered = false;
            Send("unregister", new JObject { ["user"] = _user }, out _);
            return PortSIP_Errors.ECoreErrorNone;
        }

        /// <summary>
        /// While registered, reads the line's signalling from the service: an INVITE rings the line
        /// (listed by onInviteIncoming before onReceivedSignaling, which may answer it), "answered"
        /// and "closed" reach the session of that side of the call, and "moved" hands the session
        /// to the call a transfer put it in.
        /// </summary>
        private void Listen(string user)
        {
            while (Registered && user == _user)
            {
                JObject answer;
                if (Send("events", new JObject { ["user"] = user }, out answer) == 200)
                    foreach (JObject signal in answer["events"])
                    {
                        var call = ((string)signal["callId"], (string)signal["side"]);
                        if ((string)signal["type"] == "invite")
                        {
                            int sessionId = Interlocked.Increment(ref _lastSessionId);
                            _sessions[sessionId] = false;
                            _calls[sessionId] = call;
                            string caller = "sip:" + signal["from"] + "@" + _server, callee = "sip:" + user + "@" + _server;
                            Post(() => _events.onInviteIncoming(0, 0, sessionId, (string)signal["fromName"], caller, "", callee, "PCMU", "", true, false));
                            Post(() => _events.onReceivedSignaling(0, 0, sessionId, new StringBuilder("INVITE " + callee + " SIP/2.0\r\nFrom: <" + caller + ">\r\n" + signal["headers"])));
                            continue;
                        }
                        foreach (var session in _calls.Where(c => c.Value.Equals(call)).Select(c => c.Key).ToList())
                        {
                            if ((string)signal["type"] == "moved")
                            {
                                _calls[session] = ((string)signal["newCallId"], (string)signal["newSide"]);
                                _dialled[session] = "sip:" + signal["party"] + "@" + _server;
                            }
                            else if ((string)signal["type"] == "answered")
                            {
                                string dialled;
                                _dialled.TryGetValue(session, out dialled);
                                Post(() => _events.onInviteAnswered(0, 0, session, "", "", "", dialled ?? "", "PCMU", "", true, false));
                                Post(() => _events.onInviteConnected(0, 0, session));
                            }
                            else
                                Close(session);
                        }
                    }
                Thread.Sleep(200);
            }
        }

        private void Close(int session)
        {
            if (_calls.TryRemove(session, out _) && _sessions.TryRemove(session, out _))
                Post(() => _events.onInviteClosed(0, 0, session));
        }

        /// <summary>
        /// Posts to the service stand-in's /sip/ protocol on the line's server and SIP port: the
        /// HTTP status, or 0 when nothing answers.
        /// </summary>
        private int Send(string what, JObject request, out JObject answer)
        {
            answer = null;
            try
            {
                using (var client = new WebClient())
                {
                    answer = JObject.Parse(client.UploadString("http://" + _server + ":" + _port + "/sip/" + what, request.ToString()));
                    return 200;
                }
            }
            catch (WebException e)
            {
                return (int?)(e.Response as HttpWebResponse)?.StatusCode ?? 0;
            }
        }

        public int setKeepAliveTime(int seconds)
        {
            return Ready();
        }

        public int call(string callee, bool sendSdp, bool videoCall)
        {
            if (!Registered) return PortSIP_Errors.ECoreUserNotSet;
            int sessionId = Interlocked.Increment(ref _lastSessionId);
            _sessions[sessionId] = false;
            string number = Number(callee);
            _dialled[sessionId] = "sip:" + number + "@" + _server;
            Post(() => _events.onInviteTrying(0, 0, sessionId));
            Task.Run(() =>
            {
                // The service rings the extension (one's own included) or an outside party, and
                // the answer comes with the line's signalling.
                JObject answer;
                int code = Send("invite", new JObject { ["from"] = _user, ["to"] = number }, out answer);
                if (code != 200)
                {
                    _sessions.TryRemove(sessionId, out _);
                    Post(() => _events.onInviteFailure(0, 0, sessionId, "Temporarily Unavailable", code == 0 ? 408 : code));
                    return;
                }
                // A dial that takes a ringing call joins it on the callee side, in place of this
                // line's own ringing session of it.
                var joined = ((string)answer["callId"], (string)answer["side"] ?? "caller");
                foreach (var ringing in _calls.Where(c => c.Value.Equals(joined)).Select(c => c.Key).ToList())
                    Close(ringing);
                _calls[sessionId] = joined;
                Post(() => _events.onInviteRinging(0, 0, sessionId, "Ringing", 180));
            });
            return sessionId;
        }

        /// <summary>
        /// The service's reply is not checked: onInviteConnected follows even when it refuses or
        /// does not answer.
        /// </summary>
        public int answerCall(int sessionId, bool videoCall)
        {
            (string CallId, string Side) call;
            if (!_sessions.ContainsKey(sessionId) || !_calls.TryGetValue(sessionId, out call)) return PortSIP_Errors.ECoreSessionNotFound;
            Send("answer", new JObject { ["callId"] = call.CallId, ["user"] = _user }, out _);
            Post(() => _events.onInviteConnected(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        /// <summary>
        /// The status code is ignored; the service gets the same bye as hangUp, where the SDK
        /// rejects with the given code.
        /// </summary>
        public int rejectCall(int sessionId, int code)
        {
            return End(sessionId);
        }

        public int hangUp(int sessionId)
        {
            return End(sessionId);
        }

        /// <summary>
        /// Only the session's flag changes; nothing goes to the service, so the other party is not
        /// held, unlike the SDK's re-INVITE.
        /// </summary>
        public int hold(int sessionId)
        {
            return SetHold(sessionId, true);
        }

        public int unHold(int sessionId)
        {
            return SetHold(sessionId, false);
        }

        /// <summary>
        /// The service moves the other party's call to referTo and closes this side.
        /// </summary>
        public int refer(int sessionId, string referTo)
        {
            (string CallId, string Side) call;
            if (!_calls.TryGetValue(sessionId, out call)) return PortSIP_Errors.ECoreSessionNotFound;
            int code = Send("refer", new JObject { ["callId"] = call.CallId, ["side"] = call.Side, ["to"] = Number(referTo) }, out _);
            if (code != 200)
            {
                Post(() => _events.onReferRejected(0, 0, sessionId, "Transfer refused", code == 0 ? 408 : code));
                return -code;
            }
            Post(() => _events.onReferAccepted(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        /// <summary>
        /// The service connects the other parties of the two sessions and closes this line's sides.
        /// </summary>
        public int attendedRefer(int sessionId, int replaceSessionId, string referTo)
        {
            (string CallId, string Side) call, replaced;
            if (!_calls.TryGetValue(sessionId, out call) || !_calls.TryGetValue(replaceSessionId, out replaced)) return PortSIP_Errors.ECoreSessionNotFound;
            int code = Send("attended", new JObject { ["callId"] = call.CallId, ["side"] = call.Side, ["callId2"] = replaced.CallId, ["side2"] = replaced.Side }, out _);
            if (code != 200)
            {
                Post(() => _events.onACTVTransferFailure(0, 0, sessionId, "Transfer refused", code == 0 ? 408 : code));
                return -code;
            }
            Post(() => _events.onACTVTransferSuccess(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        /// <summary>
        /// Nothing is sent: method, duration and tone are ignored and only an existing session is
        /// checked.
        /// </summary>
        public int sendDtmf(int sessionId, DTMF_METHOD method, int code, int durationMs, bool playTone)
        {
            return _sessions.ContainsKey(sessionId) ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreSessionNotFound;
        }

        /// <summary>
        /// The window, resolution and preview flag are ignored; joined sessions are only listed and
        /// no audio is mixed.
        /// </summary>
        public int createConference(IntPtr videoWindow, VIDEO_RESOLUTION resolution, bool displayLocalVideo)
        {
            lock (_conference)
            {
                if (_conferenceCreated) return PortSIP_Errors.ECoreConferenceExists;
                _conferenceCreated = true;
                return PortSIP_Errors.ECoreErrorNone;
            }
        }

        public void destroyConference()
        {
            lock (_conference)
            {
                _conferenceCreated = false;
                _conference.Clear();
            }
        }

        public int joinToConference(int sessionId)
        {
            lock (_conference)
            {
                if (!_conferenceCreated) return PortSIP_Errors.ECoreConferenceNotExist;
                if (!_sessions.ContainsKey(sessionId)) return PortSIP_Errors.ECoreSessionNotFound;
                _conference.Add(sessionId);
                return PortSIP_Errors.ECoreErrorNone;
            }
        }

        public int getExtensionHeaderValue(string sipMessage, string headerName, StringBuilder headerValue)
        {
            foreach (var line in (sipMessage ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), headerName, StringComparison.OrdinalIgnoreCase))
                {
                    headerValue.Length = 0;
                    headerValue.Append(line.Substring(colon + 1).Trim());
                    return PortSIP_Errors.ECoreErrorNone;
                }
            }
            headerValue.Length = 0;
            return PortSIP_Errors.ECoreHeaderNotFound;
        }

        public int setDoNotDisturb(bool state)
        {
            DoNotDisturb = state;
            return Ready();
        }

        public int muteMicrophone(bool mute)
        {
            MicrophoneMuted = mute;
            return Ready();
        }

        public int muteSpeaker(bool mute)
        {
            SpeakerMuted = mute;
            return Ready();
        }

        public int setSpeakerVolume(int volume)
        {
            _speakerVolume = volume;
            return Ready();
        }

        public int getSpeakerVolume()
        {
            return _speakerVolume;
        }

        public int getDynamicVolumeLevel(out int speakerVolume, out int microphoneVolume)
        {
            // No audio flows, so both meters read silence.
            speakerVolume = 0;
            microphoneVolume = 0;
            return Ready();
        }

        /// <summary>
        /// One fixed device each way, whatever the machine has: only index 0 has a name, and
        /// setAudioDeviceId accepts only 0 for both.
        /// </summary>
        public int getNumOfRecordingDevices()
        {
            return 1;
        }

        public int getNumOfPlayoutDevices()
        {
            return 1;
        }

        public int getRecordingDeviceName(int index, StringBuilder name, int nameLength)
        {
            return DeviceName(index, Microphone, name);
        }

        public int getPlayoutDeviceName(int index, StringBuilder name, int nameLength)
        {
            return DeviceName(index, Speaker, name);
        }

        public int setAudioDeviceId(int recordingDeviceId, int playoutDeviceId)
        {
            return recordingDeviceId == 0 && playoutDeviceId == 0 ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreDeviceNotFound;
        }

        /// <summary>
        /// The list is kept but never offered: every call reports PCMU whatever codecs were added.
        /// </summary>
        public int addAudioCodec(AUDIOCODEC_TYPE codec)
        {
            _audioCodecs.Add(codec);
            return Ready();
        }

        public void clearAudioCodec()
        {
            _audioCodecs.Clear();
        }

        public void clearVideoCodec()
        {
        }

        private int Ready()
        {
            return _initialized ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreNotInitialized;
        }

        private int End(int sessionId)
        {
            bool onHold;
            (string CallId, string Side) call;
            if (_calls.TryRemove(sessionId, out call))
                Send("bye", new JObject { ["callId"] = call.CallId, ["user"] = _user, ["side"] = call.Side }, out _);
            lock (_conference) _conference.Remove(sessionId);
            return _sessions.TryRemove(sessionId, out onHold) ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreSessionNotFound;
        }

        private int SetHold(int sessionId, bool hold)
        {
            if (!_sessions.ContainsKey(sessionId)) return PortSIP_Errors.ECoreSessionNotFound;
            _sessions[sessionId] = hold;
            return PortSIP_Errors.ECoreErrorNone;
        }

        private static string Number(string uri)
        {
            return uri.StartsWith("sip:") ? uri.Substring(4).Split('@')[0] : uri;
        }

        private static int DeviceName(int index, string device, StringBuilder name)
        {
            if (index != 0) return PortSIP_Errors.ECoreDeviceNotFound;
            name.Length = 0;
            name.Append(device);
            return PortSIP_Errors.ECoreErrorNone;
        }

        private void Post(Action callback)
        {
            if (!_callbacks.IsAddingCompleted) _callbacks.TryAdd(callback);
        }
    }
}
