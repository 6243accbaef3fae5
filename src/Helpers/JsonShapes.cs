using System.Collections.Generic;
using DradaTra.ViewModels;
using Newtonsoft.Json.Linq;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Answer of the speed-dial services: ErrorCode 0 on success, the payload under Data.
    /// </summary>
    public class Response
    {
        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public JToken Data { get; set; }
    }

    /// <summary>
    /// ALL_QUEUES realtime event: every queue with its waiting calls.
    /// </summary>
    public class RootObject
    {
        public List<Queue> queues { get; set; }
        public int servertime { get; set; }
    }

    /// <summary>
    /// QUEUE realtime event: one queue after a JOIN, ANSWER, EXIT or ABANDONED.
    /// </summary>
    public class RootObjectQueueEvent
    {
        public Queue data { get; set; }
        public string reason { get; set; }
        public int servertime { get; set; }
    }

    /// <summary>
    /// Body of the record/unrecord request; the call and state travel in the query string.
    /// </summary>
    public class JsonInteractionRequest
    {
    }

    /// <summary>
    /// Team statistics snapshot: every extension of the team with its status.
    /// </summary>
    public class TeamStatisticsAllExtensionsJsonMapper
    {
        public class Extension
        {
            public string userID { get; set; }
            public string userName { get; set; }
            public string extenUser { get; set; }
            public int representativeStatus { get; set; }
            public long representativeUpdated { get; set; }
            public int lastCallEventEpoch { get; set; }
            public int lastAnsweredCallEventEpoch { get; set; }
        }

        public class RootObject
        {
            public List<Extension> extensions { get; set; }
            public int servertime { get; set; }
        }
    }
}
