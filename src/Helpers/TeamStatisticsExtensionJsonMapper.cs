/*
 * Nested classes mirror the JSON of a team-statistics event for one extension. RootObject carries
 * the event name, reason and server time around a Data object. Data holds the user, representative
 * state, last-event times and a list of calls, each call with an optional recording. Property
 * names follow the JSON keys, so a name-matching deserializer fills them.
 */
using System.Collections.Generic;

namespace DradaTra.Helpers
{
    public class TeamStatisticsExtensionJsonMapper
    {

        /// <summary>
        /// Has no members, so any fields inside this JSON object are not kept.
        /// </summary>
        public class Customdata
        {
        }

        public class Recording
        {
            public string Filename { get; set; }
            public string Options { get; set; }
            public string ApproximateURL { get; set; }
            public int IsMuted { get; set; }
        }

        public class Call
        {
            public int callStarted { get; set; }
            public int calldurationinterval { get; set; }
            public int callAnswered { get; set; }
            public int answered { get; set; }
            public string callername { get; set; }
            public string callerphone { get; set; }
            public string callstatus { get; set; }
            public Customdata customdata { get; set; }
            public string direction { get; set; }
            public string ivrid { get; set; }
            public Recording recording { get; set; }
            public string did { get; set; }
            public string channel { get; set; }
            public string channel2 { get; set; }
        }

        public class Summery
        {
            public string representative { get; set; }
        }

        public class Data
        {
            public List<Call> calls { get; set; }
            public int userID { get; set; }
            public string userName { get; set; }
            public int number { get; set; }
            public string extenUser { get; set; }
            public Summery summery { get; set; }
            public int onlineUserID { get; set; }
            public int representative { get; set; }
            public int representativeStatus { get; set; }
            public int lastCallEventEpoch { get; set; }
            public int lastAnsweredCallEventEpoch { get; set; }
            public int lastHangupCallEpoch { get; set; }
            /// <summary>
            /// Unlike the int epoch fields above, this property is long, so it can hold values
            /// above int.MaxValue (2147483647).
            /// </summary>
            public long representativeUpdated { get; set; }
            public string peerStatus { get; set; }
        }

        public class RootObject
        {
            public Data data { get; set; }
            public string eventName { get; set; }
            public string reason { get; set; }
            public int servertime { get; set; }
        }
    }
}
