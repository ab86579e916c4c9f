using System.Collections;
using System.Diagnostics;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities
{
    /// <summary>
    /// Holds the performance counters of the process, set by index. PERBooleanSwitch (in the
    /// program's .config file) turns the counters on; a counter index of -1 (none) is ignored, and
    /// nothing here throws.
    /// </summary>
    public static class PELNETOPerformanceCounters
    {
        public static readonly BooleanSwitch PERBooleanSwitch = new BooleanSwitch("PERBooleanSwitch", "Performance counters");

        private static readonly ArrayList marlCounters = ArrayList.Synchronized(new ArrayList());

        /// <summary>
        /// Keeps the counter and returns the index to update it by.
        /// </summary>
        public static int Add(PerformanceCounter counter)
        {
            return marlCounters.Add(counter);
        }

        /// <summary>
        /// Sets the counter's value, or adds the value to it when increment is true.
        /// </summary>
        public static void UpdateCounterValue(int index, long value, bool increment)
        {
            try
            {
                if (index < 0 || index >= marlCounters.Count)
                {
                    return;
                }
                PerformanceCounter udoCounter = (PerformanceCounter)marlCounters[index];
                if (increment)
                {
                    udoCounter.IncrementBy(value);
                }
                else
                {
                    udoCounter.RawValue = value;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports which managed thread does the named work, to the trace listeners, when the
        /// counters are on.
        /// </summary>
        public static void ReportThreadID(string threadName, int managedThreadId)
        {
            try
            {
                if (PERBooleanSwitch.Enabled)
                {
                    Trace.WriteLine(threadName + ": managed thread " + managedThreadId);
                }
            }
            catch
            {
            }
        }
    }
}
