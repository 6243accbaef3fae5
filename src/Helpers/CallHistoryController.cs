using System;
using System.Linq;
using DradaTra.Enums;
using DradaTra.SQLite;
using ObservableImmutable;

namespace DradaTra.Helpers
{
    /// <summary>
    /// One call of the history list, as stored in the calls table.
    /// </summary>
    public class HistoryCall
    {
        public string CallerID { get; set; }
        public string CallerName { get; set; }
        public CALL_HISTORY_TYPES CallType { get; set; }
        public DateTime CallStart { get; set; }
        public TimeSpan duration { get; set; }
        public string TransferedTo { get; set; }
    }

    /// <summary>
    /// Keeps the call history list shown by the main window in step with the local database.
    /// </summary>
    public class CallHistoryController
    {
        public static CallHistoryController Instance { get; } = new CallHistoryController();

        public ObservableImmutableList<HistoryCall> callHistoryList { get; } = new ObservableImmutableList<HistoryCall>();

        public DB db = new DB();

        /// <summary>
        /// Reloads the list from the database (newest first) for the user now signed in; the list
        /// object stays the same, so what is bound to it follows.
        /// </summary>
        public void InitializeHistory()
        {
            db.InitDB();
            foreach (var call in callHistoryList.ToList())
                callHistoryList.Remove(call);
            foreach (var call in db.LoadCallsFromDb())
                callHistoryList.Add(call);
        }

        public void AddHistoryCalls(DateTime callStart, string callerName, string callerID, CALL_HISTORY_TYPES callType, TimeSpan duration, string transferedTo)
        {
            var call = new HistoryCall
            {
                CallStart = callStart,
                CallerName = callerName,
                CallerID = callerID,
                CallType = callType,
                duration = duration,
                TransferedTo = transferedTo
            };
            db.AddCallToDB(call);
            // Newest first, as the list is loaded.
            callHistoryList.Insert(0, call);
        }
    }
}
