// Stand-in for the service's realtime client (MilelixRealtimeAPI is not served here): reads the
// event feed of the service stand-in (stubs/Server) on its own thread and raises each event whose
// name it listens for.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace MilelixRealtimeAPI
{
    public class MilelixRealtimeResponseArgs : EventArgs
    {
        public string Name { get; set; }

        /// <summary>
        /// The event's JSON body, read with dynamic (data.reason, data.calls[0].data.ivrid).
        /// </summary>
        public object Data { get; set; }
    }

    public class MilelixRealtimeListener
    {
        private readonly string _feedUrl;
        private readonly string[] _names;
        private volatile bool _running;

        public event EventHandler<MilelixRealtimeResponseArgs> EventReceived;

        /// <summary>
        /// feedUrl answers {position, events: [{Name, Data}]} for the events after a position.
        /// </summary>
        public MilelixRealtimeListener(string feedUrl, params string[] names)
        {
            _feedUrl = feedUrl;
            _names = names;
        }

        public void Start()
        {
            _running = true;
            var thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            _running = false;
        }

        private void Listen()
        {
            int position = -1;
            using (var client = new WebClient())
            {
                while (_running)
                {
                    try
                    {
                        var separator = _feedUrl.Contains("?") ? "&" : "?";
                        var answer = JObject.Parse(client.DownloadString(_feedUrl + separator + "after=" + position));
                        // The first read (after=-1) answers the current snapshots, later reads the
                        // events since the last position.
                        position = (int)answer["position"];
                        foreach (JObject item in answer["events"])
                        {
                            var name = (string)item["Name"];
                            // An exception in a handler stops here, as it would in the real client.
                            try
                            {
                                if (_running && Array.IndexOf(_names, name) >= 0)
                                    EventReceived?.Invoke(this, new MilelixRealtimeResponseArgs { Name = name, Data = item["Data"] });
                            }
                            catch (Exception e) { Trace.WriteLine("Realtime handler failed: " + e); }
                        }
                    }
                    catch (WebException)
                    {
                        // The feed is out of reach; try again on the next round.
                    }
                    Thread.Sleep(300);
                }
            }
        }
    }
}
