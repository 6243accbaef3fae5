/*
 * Carries per-queue figures: call count, ring times, SLA counts, abandoned calls excluded, and a
 * list of exit counts by queue type.
 */
using System.Collections.Generic;

namespace DradaTra.Helpers
{
    public class QueueHeaderJsonMapper
    {
        public int queue_id { get; set; }
        public int CallCount { get; set; }
        public int MaxRingTime { get; set; }
        public int AbandonedExcluded { get; set; }
        public int NotInSLACount { get; set; }
        public int InSLACount { get; set; }
        public int AvgRingTime { get; set; }

        public IList<ExitCount> ExitCounts { get; set; }
    }


}
