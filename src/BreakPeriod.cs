/*
 * Marks a span of the beatmap as a break, carrying lock and display flags, with its times freely
 * settable and its ordering by start time alone.
 */
using System;

internal class BreakPeriod : StoryboardObject, IComparable<BreakPeriod>
    {
        public bool IsLocked;
        public bool IsDisplayed;

        internal int Length
        {
            // Example: a break from 1000 to 4000 has a length of 3000.
            get { return EndTime - StartTime; }
        }

        internal BreakPeriod(int startTime, int endTime)
        {
            Kind = ElementKind.Break;
            StartTime = startTime;
            EndTime = endTime;
            // Counted as already started, and TryLoad returns false, so a break never loads
            // anything.
            HasStarted = true;
        }

        internal override void SetStartTime(int a)
        {
            StartTime = a;
        }

        internal override void SetEndTime(int a)
        {
            EndTime = a;
        }

        internal override bool TryLoad()
        {
            return false;
        }

        internal override StoryboardObject Clone()
        {
            var toReturn = new BreakPeriod(StartTime, EndTime);
            toReturn.IsLocked = IsLocked;
            toReturn.IsDisplayed = IsDisplayed;
            return toReturn;
        }

        public int CompareTo(BreakPeriod other)
        {
            // Compares start times only, so two breaks starting together compare equal whatever
            // their ends.
            return StartTime.CompareTo(other.StartTime);
        }
    }
