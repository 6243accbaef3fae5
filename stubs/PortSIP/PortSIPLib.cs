// Stand-in for the PortSIP SIP engine and its audio devices, which cannot be had here. It keeps
// registration, sessions, hold, mute, conference and volume state from its inputs and answers
// through SIPCallbackEvents the way a registrar and a peer would, on its own thread; there is no
// audio and no network. A call to the agent's own extension comes back to the line as an incoming
// call. setLicenseKey always refuses the key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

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
        private readonly ConcurrentDictionary<int, int> _peers = new ConcurrentDictionary<int, int>(); // both ends of a call to oneself
        private readonly List<AUDIOCODEC_TYPE> _audioCodecs = new List<AUDIOCODEC_TYPE>();
        private int _lastSessionId;
        private bool _initialized;
        private bool _conferenceCreated;
        private string _user, _password, _server;
        private int _speakerVolume = 255;

        public PortSIPLib(int callbackIndex, int callbackObject, SIPCallbackEvents events)
        {
            _events = events;
        }

        private bool Registered;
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

        public int setSrtpPolicy(SRTP_POLICY policy)
        {
            return Ready();
        }

        public int setUser(string userName, string displayName, string authName, string password, string localIp, int localSipPort,
            string userDomain, string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            if (!_initialized) return PortSIP_Errors.ECoreNotInitialized;
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(sipServer)) return PortSIP_Errors.ECoreUserNotSet;
            _user = userName;
            _password = password;
            _server = sipServer;
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int registerServer(int expires, int retryTimes)
        {
            if (!_initialized) return PortSIP_Errors.ECoreNotInitialized;
            if (_user == null) return PortSIP_Errors.ECoreUserNotSet;
            // The registrar accepts a user that comes with a password.
            bool accepted = !string.IsNullOrEmpty(_password);
            Registered = accepted;
            Post(() =>
            {
                if (accepted) _events.onRegisterSuccess(0, 0, "OK", 200);
                else _events.onRegisterFailure(0, 0, "Unauthorized", 401);
            });
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int unRegisterServer()
        {
            Registered = false;
            return PortSIP_Errors.ECoreErrorNone;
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
            if (callee.StartsWith("sip:" + _user + "@"))
            {
                // The PBX routes a call to the agent's own extension back to this line, where it
                // rings until it is answered or rejected.
                int incoming = Interlocked.Increment(ref _lastSessionId);
                _sessions[incoming] = false;
                _peers[sessionId] = incoming;
                _peers[incoming] = sessionId;
                string caller = "sip:" + _user + "@" + _server;
                Post(() => _events.onInviteTrying(0, 0, sessionId));
                Post(() => _events.onReceivedSignaling(0, 0, incoming, new StringBuilder("INVITE " + callee + " SIP/2.0\r\nFrom: <" + caller + ">\r\n")));
                Post(() => _events.onInviteIncoming(0, 0, incoming, _user, caller, "", callee, "PCMU", "", true, false));
                Post(() => _events.onInviteRinging(0, 0, sessionId, "Ringing", 180));
                return sessionId;
            }
            // The peer rings, then answers.
            Post(() => _events.onInviteTrying(0, 0, sessionId));
            Post(() => _events.onInviteRinging(0, 0, sessionId, "Ringing", 180));
            Post(() => _events.onInviteAnswered(0, 0, sessionId, "", callee, "", callee, "PCMU", "", true, false));
            Post(() => _events.onInviteConnected(0, 0, sessionId));
            return sessionId;
        }

        public int answerCall(int sessionId, bool videoCall)
        {
            if (!_sessions.ContainsKey(sessionId)) return PortSIP_Errors.ECoreSessionNotFound;
            int caller;
            if (_peers.TryGetValue(sessionId, out caller))
            {
                Post(() => _events.onInviteAnswered(0, 0, caller, _user, "sip:" + _user + "@" + _server, _user, "sip:" + _user + "@" + _server, "PCMU", "", true, false));
                Post(() => _events.onInviteConnected(0, 0, caller));
            }
            Post(() => _events.onInviteConnected(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int rejectCall(int sessionId, int code)
        {
            return End(sessionId);
        }

        public int hangUp(int sessionId)
        {
            return End(sessionId);
        }

        public int hold(int sessionId)
        {
            return SetHold(sessionId, true);
        }

        public int unHold(int sessionId)
        {
            return SetHold(sessionId, false);
        }

        public int refer(int sessionId, string referTo)
        {
            if (!_sessions.ContainsKey(sessionId)) return PortSIP_Errors.ECoreSessionNotFound;
            Post(() => _events.onReferAccepted(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int attendedRefer(int sessionId, int replaceSessionId, string referTo)
        {
            if (!_sessions.ContainsKey(sessionId) || !_sessions.ContainsKey(replaceSessionId)) return PortSIP_Errors.ECoreSessionNotFound;
            Post(() => _events.onACTVTransferSuccess(0, 0, sessionId));
            return PortSIP_Errors.ECoreErrorNone;
        }

        public int sendDtmf(int sessionId, DTMF_METHOD method, int code, int durationMs, bool playTone)
        {
            return _sessions.ContainsKey(sessionId) ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreSessionNotFound;
        }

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
            int peer;
            if (_peers.TryRemove(sessionId, out peer) && _peers.TryRemove(peer, out _) && _sessions.TryRemove(peer, out onHold))
                Post(() => _events.onInviteClosed(0, 0, peer));
            lock (_conference) _conference.Remove(sessionId);
            return _sessions.TryRemove(sessionId, out onHold) ? PortSIP_Errors.ECoreErrorNone : PortSIP_Errors.ECoreSessionNotFound;
        }

        private int SetHold(int sessionId, bool hold)
        {
            if (!_sessions.ContainsKey(sessionId)) return PortSIP_Errors.ECoreSessionNotFound;
            _sessions[sessionId] = hold;
            return PortSIP_Errors.ECoreErrorNone;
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
