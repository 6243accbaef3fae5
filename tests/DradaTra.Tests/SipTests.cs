/*
 * Drives the SipController singleton against the registrar and ring endpoint of the local service
 * on port 8765. Idle, SetLine and Register reset the singleton's call lists and registration flag
 * and rewrite the shared SIP settings before each scenario. Ring posts the JSON command an outside
 * caller would send and returns the HTTP status. Ringing then polls the incoming list for the call
 * it causes. The controller, the settings and the service are all shared, so the order of steps
 * inside each test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DradaTra.Helpers;
using MilelixRealtimeAPI;
using Xunit;

namespace DradaTra.Tests
{
    /// <summary>
    /// SipController through the PortSIP stand-in and the service's registrar. Its callbacks that
    /// reach the WPF window cannot run under Mono, so only the paths that touch no WPF type are
    /// followed, and what the registrar's answer sets there is set by the test.
    /// </summary>
    [Collection("service")]
    public class SipTests
    {
        /// <summary>
        /// These are the settings that ConnectSip reads; the server is always the loopback address.
        /// </summary>
        private static void SetLine(string user, string password)
        {
            AppSettings.Default["SipUserName"] = user;
            AppSettings.Default["SipPassword"] = password;
            AppSettings.Default["SipServer"] = "127.0.0.1";
        }

        /// <summary>
        /// Drops the calls that the window's part of hang-up and decline (WPF) would remove, and
        /// ends the registration run that the registrar's answer would end.
        /// </summary>
        private static SipController Idle()
        {
            // Instance is one object for the whole run, so each test starts from Idle to clear
            // what earlier tests left.
            var sip = SipController.Instance;
            sip.ConnectSipIsRunning = false;
            // ToList takes a snapshot so that removing calls doesn't change the lists being
            // enumerated. Each call is removed from both lists, and a list that doesn't hold it is
            // left unchanged.
            foreach (var call in sip.activeCallsList.Concat(sip.incomingCallsList).ToList())
            {
                sip.activeCallsList.Remove(call);
                sip.incomingCallsList.Remove(call);
            }
            return sip;
        }

        private static SipController Register(string user, string password)
        {
            var sip = Idle();
            SetLine(user, password);
            Thread.Sleep(1100); // ConnectSip refuses a retry within a second
            sip.Connected = true; // so that ConnectSip unregisters the line first
            sip.ConnectSip();
            // Waits for the registrar's answer, then sets Connected as that answer's handler
            // would, since the handler doesn't run here.
            Thread.Sleep(600);
            sip.Connected = true;
            return sip;
        }

        /// <summary>
        /// The outside caller's command on the service, as in the README: the HTTP status.
        /// </summary>
        private static int Ring(string json)
        {
            try
            {
                using (var client = new WebClient())
                    client.UploadString("http://127.0.0.1:8765/ring", json);
                return 200;
            }
            catch (WebException e)
            {
                // A non-2xx reply arrives as a WebException whose Response carries the status, for
                // example 480 when the line isn't registered with its password.
                return (int)((HttpWebResponse)e.Response).StatusCode;
            }
        }

        private static ActiveCall Ringing(SipController sip, string callerId)
        {
            // Polls at most 50 times, 100 ms apart (5 seconds). If the call never arrived or
            // arrived twice, Single then throws.
            for (int i = 0; i < 50 && !sip.incomingCallsList.Any(c => c.CallerID == callerId); i++)
                Thread.Sleep(100);
            return sip.incomingCallsList.Single(c => c.CallerID == callerId);
        }

        [Fact]
        public void ConnectSip_RegistersOnlyWithALineAndRefusesAQuickRetry()
        {
            var sip = Idle();
            SetLine("", "");
            Thread.Sleep(1100);
            // An empty line name and password give 400.
            Assert.Equal(400, sip.ConnectSip());
            Thread.Sleep(1100);

            SetLine("101", "linepass1");
            Assert.Equal(0, sip.ConnectSip());
            Assert.True(sip.SIPInitialized);
            // A second attempt within a second is refused with -500.
            Assert.Equal(-500, sip.ConnectSip());

            // A server named by host name, with the local address left on Auto.
            Idle();
            // The server given by host name still registers, with the local address left on Auto.
            AppSettings.Default["SipServer"] = "localhost";
            Thread.Sleep(1100);
            Assert.Equal(0, sip.ConnectSip());
        }

        [Fact]
        public void SetCurrentLine_SelectsTheRequestedLineOnly()
        {
            var sip = Idle();
            var first = new ActiveCall { Line = 1, Selected = true };
            var second = new ActiveCall { Line = 2 };
            sip.activeCallsList.Add(first);
            sip.activeCallsList.Add(second);
            // The line is found by its Line number, not its list position, and the other call
            // loses its selection.
            sip.SetCurrentLine(2);
            Assert.True(second.Selected);
            Assert.False(first.Selected);
            Idle();
        }

        [Fact]
        public void Registration_OnlyWithTheLinesPasswordCanTheLineBeRung()
        {
            // Registering with the wrong password leaves the line unringable (480). After
            // re-registering with linepass1, the ring answers 200.
            Register("101", "wrong");
            Assert.Equal(480, Ring("{\"to\":\"101\",\"from\":\"0541112222\"}"));
            Register("101", "linepass1");
            Assert.Equal(200, Ring("{\"to\":\"101\",\"from\":\"0541112222\"}"));
            var sip = SipController.Instance;
            // Declining empties the incoming list for the tests after this one.
            sip.DeclineCall(Ringing(sip, "0541112222").SessionID);
        }

        [Fact]
        public void IncomingCall_IsListedOnAFreeLineAndAMissedOneGoesFirstInHistory()
        {
            var sip = Idle();
            // The history controller files calls under this user ID, as StorageTests shows when it
            // switches the ID.
            AppSettings.Default["MilelixUserID"] = "101";
            SetLine("101", "linepass1");
            Thread.Sleep(1100);
            sip.ConnectSip();
            sip.Connected = true; // what the registrar's answer sets, which cannot run here
            Assert.Equal(-100, sip.attendedRefer()); // a transfer needs two calls

            sip.onInviteIncoming(0, 0, 41, "Dana", "sip:0541112222@127.0.0.1", "", "sip:101@127.0.0.1", "PCMU", "", true, false);
            var call = sip.incomingCallsList.Single(c => c.SessionID == 41);
            Assert.Equal("0541112222", call.CallerID);
            Assert.Equal("Dana", call.CallerName);
            Assert.Equal(CALL_STATES.ringing, call.State);

            // Removing with isMissed set both drops the call from the incoming list and puts a
            // missed entry first in the history.
            sip.RemoveIncomingCall(call, isMissed: true);
            Assert.Empty(sip.incomingCallsList);
            var missed = CallHistoryController.Instance.callHistoryList.First();
            Assert.Equal("0541112222", missed.CallerID);
            Assert.Equal(Enums.CALL_HISTORY_TYPES.MISSED, missed.CallType);
        }

        [Fact]
        public void OutsideCall_RingsTheLineAndItsAnswerComesBackAsStartRecButton()
        {
            var login = new MilelixLogin();
            Assert.Equal(0, login.SendLogin("agent1@example.com", "secret1", "", "", 0));
            var answered = new ManualResetEventSlim();
            MilelixRealtimeResponseArgs args = null;
            // Answering the call makes the realtime feed raise StartRecButton with the answered
            // call's data.
            login.StartRecButton += (s, e) => { args = e; answered.Set(); };
            var sip = Register("101", "linepass1");

            Assert.Equal(200, Ring("{\"to\":\"101\",\"from\":\"0547776666\",\"name\":\"Noa\"}"));
            var call = Ringing(sip, "0547776666");
            Assert.Equal("Noa", call.CallerName);
            sip.AnswerCall(call.SessionID);
            Assert.True(answered.Wait(TimeSpan.FromSeconds(5)));
            dynamic data = args.Data;
            Assert.Equal("ANSWER", (string)data.reason);
            string ivrid = data.calls[0].data.ivrid;
            Assert.Equal(ivrid + ".wav", (string)data.calls[0].data.recording.Filename); // agent1's calls are recorded

            // /record mutes only a live recorded call.
            using (var client = new WebClient())
            {
                // The recording-mute URL from the settings accepts the live call's ivrid with
                // state 1, but answers 404 for an unknown ivrid.
                client.UploadString(AppSettings.Default["MuteUnMute"] + "?ivrid=" + ivrid + "&state=1", "{}");
                var refused = Assert.Throws<WebException>(() => client.UploadString(AppSettings.Default["MuteUnMute"] + "?ivrid=unknown&state=1", "{}"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
            }
            // Hanging up frees the line for the next test.
            sip.HangupCall(call.SessionID);
        }

        [Fact]
        public void QueueRing_JoinsAndExitsWhenTheOnlyAvailableAgentDeclines()
        {
            var login = new MilelixLogin();
            Assert.Equal(0, login.SendLogin("agent1@example.com", "secret1", "", "", 0));
            login.SetLoginStatus(1, true); // Available
            var reasons = new List<string>();
            var exited = new ManualResetEventSlim();
            // A separate listener on the QUEUE feed, signed in with the token from the sign-in
            // above.
            var feed = new MilelixRealtimeListener(MilelixLogin.ServiceUrl("/realtime?token=" + MilelixLogin.Tokens.Token), "QUEUE");
            // Reasons are collected in arrival order, and EXIT releases the wait.
            feed.EventReceived += (s, e) => { reasons.Add((string)((dynamic)e.Data).reason); if (reasons.Contains("EXIT")) exited.Set(); };
            feed.Start();
            var sip = Register("101", "linepass1");

            Assert.Equal(200, Ring("{\"queue\":7,\"from\":\"0549998888\",\"name\":\"Gal\"}"));
            sip.DeclineCall(Ringing(sip, "0549998888").SessionID);
            Assert.True(exited.Wait(TimeSpan.FromSeconds(5)));
            feed.Stop();
            // Exactly JOIN then EXIT must arrive, with nothing between them.
            Assert.Equal(new[] { "JOIN", "EXIT" }, reasons);
        }
    }
}
