using System;
using System.Diagnostics;

namespace BetaLogging
{
    /// <summary>
    /// Writes diagnostic data and exceptions to the trace listeners of the process.
    /// </summary>
    public class DataExceptionLog
    {
        public void LogData(string pstrData)
        {
            Trace.WriteLine(pstrData);
        }

        public void LogData(string pstrData, Exception pexpException)
        {
            Trace.WriteLine(pstrData + " Exception: " + pexpException);
        }
    }
}
