/*
 * Holds the summary counters for one queue's header, for data binding. These cover call totals,
 * answered, abandoned, exited and timed-out counts, representative counts, SLA values and
 * waiting-time strings, and each raises a change notification when set. The constructor gives
 * every field except CurrentCallers a default (zero counts, "00:00"-style time strings) and starts
 * ExitCounts as an empty list. InSLAPercent and OutOfSLAPercent are read-only strings built from
 * the integer SLA values.
 */
using System;
using System.Collections.Generic;

namespace DradaTra.ViewModels
{
    public class QueueHeaderAdditional : ViewModelBase
    {
        #region Binding Properties

        private int _CurrentCallers;
        private int _TotalCalls;
        private int _Answered;
        private int _AvailableReps;
        private string _MaxCaller1;
        private int _Abandoned;
        private int _Exited;
        private int _Timeout;
        private int _TalkingReps;
        private int _InSLA;
        private int _OutOfSLA;
        private string _AverageWaiting;
        private string _MaxTimeWaiting;

        #endregion Binding Properties

        /// <summary>
        /// A plain list: adding or removing entries raises no change notification; only replacing
        /// the whole property is visible through its setter.
        /// </summary>
        public IList<ExitCount> ExitCounts { get; set; }

        /// <summary>
        /// The InSLA parameter has the same name as the property, which is why its assignment below
        /// needs this.; CurrentCallers is not a parameter and keeps its default of 0.
        /// </summary>
        public QueueHeaderAdditional(int totalCalls = 0, int answered = 0, int availableReps = 0, string maxCaller1 = "00:00", int abandoned = 0, int exited = 0, int timeout = 0, int talkingReps = 0, int InSLA = 0, int outOfSLA = 0, string averageWaiting = "00:00:00", string maxTimeWaiting = "00:00")
        {
            TotalCalls = totalCalls;
            Answered = answered;
            AvailableReps = availableReps;
            MaxCaller1 = maxCaller1;
            Abandoned = abandoned;
            Exited = exited;
            Timeout = timeout;
            TalkingReps = talkingReps;
            this.InSLA = InSLA;
            OutOfSLA = outOfSLA;
            AverageWaiting = averageWaiting;
            MaxTimeWaiting = maxTimeWaiting;
            ExitCounts = new List<ExitCount>();
        }

        #region Binding Properties

        public int CurrentCallers
        {
            // Negative stored counts read as 0, e.g. a stored -2 shows as 0, while the field keeps
            // -2 so later changes start from it.
            get => _CurrentCallers < 0 ? 0 :_CurrentCallers;
            set
            {
                _CurrentCallers = value;
                OnPropertyChanged("CurrentCallers");
            }
        }

        public int TotalCalls
        {
            get => _TotalCalls;
            set
            {
                _TotalCalls = value;
                OnPropertyChanged("TotalCalls");
            }
        }

        public int Answered
        {
            get => _Answered;
            set
            {
                _Answered = value;
                OnPropertyChanged("Answered");
            }
        }

        public int AvailableReps
        {
            get => _AvailableReps;
            set
            {
                _AvailableReps = value;
                OnPropertyChanged("AvailableReps");
            }
        }

        public string MaxCaller1
        {
            get => _MaxCaller1;
            set
            {
                _MaxCaller1 = value;
                OnPropertyChanged("MaxCaller1");
            }
        }

        public int Abandoned
        {
            get => _Abandoned;
            set
            {
                _Abandoned = value;
                OnPropertyChanged("Abandoned");
            }
        }

        public int Exited
        {
            get => _Exited;
            set
            {
                _Exited = value;
                OnPropertyChanged("Exited");
            }
        }

        public int Timeout
        {
            get => _Timeout;
            set
            {
                _Timeout = value;
                OnPropertyChanged("Timeout");
            }
        }

        public int TalkingReps
        {
            get => _TalkingReps;
            set
            {
                _TalkingReps = value;
                OnPropertyChanged("TalkingReps");
            }
        }

        public int InSLA
        {
            get => _InSLA;
            set
            {
                _InSLA = value;
                OnPropertyChanged("InSLA");
            }
        }

        public string InSLAPercent
        {
            // An int's ToString is never empty, so "%" is always appended, e.g. InSLA 85 gives
            // "85%". The InSLA setter raises only "InSLA", so bindings to this property refresh
            // only when "InSLAPercent" is raised.
            get => InSLA.ToString() + (String.IsNullOrEmpty(InSLA.ToString()) ? "" : "%");
        }
        public string OutOfSLAPercent
        {
            // Built the same way from OutOfSLA, e.g. 15 gives "15%".
            get => OutOfSLA.ToString() + (String.IsNullOrEmpty(OutOfSLA.ToString()) ? "" : "%");
        }

        public int OutOfSLA
        {
            get => _OutOfSLA;
            set
            {
                _OutOfSLA = value;
                OnPropertyChanged("OutOfSLA");
            }
        }

        public string AverageWaiting
        {
            get => _AverageWaiting;
            set
            {
                _AverageWaiting = value;
                OnPropertyChanged("AverageWaiting");
            }
        }

        public string MaxTimeWaiting
        {
            get => _MaxTimeWaiting;
            set
            {
                _MaxTimeWaiting = value;
                OnPropertyChanged("MaxTimeWaiting");
            }
        }

        #endregion Binding Properties

        /// <summary>
        /// Pairs an exit type code with the number of calls that left the queue that way;
        /// ExitCounts holds one of these per type.
        /// </summary>
        public class ExitCount
        {
            public int billing_cdr_queue_type { get; set; }
            public int ExitTypeCount { get; set; }
        }
    }
}
