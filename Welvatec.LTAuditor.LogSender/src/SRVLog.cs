/*
 * Exposes one shared trace log, created on first use of the class and writing to "SRV.log" under
 * the "SRVTraceSwitch" switch, through static members that forward to that instance, since the
 * private constructor keeps other code from creating one.
 */
using System.Diagnostics;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using System.Windows.Forms;

namespace Welvatec.LTAuditor.LogSender
{
    public class AuditControl : Form
    {
    }

    public class SRVLog:PELNETOTraceLog
    {
        //declare private constructor so that this class cannot be instantiated externally
        static private ITraceLog mobjTraceLogInstance = new SRVLog();
	
        private SRVLog() : base("SRV.log", new TraceSwitch("SRVTraceSwitch", "Service"))
        {}

        static public TraceSwitch TraceLogSwitch
        {
            get
            {
                return mobjTraceLogInstance.TraceLogSwitch;
            }
        }

        static public void Log(string textToLog, TraceLevel traceLevelDesired)
        {
            mobjTraceLogInstance.Log(textToLog, traceLevelDesired);
        }

        /// <summary>
        /// Any exception from disposing the shared instance is swallowed here, so a failing dispose
        /// never reaches the caller.
        /// </summary>
        static public void Dispose()
        {
            try
            {
                mobjTraceLogInstance.Dispose();
            }
            catch{}
        }
    }
}
