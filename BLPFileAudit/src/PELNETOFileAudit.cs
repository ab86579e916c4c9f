/*
 * Provides a base for audit components that block until new entries arrive in a shared list or a
 * stop is requested. The constructor combines the notify event and the stop event into one wait
 * array. Register passes the list and notify event to a file manager, and StopAudit raises a flag
 * and signals the stop event.
 */
using BLPConfig;
using System.Threading;


namespace BLPFileAudit
{
    #region inaccessible
    public abstract class PELNETOFileAudit
    {
        protected ManualResetEvent mArmEngineHasStopped = new ManualResetEvent(false);
        protected WaitHandle[] EventLogEntryAvailableOrStopRequested;
        /// <summary>
        /// Auto-reset: each Set releases one wait and then clears itself.
        /// </summary>
        protected AutoResetEvent mareNotifyAvailableEvents = new AutoResetEvent(false);
        /// <summary>
        /// Manual-reset: once set, it stays signalled, so every later wait also sees the stop.
        /// </summary>
        protected ManualResetEvent mArmEngineHasBeenRequestedToStop = new ManualResetEvent(false);
        protected BLPFileManagement.PELNETOThreadSafeLinkList mudoAvailableEventsList;
        protected string mstrAuditSubSystemName = string.Empty;
        protected bool mblnArmEngineHasBeenRequestedToStopped = false;
        public PELNETOFileAudit(string auditSubSystemName)
        {
            // With WaitAny on this array, index 0 means entries are available and index 1 means
            // stop; if both are signalled, WaitAny returns 0.
            EventLogEntryAvailableOrStopRequested = new WaitHandle[] { mareNotifyAvailableEvents, mArmEngineHasBeenRequestedToStop };
            mstrAuditSubSystemName = auditSubSystemName;
            mudoAvailableEventsList = new BLPFileManagement.PELNETOThreadSafeLinkList();
        }
        #region get/set
        public BLPFileManagement.PELNETOThreadSafeLinkList AvailableEventsList
        {
            get
            {
                return mudoAvailableEventsList;
            }

        }
        public string AuditSubSystemName
        {
            get
            {
                return mstrAuditSubSystemName;
            }
        }
        public abstract bool IsAlive
        {
            get;
        }
        #endregion
        public virtual void StopAudit()
        {
            // The flag is set before the event, so a thread woken by the event already sees it.
            mblnArmEngineHasBeenRequestedToStopped = true;
            mArmEngineHasBeenRequestedToStop.Set();
        }
        public abstract void StartAudit(BLPFileManagement.PELNETOFileManager EventLogManager, TELLENORLogSend pudoRules);
        protected void Register(BLPFileManagement.PELNETOFileManager pudoFileManager)
        {
            pudoFileManager.Register(mudoAvailableEventsList, mareNotifyAvailableEvents);
        }

    }
    #endregion
}
