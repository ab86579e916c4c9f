using System;
using System.Diagnostics;

namespace LannoVia
{
    /// <summary>
    /// Records the status of an auditing thread (its id, message, thread type and the licence days
    /// left) in the ELMFileStream trace log, which this assembly writes through.
    /// </summary>
    public class EventLogManagement
    {
        private bool mblnDebugOn;

        /// <summary>
        /// Only while this is set are thread records written.
        /// </summary>
        public bool DebugOn
        {
            get { return mblnDebugOn; }
            set { mblnDebugOn = value; }
        }

        public void LogThread(int pintThreadId, string pstrMessage, Enum penmThreadType, int pintLicenseRemainingDays, string pstrDetails)
        {
            if (mblnDebugOn)
            {
                ELMFileStream.Log("Thread " + pintThreadId + " (" + penmThreadType + ", licence days remaining: " + pintLicenseRemainingDays + ") " + pstrMessage + " " + pstrDetails, TraceLevel.Info);
            }
        }
    }
}
