/*
 * Accumulates how many timed passes one traced function completed and the total time spent in
 * them.
 */
using System;

namespace ISYCommon
{
    class traceinfo
    {
        internal traceinfo(bool enabled, int index)
        {
            Enabled = enabled;
            Index = index;
            Count = 0;
            TimeInFunction = new TimeSpan(0);
            this.started = false;
        }

        internal bool Enabled { get; set; }
        internal Int32 Index { get; set; }
        internal Int32 Count { get; set; }

        internal TimeSpan TimeInFunction { get; set; }
        /// <summary>
        /// Assigning any value stamps DateTime.Now rather than the given time and arms UpdateTime.
        /// </summary>
        internal DateTime EnterTime {
            get
            {
                return this.start;
            }
            set
            {
                this.start = DateTime.Now;
                this.started = true;
            }
        }
        /// <summary>
        /// Adds the time since the last stamp and bumps Count; before the first stamp it does
        /// nothing, and repeated calls without a new stamp measure from the same start.
        /// </summary>
        internal void UpdateTime()
        {
            if (started)
            {
                TimeSpan diff = DateTime.Now - EnterTime;
                this.TimeInFunction = this.TimeInFunction + diff;
                this.Count++;
            }
        }

        #region Privates
        private DateTime start;
        private bool started;
        #endregion

    }
}
