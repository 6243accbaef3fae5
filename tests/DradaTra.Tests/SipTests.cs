using System.Linq;
using System.Threading;
using DradaTra.Helpers;
using Xunit;

namespace DradaTra.Tests
{
    /// <summary>
    /// SipController through the PortSIP stand-in. Its callbacks that reach the WPF window cannot
    /// run under Mono, so only the paths that touch no WPF type are followed.
    /// </summary>
    public class SipTests
    {
        private static void SetLine(string user, string password)
        {
            AppSettings.Default["SipUserName"] = user;
            AppSettings.Default["SipPassword"] = password;
            AppSettings.Default["SipServer"] = "127.0.0.1";
        }

        [Fact]
        public void ConnectSip_RegistersOnlyWithALineAndRefusesAQuickRetry()
        {
            var sip = SipController.Instance;
            SetLine("", "");
            Assert.Equal(400, sip.ConnectSip());
            Thread.Sleep(1100);

            SetLine("agent1", "linepass1");
            Assert.Equal(0, sip.ConnectSip());
            Assert.True(sip.SIPInitialized);
            Assert.Equal(-500, sip.ConnectSip());
        }

        [Fact]
        public void IncomingCall_IsListedOnAFreeLineAndAMissedOneGoesToHistory()
        {
            var sip = SipController.Instance;
            AppSettings.Default["MilelixUserID"] = "101";
            SetLine("agent1", "linepass1");
            Thread.Sleep(1100);
            sip.ConnectSip();
            sip.Connected = true; // what the registrar's answer sets, which cannot run here
            Assert.Equal(-100, sip.attendedRefer()); // a transfer needs two calls

            sip.onInviteIncoming(0, 0, 41, "Dana", "sip:0541112222@127.0.0.1", "", "sip:agent1@127.0.0.1", "PCMU", "", true, false);
            var call = sip.incomingCallsList.Single(c => c.SessionID == 41);
            Assert.Equal("0541112222", call.CallerID);
            Assert.Equal("Dana", call.CallerName);
            Assert.Equal(CALL_STATES.ringing, call.State);

            sip.RemoveincomingCall(call, isMissed: true);
            Assert.Empty(sip.incomingCallsList);
            var missed = CallHistoryController.Instance.callHistoryList.Last();
            Assert.Equal("0541112222", missed.CallerID);
            Assert.Equal(Enums.CALL_HISTORY_TYPES.MISSED, missed.CallType);
        }
    }
}
