/*
 * Provides one shared trace log, written to ELMFileStream.log under the ELMFileStreamTraceSwitch
 * switch, through static members that forward every call to a single private instance.
 */
using System;
using System.Diagnostics;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;

namespace LannoVia
{
    // the following class is used in the Windows Event Log Manager .NET Audit Subsystem and the EventLogManagement .NET Assembly
    public class ELMFileStream : PELNETOTraceLog
    {
        static ITraceLog mobjTraceLogInstance = new ELMFileStream();
        /// <summary>
        /// The constructor is private, so the static field above holds the only instance.
        /// </summary>
        private ELMFileStream() : base ("ELMFileStream.log", new TraceSwitch("ELMFileStreamTraceSwitch", "Event Log Manager"))
        {
        }

        #region static TraceSwitch property and Log method

        public static TraceSwitch TraceLogSwitch
        {
            get {return mobjTraceLogInstance.TraceLogSwitch;}
        }
        public static void Log(string textToLog, TraceLevel traceLevelDesired)
        {
            mobjTraceLogInstance.Log(textToLog, traceLevelDesired);
        }
        public static void Dispose()
        {
            // Any exception from disposing the shared instance is caught and dropped.
            try
            {
                mobjTraceLogInstance.Dispose();
            }
            catch {}
        }

        #endregion static TraceSwitch property and Log method

    }
}
