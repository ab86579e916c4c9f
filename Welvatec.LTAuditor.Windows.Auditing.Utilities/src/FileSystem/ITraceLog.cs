using System;
using System.Diagnostics;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem
{
    /// <summary>
    /// A trace log: one file, written when the level asked for is at or below the level of its switch.
    /// </summary>
    public interface ITraceLog : IDisposable
    {
        /// <summary>
        /// The switch that holds the level of this log (set in the program's .config file).
        /// </summary>
        TraceSwitch TraceLogSwitch { get; }

        /// <summary>
        /// Writes the text when traceLevelDesired is at or below the switch level.
        /// </summary>
        void Log(string textToLog, TraceLevel traceLevelDesired);
    }
}
