using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Common;

//Purpose:  To serve as a base class for all analysis classes in DALRETIX that need to find
//          an interval in which some condition on the time series is satisfied.
//          The analyzer is to be used as a filter that passes intervals satifying the condition
//          on to the correct algorithm for analysis.
namespace TelnoRen.DALRETIX.Analysis
{
    public abstract class AnalyzeIntervalBase
    {
        readonly IList<AnalyzeInfo2D> _data;
        List<TimeInterval> _candidateIntervals;

        protected AnalyzeIntervalBase(IList<AnalyzeInfo2D> data)
        {
            // Reset and the scan index into this data, so an empty set is refused here.
            if (data == null || data.Count == 0)
            {
                throw new ArgumentException("HardwareData set can't be null or empty.");
            }
            _data = data;
            Reset();
        }

        //Functional state
        protected bool Computed { get; set; }
        protected AnalyzeIntervalBase Constraint { get; set; }
        protected TimeInterval? ComputedInterval { get; set; } //the best sub interval; how it's calculated is left to implementing classes
        protected int CurrentIndex { get; set; }
        protected int IntervalStartIndex { get; set; }
        protected int IntervalEndIndex { get; set; }
        protected bool IsBuildingInterval { get; set; }
        protected bool RemembersInterval => IntervalEndIndex != -1;

        protected IList<AnalyzeInfo2D> CoreData => _data;

        //Implement a definition of a valid interval
        protected abstract bool IsValid(TimeInterval ival);

        //Implement a check for minimum length of interval
        protected abstract bool IntervalWideEnough(TimeInterval ival);

        //Implement a check for maximum length of interval
        protected abstract bool IntervalTooWide(TimeInterval ival);

        //Implement a check that AnalyzeInfo points are within a valid range/condition
        //to be considered as part of an interval.
        protected abstract bool ValueIsValid(AnalyzeInfo2D value);

        //Give a rating to the given interval so that the interval with the highest score
        //can win; the one with the greatest rating is returned by the call
        //to GetComputedInterval()
        protected abstract double RateInterval(TimeInterval ival);

        //This function is provided to allow AnalyzeInfo points to be pre-computed.
        protected virtual void Compute()
        {
            ComputedInterval = FindInterval(this);
        }

        //This function is provided to allow subclasses of AnalyzeInfo2D to be used.
        protected IList<AnalyzeInfo2D> CloneData()
        {
            // This is a shallow copy, so the list is new but the elements are the same instances.
            List<AnalyzeInfo2D> t = new List<AnalyzeInfo2D>();
            t.AddRange(CoreData);
            return t;
        }

        /// <summary>
        /// Scans the samples once. A run of valid values starts an interval, and the latest end
        /// that passed the checks is kept. When the run breaks, that interval becomes a candidate.
        /// For example, if samples 1 to 3 are valid and sample 4 is not, the candidate spans
        /// Time[1] to Time[3]. A run still open at the last sample is added as a candidate when the
        /// scan ends.
        /// </summary>
        protected TimeInterval? FindInterval(AnalyzeIntervalBase constraint)
        {
            Reset();
            // The value, width and validity checks come from the constraint, but rating always
            // uses this instance's RateInterval.
            Constraint = constraint;

            while (MoveNext())
            {
                if (Constraint.ValueIsValid(GetCurrentValue()))
                {
                    if (!IsBuildingInterval)
                    {
                        IsBuildingInterval = true;
                        // A single sample only opens the interval. Checks start with the next
                        // valid sample.
                        SetStartOfInterval();
                    }
                    else
                    {
                        if (Constraint.IntervalTooWide(GetCurrentInterval()))
                        {
                            // This drops one sample from the start per step, so the interval may
                            // still be too wide afterwards.
                            ShortenInterval();
                        }

                        // Remembering only moves the end forward. The start stays where it is
                        // unless shortening moves it.
                        if (IntervalIsValid(Constraint))
                        {
                            RememberInterval();
                        }
                    }
                }
                else if (IsBuildingInterval) //an interval exists that terminates here
                {
                    // The remembered interval, if any, is added once and then cleared, so the next
                    // run starts fresh.
                    IsBuildingInterval = false; //stop looking for better intervals
                    if (RemembersInterval)
                    {
                        TimeInterval ival = GetRememberedInterval();
                        AddPotentialInterval(ival);
                        ForgetInterval();
                    }
                }
            }

            if (IsBuildingInterval && RemembersInterval)
            {
                AddPotentialInterval(GetRememberedInterval());
                ForgetInterval();
            }

            return GetBestInterval();
        }

        /// <summary>
        /// Indices of -1 mean "before the first sample", so the first MoveNext lands on index 0.
        /// </summary>
        void Reset()
        {
            _candidateIntervals = new List<TimeInterval>();
            CurrentIndex = -1;
            IntervalStartIndex = -1;
            IntervalEndIndex = -1;
            ForgetInterval();
            IsBuildingInterval = false;
        }

        void ShortenInterval()
        {
            IntervalStartIndex += 1;
            // This throws once the start passes the current sample.
            if (CurrentIndex - IntervalStartIndex < 0)
            {
                throw new Exception("Can't shorten the interval so the length becomes  negative.");
            }
        }

        void AddPotentialInterval(TimeInterval ival)
        {
            _candidateIntervals.Add(ival);
        }

        TimeInterval? GetBestInterval()
        {
            TimeInterval? bestInterval = null;
            // Only ratings above zero can win, so this returns null when no candidate rates
            // positive. On a tie the earlier candidate is kept.
            double maxRating = 0;
            foreach (TimeInterval ival in _candidateIntervals)
            {
                double rating = RateInterval(ival);
                if (rating > maxRating)
                {
                    maxRating = rating;
                    bestInterval = ival;
                }
            }
            return bestInterval;
        }

        protected bool IntervalIsValid(AnalyzeIntervalBase constraint)
        {
            TimeInterval ival = GetCurrentInterval();
            // Width is checked before IsValid, so IsValid only sees intervals that are wide
            // enough.
            return constraint.IntervalWideEnough(ival) && constraint.IsValid(ival);
        }

        protected bool MoveNext()
        {
            if (CurrentIndex + 1 < CoreData.Count)
            {
                CurrentIndex += 1;
                return true;
            }
            return false;
        }

        protected AnalyzeInfo2D GetCurrentValue()
        {
            return CoreData[CurrentIndex];
        }

        protected void SetStartOfInterval()
        {
            IntervalStartIndex = CurrentIndex;
        }

        protected void RememberInterval()
        {
            // Callers must have checked the width first. The same check is repeated here to
            // enforce that order.
            if (!Constraint.IntervalWideEnough(GetCurrentInterval()))
                throw new NotSupportedException("IntervalWideEnough() must return true before this method can be called.");

            IntervalEndIndex = CurrentIndex;
        }

        protected void ForgetInterval()
        {
            IntervalEndIndex = -1;
        }

        protected TimeInterval GetRememberedInterval()
        {
            if (IntervalEndIndex == -1)
                throw new NotSupportedException("You must first call RememberInterval.");

            // This uses the start as it is now, which shortening may have moved after the end was
            // remembered.
            TimeSpan timeInterval1 = (CoreData[IntervalStartIndex]).Time;
            TimeSpan timeInterval2 = (CoreData[IntervalEndIndex]).Time;
            return new TimeInterval(timeInterval1, timeInterval2);
        }

        public TimeInterval? GetComputedInterval()
        {
            //only compute if required
            if (!Computed)
            {
                // Compute runs only while Computed is false. Otherwise the stored ComputedInterval
                // is returned as is.
                Compute();
            }
            return ComputedInterval;
        }

        TimeInterval GetCurrentInterval()
        {
            TimeSpan timeInterval1 = (CoreData[IntervalStartIndex]).Time;
            TimeSpan timeInterval2 = GetCurrentValue().Time;
            return new TimeInterval(timeInterval1, timeInterval2);
        }
    }
}
