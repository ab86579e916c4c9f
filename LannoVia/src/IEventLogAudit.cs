using System.Threading;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;

namespace LannoVia
{
    /// <summary>
    /// Summary description for the IEventLogAudit interface
    /// </summary>
    public interface IEventLogAudit
    {
        /// <summary>
        /// Determines whether an audit subsystem object is alive
        /// </summary>
        bool IsAlive {get;}

        /// <summary>
        /// Returns the available list of events
        /// </summary>
        PELNETOThreadSafeLinkList AvailableEventsList {get;}

        /// <summary>
        /// Returns a description of the audit subsystem
        /// </summary>
        string AuditSubSystemName {get;}	// A description of this audit subsystem is given here, accessible to everyone

        /// <summary>
        /// The router asks this for each entry whose id matches. Return true to have the entry
        /// pushed to the subsystem's list, false to decline. An exception counts as false.
        /// </summary>
        bool EventLogEntryProcessingInquirer (TELLENOREventLogEntry eventLogEntryToProcess);
        
        /// <summary>
        /// Starts an audit subsystem
        /// </summary>
        /// <param name="startAuditData">More data for the audit subsystem</param>
        void StartAudit(object startAuditData);
        
        /// <summary>
        /// Stops an audit subsystem
        /// </summary>
        void StopAudit();
        
        /// <summary>
        /// Creates an archive of the event log,
        /// e.g. if SNMP monitoring is available,
        /// an email could be issued at the moment
        /// of clearing the logs.
        /// </summary>
        void CreateArchive();

        /// <summary>
        /// Restarts an audit subsystem that has previously been stopped
        /// </summary>
        void Resurrect();
    }

    // Data sent to a subsystem when StartAudit is called
    public interface IStartAuditData
    {
        /// <summary>
        /// A reference to the PELNETOEventLogManager object
        /// </summary>
        PELNETOEventLogManager EventLogManager {get;}

        /// <summary>
        /// A reference list of events from the PELNETOEventLogManager object
        /// </summary>
        PELNETOThreadSafeLinkList EventLogEntriesList {get;}
        
        /// <summary>
        /// Waits until events are available
        /// </summary>
        AutoResetEvent EventLogEntriesAreWaiting {get;}

    }

    /// <summary>
    /// Matches IEventLogAudit.EventLogEntryProcessingInquirer, so a subsystem can pass that method
    /// when it calls RegisteredEventLog.Register.
    /// </summary>
    public delegate bool EventLogEntryProcessingInquirerDelegate (TELLENOREventLogEntry eventLogEntryToProcess);

    // Used by the Audit subsystem to store event log names
    internal struct stEventLogStruct
    {
        /// <summary>
        /// A record number held as long.
        /// </summary>
        public long stintLastEventLogRecord;
        public string ststrArchivedEventLogName;
    }
}
