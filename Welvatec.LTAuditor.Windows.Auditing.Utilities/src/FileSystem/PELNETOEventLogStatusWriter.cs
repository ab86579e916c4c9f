using System;
using System.Diagnostics;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem
{
    /// <summary>
    /// Writes status entries into the Application event log under the given source. It never
    /// throws: the callers write status on stop paths that have no try.
    /// </summary>
    public static class PELNETOEventLogStatusWriter
    {
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventId)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, "Application");
                }
                EventLog.WriteEntry(source, message, type, eventId);
            }
            catch
            {
                // The status could not be written; the caller goes on.
            }
        }
    }
}
