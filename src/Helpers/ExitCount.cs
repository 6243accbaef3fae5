/*
 * Pairs a queue type number with how many exits it counted.
 */
namespace DradaTra.Helpers
{
    public class ExitCount
    {
        public int billing_cdr_queue_type { get; set; }

        public int ExitTypeCount { get; set; }
    }

}
