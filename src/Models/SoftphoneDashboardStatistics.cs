/*
 * Data shapes for the softphone dashboard: a response wrapper whose Data holds break history,
 * per-action break totals, call totals and additional call counts. The statistics constructor sets
 * all four of its members to empty lists or new objects, so a fresh instance has no null members
 * until they are replaced. BreaksStatisticsUIData carries break totals as display text, together
 * with a bar width and fill color.
 */
using System;
using System.Collections.Generic;

namespace DradaTra.Models
{


    public class SoftphoneDashboardStatisticsResponse
    {
        public SoftphoneDashboardStatistics Data { get; set; }
    }


    public class SoftphoneDashboardStatistics
    {
        public List<BreaksHistory> Breaks { get; set; }
        public List<BreaksStatisticsData> BreaksStatistics { get; set; }
        public CallsStatisticsData CallStatistics { get; set; }
        public AdditionalStatisticsData AdditinalStatistics { get; set; }
        /// <summary>
        /// Each collection and nested object starts empty rather than null, so callers can add to
        /// or read from them without null checks.
        /// </summary>
        public SoftphoneDashboardStatistics()
        {
            Breaks = new List<BreaksHistory>();
            BreaksStatistics = new List<BreaksStatisticsData>();
            CallStatistics = new CallsStatisticsData();
            AdditinalStatistics = new AdditionalStatisticsData();
        }
    }

    public class BreaksStatisticsData
    {
        public int Duration { get; set; }
        public string ActionName { get; set; }
       
    }
    public class BreaksStatisticsUIData
    {
        public string Duration { get; set; }
        public string ActionName { get; set; }
        public int BarWidth { get; set; }
        public string FillColor { get; set; }
    }
    

    public class AdditionalStatisticsData
    {
        public int TotalcallsIncomming { get; set; }
        public int CallsOutgoing { get; set; }
        public int UniqueAnswerdCallsOutgoing { get; set; }
        public int AnswerdCallsOutgoing { get; set; }
        public int AnswerdCallsIncomming { get; set; }
    }
    public class BreaksHistory
    {
        public DateTime Date { get; set; }
        /// <summary>
        /// Formats Date as month/day followed by 24-hour time with seconds; the invariant culture
        /// keeps the slash and colon separators fixed whatever the user's locale.
        /// </summary>
        public string Time => Date.ToString("MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        public string ActionName { get; set; }
        /// <summary>
        /// A read-only mirror of ActionName, so a history entry offers Name and Time text in the
        /// same way RepresentativeBreak does.
        /// </summary>
        public string Name => ActionName;
    }
   
    public class CallsStatisticsData
    {
        public int TotalCalls { get; set; }
        public int ShiftDuration { get; set; }
        public int AvgCallsDuration { get; set; }
        public int WorkDuration { get; set; }
        public int TotalCallsDuration { get; set; }
        public int PersonalBreaksDuration { get; set; }
    }
   
}
