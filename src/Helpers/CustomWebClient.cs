/*
 * A web client whose requests use a per-instance timeout, given in seconds.
 */
using System;
using System.Net;
using System.Timers;
namespace DradaTra.Helpers
{
    class CustomWebClient : WebClient
    {
        public int Timeout { get; set; }
        public string Remark { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var objWebRequest = base.GetWebRequest(address);
            // Converts seconds to milliseconds: Timeout 30 gives 30000.
            objWebRequest.Timeout = Timeout * 1000;
            return objWebRequest;
        }
    }
}
