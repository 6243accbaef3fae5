/*
 * Wraps a list of queue header records under a Data property.
 */
using System.Collections.Generic;

namespace DradaTra.Helpers
{
    public class ListQueueHeaderJsonMapper
    {
        public IList<QueueHeaderJsonMapper> Data { get; set; }
    }

}
