using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem
{
    /// <summary>
    /// Base of the process-wide trace logs: writes "yyyyMMddHHmmssff -- text" lines to a file in the
    /// TraceLogs folder of the install (the parent of the folder holding this assembly), as the NAS
    /// trace log does. It is thread-safe and never throws: it is called from every thread.
    /// </summary>
    public class PELNETOTraceLog : ITraceLog
    {
        #region Constants
        public const string DATETIMESTAMP = "yyyyMMddHHmmssff";
        #endregion

        #region Member Variables
        private readonly TraceSwitch mobjTraceSwitch;
        private readonly string mstrLogFilePath = string.Empty;
        private readonly object mobjLock = new object();
        private StreamWriter mobjWriter;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the log for the file logFileName under the install's TraceLogs folder.
        /// </summary>
        protected PELNETOTraceLog(string logFileName, TraceSwitch traceSwitch)
        {
            mobjTraceSwitch = traceSwitch;
            try
            {
                string strDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                mstrLogFilePath = Path.Combine(Path.Combine(Path.GetDirectoryName(strDllPath), "TraceLogs"), logFileName);
            }
            catch
            {
                // No path: nothing will be written.
            }
        }
        #endregion

        #region Interface: ITraceLog
        TraceSwitch ITraceLog.TraceLogSwitch
        {
            get { return mobjTraceSwitch; }
        }

        void ITraceLog.Log(string textToLog, TraceLevel traceLevelDesired)
        {
            if (traceLevelDesired == TraceLevel.Off || traceLevelDesired > mobjTraceSwitch.Level)
            {
                return;
            }
            lock (mobjLock)
            {
                try
                {
                    if (mobjWriter == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(mstrLogFilePath));
                        mobjWriter = new StreamWriter(new FileStream(mstrLogFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                        mobjWriter.AutoFlush = true;
                    }
                    mobjWriter.WriteLine(DateTime.Now.ToString(DATETIMESTAMP) + " -- " + textToLog);
                }
                catch
                {
                    // A trace log never fails its caller.
                }
            }
        }

        void IDisposable.Dispose()
        {
            lock (mobjLock)
            {
                try
                {
                    if (mobjWriter != null)
                    {
                        mobjWriter.Close();
                    }
                }
                catch
                {
                }
                mobjWriter = null;
            }
        }
        #endregion
    }
}
