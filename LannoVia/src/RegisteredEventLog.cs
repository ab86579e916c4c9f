using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;

namespace LannoVia
{
	/// <summary>
	/// Summary description for RegisteredEventLog.
	/// </summary>
	public class RegisteredEventLog : PELNETODisposableObject
	{
        //This struct stores the information about each audit subsystem that wishes to be notified of events on this event log
		private struct StructArmInformation
        {			
            /// <summary>
            /// Unique key for this registration, returned by Register and matched by UnRegister; a
            /// new Guid string each time, so one subsystem can register more than once.
            /// </summary>
            public string GuidHandle;
			/// <summary>
			/// Semicolon-delimited event ids, each wrapped as ";id;", or "*" for every entry. An id
			/// is matched only when it has a semicolon on both sides, so the list needs leading and
			/// trailing semicolons.
			/// </summary>
			public string RequiredEvents;
            /// <summary>
            /// The router pushes accepted entries here and then sets EventToNotifyArm, so the
            /// subsystem finds the entry already queued when it wakes.
            /// </summary>
            public PELNETOThreadSafeLinkListEx ReturnEventsList;
			public AutoResetEvent EventToNotifyArm;
            /// <summary>
            /// Called on the router thread for each entry whose id matches; an exception counts as
            /// a refusal.
            /// </summary>
            public EventLogEntryProcessingInquirerDelegate EventLogEntryProcessingInquirer;
            public string AuditSubSystemName;
		}

		// This thread object is responsible for retrieving events from the EventLogReader, and sending them to all audit subsystems that are registered to an event log.
        Thread				mEventsRouterThreadHandle;
        // Indicates whether the thread is running
        bool				mblnThreadExecuting = false;

        // This object is assigned in the constructor to avoid races
        AutoResetEvent		mareNotifyThreadExit = new AutoResetEvent(false);

        // This object is responsible for reading events in an event log
        PELNETOEventLogReader	mudoEventLogReader = new PELNETOEventLogReader();

        // This list is used by the event log reader to make the events available
        PELNETOThreadSafeLinkList  mudoEventsAvailableList;

        // The object notifies the thread when events are available to be sent to the registered subsystems
        AutoResetEvent		mareNotifyMeEventsAvailable = new AutoResetEvent(false);

        // This flag is being set to true whenever the Thread has been requested to stop
        bool				mblnTheThreadHasBeenRequestedToStop = false;

        // This event is being set whenever the thread has been requested to stop
        ManualResetEvent	mmreTheThreadHasBeenRequestedToStop = new ManualResetEvent(false);

        // This array of wait handles is being used by the thread to wakeup in case
        // events are available or the thread needs to stop
        WaitHandle[]		mwharEventsAreAvailableOrStopWasRequested;

        // This array of wait handles is being used by the thread to wakeup in case
        // thread has to stop or events have to be sent to the consumer
        WaitHandle[]		mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer;

        // The list of audit subsystems registered to this event log
        PELNETOThreadSafeQueue		mudoRegisteredArms = new PELNETOThreadSafeQueue();

        /// <summary>
        /// Set by the first Register or SetThreshold that creates the reader; later calls keep the
        /// first name even if they pass a different one.
        /// </summary>
        string mstrEventLogName;

        public string EventLogName
        {
            get { return mstrEventLogName; }
        }
        #region Constructor and destructor
        /// <summary>
        /// The stop handle put in the wait arrays here is the object created at field
        /// initialisation. Register later replaces the field, but the arrays keep the old object.
        /// </summary>
        public RegisteredEventLog()
        {
            ELMLog.Log("RegisteredEventLog::RegisteredEventLog: Entered the method", TraceLevel.Verbose);
                
            // Select the wait handles that will help the thread wake up when events are in the event log
            // or the thread has to stop
            mwharEventsAreAvailableOrStopWasRequested = new WaitHandle[] { mareNotifyMeEventsAvailable, mmreTheThreadHasBeenRequestedToStop };
            
            // Select the wait handles that will help the thread wake up when he has to send events to the consumer
            // or the thread has to stop
            mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer = new WaitHandle[] { mmreTheThreadHasBeenRequestedToStop, PELNETOEventLogManager.EventsCanBeSentToConsumerNotification };

            // The reader is configured before any Start call, so every reader this object starts
            // skips message text and replacement-string translation.
            mudoEventLogReader.IsGetMessage = false;
            mudoEventLogReader.IsTranslateReplacementStrings = false;

            ELMLog.Log ("RegisteredEventLog::RegisteredEventLog: Exiting the method", TraceLevel.Verbose);
        }
        #endregion

        #region Public methods
        // Registers an Audit subsystem with this event log.
        // This method also starts the thread if it is not running.
        public string Register(string pAuditSubSystemName, 
            string pstrEventLogName,
            string pstrRequiredEvents,
            PELNETOThreadSafeLinkListEx pudoReturnEventsList,
            AutoResetEvent pareEventToNotify,
            EventLogEntryProcessingInquirerDelegate eventLogEntryProcessingInquirer,
            ManualResetEvent theThreadHasBeenRequestedToStop,
            long plngResumeAfterRecord = -1)
        {
            // Stays true when the reader already exists, so later registrations skip the start and
            // are simply added to the queue.
            bool returnValue = true;
            ELMLog.Log("RegisteredEventLog::Register: Entered the method with EventLogName: " + pstrEventLogName + ",RequiredEvents: " + pstrRequiredEvents, TraceLevel.Verbose);

            // Set the thread stop event
            mmreTheThreadHasBeenRequestedToStop = theThreadHasBeenRequestedToStop;

            // Check if the thread has been created
            if (mudoEventsAvailableList == null)	// It has not been created before
            {
                // A null events list means no reader is running, either on first use or after
                // UnRegister or Dispose cleared it. Creating the list and starting the reader
                // happen together.
                mstrEventLogName = pstrEventLogName;	// Register the event log name
                
                // The stop flag of the last UnRegister, and the exit signal its router may have
                // left, are cleared, so the new router runs and a later UnRegister waits for it.
                mblnTheThreadHasBeenRequestedToStop = false;
                mareNotifyThreadExit.Reset();

                // Create an event router thread
                mEventsRouterThreadHandle = new Thread(new ThreadStart(EventsRouterThread));
                mEventsRouterThreadHandle.Name = "Registered Event Log Router Thread: " + pstrEventLogName;
                    
                // Create the list of events
                mudoEventsAvailableList = new PELNETOThreadSafeLinkList();

                // Create an event log reader for this event log
                ELMLog.Log("RegisteredEventLog::Register: Will start an EventLogReader for EventLogName: " + pstrEventLogName, TraceLevel.Verbose);
                // The reader fills mudoEventsAvailableList and sets mareNotifyMeEventsAvailable,
                // which the router thread waits on. If Start fails, the thread is never started
                // and the list goes back to null, so the next Register starts the reader again.
                returnValue = mudoEventLogReader.Start(pstrEventLogName, mudoEventsAvailableList, mareNotifyMeEventsAvailable, plngResumeAfterRecord);
                if (returnValue == true)
                {
                    ELMLog.Log("RegisteredEventLog::Register: Will create an EventsRouterThread for EventLogName: " + pstrEventLogName, TraceLevel.Verbose);

                    // Create the thread
                    mEventsRouterThreadHandle.Priority = ThreadPriority.Highest;
                    // Started only after the reader succeeds, so the router never waits on a
                    // reader that does not exist. It counts as executing from here on, so an
                    // UnRegister or Dispose right after this waits for it to exit.
                    mblnThreadExecuting = true;
                    mEventsRouterThreadHandle.Start();
                }
                else
                {
                    ELMLog.Log("RegisteredEventLog::Register: The EventLogReader for EventLogName: " + pstrEventLogName + " could not be created", TraceLevel.Error);
                    mudoEventsAvailableList = null;
                }
            }
            // On failure no subsystem is queued and the caller gets string.Empty, which never
            // matches a real handle.
            if (returnValue == true)
            {
                // Create a new structure for this new audit subsystem
                StructArmInformation newStruct = new StructArmInformation();
                newStruct.RequiredEvents = pstrRequiredEvents;
                newStruct.ReturnEventsList = pudoReturnEventsList;
                newStruct.EventToNotifyArm = pareEventToNotify;
                newStruct.GuidHandle = System.Guid.NewGuid().ToString();
                newStruct.EventLogEntryProcessingInquirer = eventLogEntryProcessingInquirer;
                newStruct.AuditSubSystemName = pAuditSubSystemName;
				
                // Add the new audit subsystem to the list of audit subsystems registered to this event log
                mudoRegisteredArms.Push(newStruct);

                ELMLog.Log("RegisteredEventLog::Register: The event log was successfully registered. Exiting the method", TraceLevel.Verbose);
                // Keep this handle for UnRegister; it is the only way to remove this registration.
                return newStruct.GuidHandle;
            }
            ELMLog.Log("RegisteredEventLog::Register: The event log could not be registered. Exiting the method", TraceLevel.Error);

            // An empty string means registration failed. Passing it to UnRegister removes nothing.
            return string.Empty;
        }

        // The threshold only applies to this event log, and only effects the reading and display of event log entries for this log.
        // Audit subsystems that are registered for this event log will only consume event log entries that are displayed.
        // An useful use is during startup to speed up the reading of this event log - this works well for Setup, and
        // Directory Service logs.

        // The threshold will have to be called again to suspend the overall processing of the audit subsystem - i.e. passing a value of -1 to the threshold will return the audit subsystem 
        // to the normal state of processing.
        public bool SetThreshold(string pstrEventLogName, int pintThreshold)
        {
            // Stays true when the reader already exists; in that case only the threshold changes.
            bool returnValue = true;
            ELMLog.Log("RegisteredEventLog::SetThreshold: Entered the method with EventLogName: " + pstrEventLogName + ", Threshold: " + pintThreshold.ToString(), TraceLevel.Verbose);
            
            // Check if the thread has been created
            if (mudoEventsAvailableList == null)	// It has not been created before
            {
                // This path mirrors Register but keeps the default thread priority. Here the
                // threshold is assigned before Start, so the reader begins reading with it.
                mstrEventLogName = pstrEventLogName;	// Register the event log name
                
                // The stop flag of the last UnRegister, and the exit signal its router may have
                // left, are cleared, so the new router runs and a later UnRegister waits for it.
                mblnTheThreadHasBeenRequestedToStop = false;
                mareNotifyThreadExit.Reset();

                // Create an event router thread
                mEventsRouterThreadHandle = new Thread(new ThreadStart(EventsRouterThread));

                // Assign the threshold
                mudoEventLogReader.Threshold = pintThreshold;

                // Create the list of events
                mudoEventsAvailableList = new PELNETOThreadSafeLinkList();

                // Create an event log reader for this event log
                ELMLog.Log("RegisteredEventLog::SetThreshold: Will start an EventLogReader for EventLogName: " + pstrEventLogName, TraceLevel.Verbose);
                returnValue = mudoEventLogReader.Start(pstrEventLogName, mudoEventsAvailableList, mareNotifyMeEventsAvailable);
                if (returnValue == true)
                {
                    ELMLog.Log("RegisteredEventLog::SetThreshold: Will create an EventsRouterThread for EventLogName: " + pstrEventLogName, TraceLevel.Verbose);

                    // Create the thread
                    mblnThreadExecuting = true;
                    mEventsRouterThreadHandle.Start();
                }
                else
                {
                    ELMLog.Log("RegisteredEventLog::SetThreshold: The EventLogReader for EventLogName: " + pstrEventLogName + " could not be created", TraceLevel.Error);
                    mudoEventsAvailableList = null;
                }
            }
            else
            {
                // The object has been created previously
                // Don't recreate event log reader. Just assign the threshold
                ELMLog.Log("RegisteredEventLog::SetThreshold: Will assign the threshold: " + pintThreshold.ToString() + " for the EventLog: " + pstrEventLogName, TraceLevel.Verbose);
                // Changing the threshold on a running reader needs no restart.
                mudoEventLogReader.Threshold = pintThreshold;
            }

            ELMLog.Log("RegisteredEventLog::SetThreshold: Exiting the method", TraceLevel.Verbose);
            return returnValue;
        }

        // Unregisters an audit subsystem from this event log.
        // If the audit subsystem is the only one registered, then the thread is stopped and the event log reader stopped as well.
        public bool UnRegister(string pstrGuidHandle)
        {
            // Holds a boxed copy from the queue; only GuidHandle is read from it.
            StructArmInformation CurrentArmStruct;
            // True only when the last subsystem left and the router and reader were both stopped.
            bool returnValue = false; // Indicates whether the thread and event log reader were terminated

            ELMLog.Log("RegisteredEventLog::UnRegister: Entered the method with Handle: " + pstrGuidHandle, TraceLevel.Verbose);

            // Find the audit subsystem registered with the provided handle
            for (int counter = mudoRegisteredArms.Count - 1; counter >= 0; counter--)
            {
                // Scanned from the end so the Pop by index leaves the lower indices still to be
                // visited unchanged.
                CurrentArmStruct = (StructArmInformation)mudoRegisteredArms[counter];
                if (CurrentArmStruct.GuidHandle == pstrGuidHandle)
                {
                    ELMLog.Log("RegisteredEventLog::UnRegister: The event log with Handle: " + pstrGuidHandle + " was found", TraceLevel.Verbose);

                    // The audit subsystem has been successfully fount
                    // Remove it from the list
                    mudoRegisteredArms.Pop(counter);

                    break;
                }
            }

            // After removing the audit subsystem, check whether there are no more
            // audit subsystems that need to consume events from this event log
            if (mudoRegisteredArms.Count == 0)
            {
                // With no subsystems left, whether to shut down depends on the threshold below.
                ELMLog.Log("RegisteredEventLog::UnRegister: There are no audit subsystems registered for the event log with Handle: " + pstrGuidHandle, TraceLevel.Verbose);
                
                // Check whether there is no threshold assigned to this event log
                if (mudoEventLogReader.Threshold == -1)
                {
                    // A value of -1 means no threshold. Any other value keeps the reader and
                    // router running even with no subsystems, so a later Register reuses them.
                    ELMLog.Log("RegisteredEventLog::UnRegister: There is no threshold assigned for the event log with Handle: " + pstrGuidHandle, TraceLevel.Verbose);

                    // There are no more audit subsystems that need to consume events from this event log
                    // We stop the thread and the event log reader for this event log
                    mblnTheThreadHasBeenRequestedToStop = true;	// Stop the thread
                    // The flag is set before the wake-up signal, so the router sees the stop
                    // request as soon as WaitAny returns.
                    mareNotifyMeEventsAvailable.Set(); // Wake the thread up if asleep
                    
                    // Stop the event log reader
                    ELMLog.Log("RegisteredEventLog::UnRegister: Will stop the event log reader for the event log with Handle: " + pstrGuidHandle, TraceLevel.Verbose);
                    mudoEventLogReader.Stop();

                    // Check whether the router thread is running
                    if (mblnThreadExecuting)
                    {
                        // Did not stop - wait for it
                        mareNotifyThreadExit.WaitOne();
                    }

                    // Set the list of events to null
                    mudoEventsAvailableList = null;
                    // Clearing the list lets the next Register or SetThreshold create a fresh
                    // reader and thread.
                    returnValue = true;
                }
            }

            ELMLog.Log("RegisteredEventLog::UnRegister: Exiting the method", TraceLevel.Verbose);
            return returnValue;
        }

        /// <summary>
        /// -1 is the "no threshold" value that UnRegister checks before stopping the reader.
        /// </summary>
        public void ResetThreshold()
        {
            mudoEventLogReader.Threshold = -1;
        }
        #endregion
        /// <summary>
        /// Unlike UnRegister, this stops the reader and router whatever the threshold. Any
        /// exception during shutdown is swallowed so base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (IsDisposed == false)
                {
                    try
                    {
                        // Remove all entries from the registered arms queue
                        StructArmInformation CurrentArmStruct;
                        for (int counter = mudoRegisteredArms.Count - 1; counter >= 0; counter--)
                        {
                            CurrentArmStruct = (StructArmInformation)mudoRegisteredArms[counter];
                            mudoRegisteredArms.Pop(counter);
                        }

                        // Stop the event log reader and the thread
                        // There are no more audit subsystems that need to consume events from this event log
                        // We stop the thread and the event log reader for this event log
                        mblnTheThreadHasBeenRequestedToStop = true;	// Stop the thread
                        mareNotifyMeEventsAvailable.Set(); // Wake the thread up if asleep
                        
                        // Stop the event log reader
                        mudoEventLogReader.Stop();

                        // Check whether the router thread is running
                        if (mblnThreadExecuting == true)
                        {
                            // Did not stop - wait for it
                            mareNotifyThreadExit.WaitOne();
                        }
                        // Set the list of events to null
                        mudoEventsAvailableList = null;
                    }
                    catch {}
                }
            }
            base.Dispose(disposing);
        }

        #region Private methods
        //Constantly monitors the available events, and sends them to their corresponding audit subsystems
        void EventsRouterThread()
        {
            // Runs until the stop flag is set. The flag is checked after each wait, before each
            // batch, after each subsystem and after each entry, so shutdown does not finish the
            // current batch.
            ELMLog.Log("RegisteredEventLog::EventsRouterThread: Entered the method", TraceLevel.Verbose);
            
            // UnRegister and Dispose wait on mareNotifyThreadExit only while this flag is true;
            // Register and SetThreshold set it already before they start this thread.
            mblnThreadExecuting = true;
            try
            {
                // Stop the thread if has been requested to
                while (mblnTheThreadHasBeenRequestedToStop == false)
                {
                    ELMLog.Log("RegisteredEventLog::EventsRouterThread: Will wait until allowed to send events to consumer, and some event log entries are read or the thread is requested to stop", TraceLevel.Verbose);

                    // Initially, wait for events to become available or the thread is requested to stop
                    WaitHandle.WaitAny(mwharEventsAreAvailableOrStopWasRequested);
                    ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been awoken", TraceLevel.Verbose);

                    // Ignore the events if the thread has been requested to stop
                    if (mblnTheThreadHasBeenRequestedToStop == true)
                    {
                        ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been requested to stop.", TraceLevel.Verbose);
                        break;
                    }
                    else
                    {
                        // A single wake-up drains every batch queued, because the auto-reset event
                        // may have been set several times.
                        while (mudoEventsAvailableList.Count > 0)
                        {
                            ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been awoken", TraceLevel.Verbose);

                            // Counts the subsystems that accepted this entry.
                            int intDummyNumberOfAuditSubSystems;		// A dummy variable to hold how many audit subsystems the event log entry was delivered to
                            int intPreviousNumberOfAuditSubsystems;

                            // Take care of the threshold for this router
                            // Get the number of audit subsystems registered
                            intPreviousNumberOfAuditSubsystems = mudoRegisteredArms.Count;

                            // Ignore the events if the thread has been requested to stop
                            if (mblnTheThreadHasBeenRequestedToStop == true)
                            {
                                ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been requested to stop.", TraceLevel.Verbose);
                                break;
                            }

                            { // Braces to allow programmer use to find the end of a big block of code
                                StructArmInformation mudoRegisteredArm;
                                bool mblnInquireResponse;

                                // Get the event log entry
                                TELLENOREventLogEntry[] mudoReadEvents;
                                // Each item in the list is one batch, an array of entries.
                                mudoReadEvents = (TELLENOREventLogEntry[])mudoEventsAvailableList.Pop();

                                // Check whether event log entries have been found and there is at least one subsystem to process events
                                if (mudoRegisteredArms.Count > 0)
                                {
                                    // The reader may leave null slots in a batch; they are
                                    // skipped.
                                    for (int i = 0; i <= mudoReadEvents.GetUpperBound(0); i++)	// Might contain some null elements
                                    {
                                        if (mudoReadEvents[i] != null)
                                        {
                                            if (ELMLog.TraceLogSwitch.Level == TraceLevel.Verbose)
                                            {
                                                ELMLog.Log("RegisteredEventLog::EventsRouterThread: Will process the event log entry: \n " + mudoReadEvents[i].ToString(), TraceLevel.Verbose);
                                            }

                                            // The count is read again for each entry because
                                            // subsystems can register or unregister during a
                                            // batch.
                                            intPreviousNumberOfAuditSubsystems = mudoRegisteredArms.Count; // Get the real number of subsystems

                                            // Add reference to the mudoReadEvents structures
                                            // We add the number of audit subsystems here, because sometimes,
                                            // Audit subsystems might not be interested in this event log entry
                                            // More than this, the reference must be added before starting to read other
                                            // Event Log entries from the Event Log Manager.
                                            mudoReadEvents[i].AddReference(intPreviousNumberOfAuditSubsystems);
                                            // Example: with 3 subsystems, 3 references are added
                                            // first. If 1 accepts, DelReference(2) leaves exactly
                                            // one reference, held by that consumer.
                                            intDummyNumberOfAuditSubSystems = 0;
                                            
                                            for (int cntr = 0; cntr < intPreviousNumberOfAuditSubsystems; cntr++)
                                            {
                                                // An UnRegister on another thread may have removed
                                                // subsystems since the count was taken.
                                                object objRegisteredArm = mudoRegisteredArms[cntr];
                                                if (objRegisteredArm == null)
                                                {
                                                    break;
                                                }
                                                mudoRegisteredArm = (StructArmInformation)objRegisteredArm;

                                                // Check that the required events are approved, and pass the event log entry to the corresponding audit subsystem

                                                if (mudoRegisteredArm.RequiredEvents.IndexOf(string.Concat(";", (mudoReadEvents[i].EventId & 65535), ";")) >= 0 ||
                                                    mudoRegisteredArm.RequiredEvents == "*")
                                                {
                                                    try
                                                    {
                                                        // Runs the subsystem's own code on this thread, so a
                                                        // slow inquirer delays every subsystem on this log.
                                                        mblnInquireResponse = mudoRegisteredArm.EventLogEntryProcessingInquirer(mudoReadEvents[i]);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        ELMLog.Log("RegisteredEventLog::EventsRouterThread: Error while asking the audit subsystem: " + mudoRegisteredArm.AuditSubSystemName + " whether it can process the event log entry. It won't be passed to the audit subsystem. Exception: " + e.ToString(), TraceLevel.Error);
                                                        mblnInquireResponse = false;
                                                    }

                                                    if (mblnInquireResponse == true)
                                                    {
                                                        // Counted before the push, so the reference
                                                        // arithmetic matches every push made.
                                                        intDummyNumberOfAuditSubSystems++;
                                                        // The entry is queued before the notify, so the
                                                        // subsystem finds it as soon as it wakes.
                                                        mudoRegisteredArm.ReturnEventsList.Push(mudoReadEvents[i]);
                                                        mudoRegisteredArm.EventToNotifyArm.Set();
                                                    
                                                        if (ELMLog.TraceLogSwitch.Level == TraceLevel.Verbose)
                                                        {
                                                            ELMLog.Log("RegisteredEventLog::EventsRouterThread: The event log entry: \n " + mudoReadEvents[i].ToString() + "\n has been passed to the audit subsystem: " + mudoRegisteredArm.AuditSubSystemName, TraceLevel.Verbose);
                                                        }
                                                    }
                                                }

                                                // Ignore the events if the thread has been requested to stop
                                                if (mblnTheThreadHasBeenRequestedToStop == true)
                                                {
                                                    ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been requested to stop.", TraceLevel.Verbose);
                                                    break;
                                                }
                                            } // for (int cntr = 0; cntr < intPreviousNumberOfAuditSubsystems; cntr++)

                                            // Remove from the reference count the number of audit subsystems intDummyNumberOfAuditSubsystems will consume
                                            mudoReadEvents[i].DelReference(intPreviousNumberOfAuditSubsystems - intDummyNumberOfAuditSubSystems);

                                            // Ignore the events if the thread has been requested to stop
                                            if (mblnTheThreadHasBeenRequestedToStop == true)
                                            {
                                                ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been requested to stop.", TraceLevel.Verbose);
                                                break;
                                            }
                                        }
                                    } // for (int i = 0; i <= mudoReadEvents.GetUpperBound(0); i++)
                                } // if (mudoRegisteredArms.Count > 0)
                                // Free up all the elements of this TELLENOREventLogEntry []
                                for (int i = 0; i < mudoReadEvents.Length; i++)
                                    mudoReadEvents[i] = null;
                                // Every slot is cleared before the array is freed; the entries
                                // live on only in the subsystems that accepted them.
                                PELNETOMemory.FreeUp (mudoReadEvents);
                                mudoReadEvents = null;
                            }

                            // Ignore the events if the thread has been requested to stop
                            if (mblnTheThreadHasBeenRequestedToStop == true)
                            {
                                ELMLog.Log("RegisteredEventLog::EventsRouterThread: The thread has been requested to stop.", TraceLevel.Verbose);
                                break;
                            }
                        } // while (mudoEventsAvailableList.Count > 0)
                    }
                }
            }
            finally
            {
                // Unlock the object that is going to wait for this thread to stop
                mareNotifyThreadExit.Set();

                // Set the flag to reflect whether the thread is running
                mblnThreadExecuting = false;

                ELMLog.Log("RegisteredEventLog::EventsRouterThread: Exiting the method", TraceLevel.Verbose);
            }
        }
        #endregion
	}
}
