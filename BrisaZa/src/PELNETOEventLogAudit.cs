/*
 * Runs the shared part of an event-log audit arm: the constructor wires an available-entries list
 * to a notify event and, when enabled, sets up five performance counters. Register hands that
 * list, event and the subclass's interest test to an event log manager and records each returned
 * handle. StopAudit undoes the registrations, signals the stop event, stops the list and waits for
 * the worker thread. Subclasses must assign mudoEventLogManager before Register or
 * UnregisterEvents run, and must set mArmEngineHasStopped when their thread ends. Dispose releases
 * the lists and events, including alert objects that were handed in from outside.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics; 
using LannoVia;
using Welvatec.LTAuditor.Windows.Auditing.Utilities; 

namespace BrisaZa
{
	/// <summary>
	/// Subclasses supply the worker thread, StartAudit, Resurrect, IsAlive and the per-entry
	/// interest test; this base holds the queues, events and registrations they share.
	/// </summary>
	public abstract class PELNETOEventLogAudit : Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory.PELNETODisposableObject, IEventLogAudit
	{
    /// <summary>
    /// Pairs the handle string returned by the manager with the log it was registered for, because
    /// Unregister needs both values back.
    /// </summary>
    private struct RegistrationHandle
    {
      public string EventLogToMonitor;
      public string strHandleString;
    }

    /// <summary>
    /// Holds RegistrationHandle values, one per Register call; UnregisterEvents reads it but does
    /// not remove entries.
    /// </summary>
    private ArrayList marlRegistrationHandlers = new ArrayList();

    /// <summary>
    /// Defaults to 10000; this class only stores the value and never reads it.
    /// </summary>
    private int mintRecordCountForArchive = 10000;

    /// <summary>
    /// Created unsignalled; the same event is given to the available-entries list and to every
    /// Register call, so both can wake the worker.
    /// </summary>
    protected AutoResetEvent mareNotifyAvailableEvents = new AutoResetEvent(false);
    protected PELNETOThreadSafeLinkListEx mudoAvailableEventsList;
    protected PELNETOThreadSafeLinkList mudoAlertList;
    protected AutoResetEvent mAlertARE;
    protected PELNETOEventLogManager mudoEventLogManager;
    /// <summary>
    /// The worker thread must set this before it exits, since nothing in this class does and
    /// StopAudit waits on it.
    /// </summary>
    protected ManualResetEvent mArmEngineHasStopped = new ManualResetEvent(false);
    protected ManualResetEvent mArmEngineHasBeenRequestedToStop = new ManualResetEvent(false);
    /// <summary>
    /// A plain flag mirrored by the stop event, so a loop can poll it without waiting on a handle.
    /// </summary>
    protected bool mblnArmEngineHasBeenRequestedToStopped = false;
    protected WaitHandle[] EventLogEntryAvailableOrStopRequested;
    protected Thread mThread;
    protected string mstrAuditSubSystemName = String.Empty;

    // Statistic Counters ---------------------------------------------
    protected int mCountEventLogEntriesWaitingToBeProcessedIndex = -1;
    private PerformanceCounter mCountEventLogEntriesWaitingToBeProcessed;
    protected int mCountEventLogEntryWaitingTimeIndex = -1;
    private PerformanceCounter mCountEventLogEntryWaitingTime;
    protected int mCountEventLogEntryProcessingTimeIndex = -1;
    private PerformanceCounter mCountEventLogEntryProcessingTime;
    protected int mCountEventLogEntriesWaitingToBeFilteredIndex = -1;
    private PerformanceCounter mCountEventLogEntriesWaitingToBeFiltered;
    protected int mCountEventLogEntriesWaitingToBeSavedToDiskIndex = -1;
    private PerformanceCounter mCountEventLogEntriesWaitingToBeSavedToDisk;
    // ----------------------------------------------------------------


    public abstract bool IsAlive
    {
      get; 
    }


    /// <summary>
    /// Field initializers have already created the events by the time this body runs, so the wait
    /// array below holds live handles.
    /// </summary>
    public PELNETOEventLogAudit(String auditSubSystemName)
		{
      // Index 0 is the entry-available event and index 1 the stop request, so a wait on the array
      // can tell which of the two woke it.
      EventLogEntryAvailableOrStopRequested = new WaitHandle[2]
        { mareNotifyAvailableEvents, mArmEngineHasBeenRequestedToStop };

      mstrAuditSubSystemName = auditSubSystemName;
      // The list is named after the subsystem and given the notify event, tying the queue to the
      // same wake-up signal the manager uses.
      mudoAvailableEventsList = 
          new PELNETOThreadSafeLinkListEx(
                    mstrAuditSubSystemName, 
                    mareNotifyAvailableEvents);

      // Init Performance Counters ----------------------------------
      if (PELNETOPerformanceCounters.PERBooleanSwitch.Enabled &&
          PerformanceCounterCategory.Exists("LTAuditor"))
      {
        // Counters are built only when the switch is on and the "LTAuditor" category already
        // exists; the counter instance name is the subsystem name and false opens each counter
        // writable.
        try
        {
          mCountEventLogEntriesWaitingToBeProcessed =
            new PerformanceCounter("LTAuditor",
                                   "Event log entries waiting to be processed",
                                   auditSubSystemName,
                                   false);
          // Each counter is reset to 0 so values from a previous run of the same instance do not
          // carry over.
          mCountEventLogEntriesWaitingToBeProcessed.RawValue = 0;
          // The index returned by PELNETOPerformanceCounters.Add stays -1 while counters are disabled
          // or failed.
          mCountEventLogEntriesWaitingToBeProcessedIndex =
            PELNETOPerformanceCounters.Add(mCountEventLogEntriesWaitingToBeProcessed);

          mCountEventLogEntryWaitingTime =
            new PerformanceCounter("LTAuditor",
                                   "Event log entry waiting time",
                                   auditSubSystemName, 
                                   false);
          mCountEventLogEntryWaitingTime.RawValue = 0;
          mCountEventLogEntryWaitingTimeIndex =
            PELNETOPerformanceCounters.Add(mCountEventLogEntryWaitingTime);

          mCountEventLogEntryProcessingTime =
            new PerformanceCounter("LTAuditor",
                                   "Event log entry processing time",
                                   auditSubSystemName, 
                                   false);
          mCountEventLogEntryProcessingTime.RawValue = 0;
          mCountEventLogEntryProcessingTimeIndex =
            PELNETOPerformanceCounters.Add(mCountEventLogEntryProcessingTime);

          mCountEventLogEntriesWaitingToBeFiltered =
            new PerformanceCounter("LTAuditor",
                                   "Event log entries waiting to be filtered",
                                   auditSubSystemName,
                                   false);
          mCountEventLogEntriesWaitingToBeFiltered.RawValue = 0;
          mCountEventLogEntriesWaitingToBeFilteredIndex =
            PELNETOPerformanceCounters.Add(mCountEventLogEntriesWaitingToBeFiltered);

          mCountEventLogEntriesWaitingToBeSavedToDisk =
            new PerformanceCounter("LTAuditor",
                                   "Event log entries waiting to be saved to disk",
                                   auditSubSystemName, 
                                   false);

          mCountEventLogEntriesWaitingToBeSavedToDisk.RawValue = 0;
          mCountEventLogEntriesWaitingToBeSavedToDiskIndex =
            PELNETOPerformanceCounters.Add(mCountEventLogEntriesWaitingToBeSavedToDisk);
        }
        catch
        {
          // Performance counters have runtime errors
          // ignore. Feature disabled
          mCountEventLogEntriesWaitingToBeProcessed = null;
          // On any failure all five counters and their indexes are reset, including ones created
          // before the error, so none is left half set up.
          mCountEventLogEntryWaitingTime = null;
          mCountEventLogEntryProcessingTime = null;
          mCountEventLogEntriesWaitingToBeFiltered = null;
          mCountEventLogEntriesWaitingToBeSavedToDisk = null;

          mCountEventLogEntriesWaitingToBeProcessedIndex = -1;
          mCountEventLogEntryWaitingTimeIndex = -1;
          mCountEventLogEntryProcessingTimeIndex = -1;
          mCountEventLogEntriesWaitingToBeFilteredIndex = -1;
          mCountEventLogEntriesWaitingToBeSavedToDiskIndex = -1;
 
        }
      } // if
      // -------------------------------------------------------------
    } // constructor PELNETOEventLogAudit


    /// <summary>
    /// Passes false so only the base cleanup runs, because other managed objects may already be
    /// finalized.
    /// </summary>
    ~PELNETOEventLogAudit()
    {
      Dispose(false);
    } // destructor 


    /// <summary>
    /// Whatever list is set here is disposed by this object's Dispose.
    /// </summary>
    public PELNETOThreadSafeLinkList AlertsList
    {
      get { return mudoAlertList; }
      set { mudoAlertList = value; }
    }


    /// <summary>
    /// Like AlertsList, an event assigned here is closed by this object's Dispose.
    /// </summary>
    public AutoResetEvent AlertsAreReady
    {
      get { return mAlertARE; }
      set { mAlertARE = value; }
    }


    /// <summary>
    /// Accepts any value without a check.
    /// </summary>
    public int RecordCountForArchive
    {
      get { return mintRecordCountForArchive; }
      set { mintRecordCountForArchive = value; }
    }


    public PELNETOThreadSafeLinkList AvailableEventsList
    {
      get { return mudoAvailableEventsList; }
    }


    public string AuditSubSystemName
    {
      get { return mstrAuditSubSystemName; }
    }


    /// <summary>
    /// Unregisters each recorded handle with the manager in the order Register stored them.
    /// </summary>
    public virtual void UnregisterEvents()
    {
      foreach (RegistrationHandle RegHandle in marlRegistrationHandlers)
      {
        mudoEventLogManager.Unregister(RegHandle.strHandleString,
                                       RegHandle.EventLogToMonitor);
      }
    } // UnregisterEvents


    /// <summary>
    /// Unregistering comes first so the manager stops feeding entries before the worker is told to
    /// stop.
    /// </summary>
    public virtual void StopAudit()
    {
      UnregisterEvents();

      mblnArmEngineHasBeenRequestedToStopped = true;
      mArmEngineHasBeenRequestedToStop.Set();
      // Stopping the list after the stop event is set lets a worker blocked on it return and see
      // the request.
      mudoAvailableEventsList.Stop();

      // Without a running thread nobody would set mArmEngineHasStopped, so the wait is skipped.
      if ( (mThread != null) &&
           mThread.IsAlive )
      {
        // Blocks with no timeout until the worker signals that it has finished.
        mArmEngineHasStopped.WaitOne();
      }
    } // StopAudit


    public abstract void StartAudit(
        PELNETOEventLogManager startAuditData,
        BLPConfig.TELLENORLogSend pudoLogSend);


    public abstract void Resurrect();


    /// <summary>
    /// An arm of the log sender is started with StartAudit(manager, settings) and keeps no archive;
    /// nothing calls these two through IEventLogAudit.
    /// </summary>
    void IEventLogAudit.StartAudit(object startAuditData)
    {
      throw new NotSupportedException("Start this arm with StartAudit(PELNETOEventLogManager, TELLENORLogSend).");
    }


    void IEventLogAudit.CreateArchive()
    {
      throw new NotSupportedException("This arm keeps no archive.");
    }


    /// <summary>
    /// EventLogEntryProcessingInquirer Method
    /// 
    /// Summary: To be overloaded by Audit Engine. The PELNETOEventLogManager will 
    ///          call this method when it wants to know whether an Audit instance
    ///          is interested in processing a given event log entry.
    /// ------------------------------------------------------------------------
    ///
    /// Input Parameters:
    /// ------------------------------------------------------------------------
    /// eventLogEntryToProcess - Event log entry to examine.
    /// </summary>
    public abstract bool EventLogEntryProcessingInquirer(
                                TELLENOREventLogEntry eventLogEntryToProcess);

    /// <summary>
    /// Requires mudoEventLogManager to be set; every registration shares this arm's list and notify
    /// event, so entries from all monitored logs land in one queue.
    /// </summary>
    protected void Register(string pstrEventLogToMonitor,
                            string pstrEventsToMonitor,
                            BLPConfig.TELLENORLogSend pudoLogSend)
    {
      RegistrationHandle RegHandle = new RegistrationHandle();

      // The delegate lets the manager call back into the subclass's
      // EventLogEntryProcessingInquirer to decide whether an entry is queued here.
      RegHandle.strHandleString = 
        mudoEventLogManager.Register(
                          this,
                          pstrEventLogToMonitor, 
                          pstrEventsToMonitor, 
                          mudoAvailableEventsList,
                          mareNotifyAvailableEvents,
                          new EventLogEntryProcessingInquirerDelegate(
                                                EventLogEntryProcessingInquirer),
                          pudoLogSend);
      RegHandle.EventLogToMonitor = pstrEventLogToMonitor;
      marlRegistrationHandlers.Add(RegHandle);

    } // Register


    /// <summary>
    /// The managed cleanup runs only once and only on explicit disposal; any exception during it is
    /// swallowed so base.Dispose is still reached.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing &&
          !IsDisposed)
      {
        // Set member fields to NULL here
        //
        try
        {
          if (marlRegistrationHandlers != null)
          {
            marlRegistrationHandlers.Clear();
            marlRegistrationHandlers = null;
          }

          if (mudoAvailableEventsList != null)
          {
            mudoAvailableEventsList.Dispose();
            mudoAvailableEventsList = null;
          }

          if (mareNotifyAvailableEvents != null)
          {
            mareNotifyAvailableEvents.Close();
            mareNotifyAvailableEvents = null;
          }

          if (mudoAlertList != null)
          {
            mudoAlertList.Dispose();
            mudoAlertList = null;
          }

          if (mAlertARE != null)
          {
            mAlertARE.Close();
            mAlertARE = null;
          }

          // The manager is only dropped, not disposed, because it is passed in through StartAudit
          // and other arms may share it.
          mudoEventLogManager = null;

          if (mArmEngineHasStopped != null)
          {
            mArmEngineHasStopped.Close();
            mArmEngineHasStopped = null;
          }

          if (mArmEngineHasBeenRequestedToStop != null)
          {
            mArmEngineHasBeenRequestedToStop.Close();
            mArmEngineHasBeenRequestedToStop = null;
          }

          if (EventLogEntryAvailableOrStopRequested != null)
          {
            // The array only refers to the two events closed above, so clearing the reference is
            // enough.
            EventLogEntryAvailableOrStopRequested = null;
          }
        }
        catch
        {
        }
      }
      	
      base.Dispose (disposing);
    } // Dispose()
    ////////////////////////////////////////////////////////////////////////////

	} // class PELNETOEventLogAudit
}
