/*
 * Holds an event log manager, an entries list and a wait handle together in one object, set once
 * in the constructor and exposed only through read-only properties.
 */
using System.Threading;

namespace LannoVia
{
    public class StartAuditData : IStartAuditData
    {
        private PELNETOEventLogManager mEventLogManager;
        private PELNETOThreadSafeLinkList mEventLogEntriesList;
        /// <summary>
        /// As an AutoResetEvent, each Set releases at most one waiting thread and then resets
        /// automatically.
        /// </summary>
        private AutoResetEvent mEventLogEntriesAreWaiting;

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public StartAuditData(PELNETOEventLogManager eventLogManager, PELNETOThreadSafeLinkList eventLogEntriesList,
            AutoResetEvent eventLogEntriesAreWaiting)
        {
            mEventLogManager = eventLogManager;
            mEventLogEntriesList = eventLogEntriesList;
            mEventLogEntriesAreWaiting = eventLogEntriesAreWaiting;
        }

        public PELNETOEventLogManager EventLogManager
        {
            get { return mEventLogManager; }
        }

        public PELNETOThreadSafeLinkList EventLogEntriesList
        {
            get { return mEventLogEntriesList; }
        }

        public AutoResetEvent EventLogEntriesAreWaiting
        {
            get { return mEventLogEntriesAreWaiting; }
        }
    }
}
