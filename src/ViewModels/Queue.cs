using System.Collections.Generic;

namespace DradaTra.ViewModels
{
    /// <summary>
    /// A queue as the realtime feed sends it: its id, name and waiting calls.
    /// </summary>
    public class Queue
    {
        public int QueueID { get; set; }
        public string QueueName { get; set; }
        public List<Call> Calls { get; set; }
    }
}
