/*
 * Tracks Windows event log readers and logon sessions for the listeners registered with it.
 * Register and SetThresholdRegistration look up a RegisteredEventLog by event log name, ignoring
 * case, and create one when none exists; Unregister and Dispose tear readers down again. A second
 * set of methods keeps a logon ID dictionary, guarded by mLogonIdMutex, that maps lowercased logon
 * IDs to session records: logon events add entries, GetNodeAddress reads them, and
 * GetValidLogonDuration turns one into a session length and removes it. On OS version 5.0 or 5.1 a
 * background thread polls NetSessionEnum about every 100 ms into a sessions dictionary, and
 * IsLogonInSessions matches logon events against it. The stop request, the consumer-sending gate
 * and the registered listener list are static, so every instance shares them.
 */
using System;
using System.Threading;
using System.Collections;
using System.IO;
using Welvatec.LTAuditor.Windows.Auditing.Utilities;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Diagnostics;

namespace LannoVia
{	
	/// <summary>
	/// PELNETOEventLogManager is responsible for reading one or more event logs
	/// </summary>
	public class PELNETOEventLogManager : PELNETODisposableObject
	{	
		#region "Private class data"

        //
        // One reader thread is created fo each event log specified in the configuration file for reading
        // PELNETOEventLogManager keeps an array of RegisteredEventLog instances. Each RegisteredEventLog instance encapsulates
        // an instance of thread and disposes that thread before disposing itself.
        //
        private PELNETOThreadSafeQueue mudoRegisteredEventLogs = new PELNETOThreadSafeQueue();
		
        //
        // Flag to tell the thread to stop
        //
		private static bool mblnStopWasRequested = false;
		
        //
        // Notification that the thread has been requested to shut down
        //
        private static ManualResetEvent mmreTheThreadHasBeenRequestedToStop = new ManualResetEvent(false);
		
        //
        // Timer even to wake up the management thread (consumer thread)
        //
        private AutoResetEvent mareTimerEvent = new AutoResetEvent(false);
        
        //
        // Holds a collection of all registered listeners of EventLog entries
        //
		private static ArrayList malRegisteredArms = new ArrayList();
        
        //
        // Global thread that collects information about sessions
        //
        private Thread mThread = null;

        //
        // Flag to determine if the session thread is running. Will be set to FALSE when the session thread blows 
        // its brains out
        //
        private bool mblnSessionThreadRunning = false;

        //
        // Used to notify the session thread to blow its brains out
        //
        private AutoResetEvent mareSessionThreadExit = new AutoResetEvent(false);

        //
        // FileSystemWatcher to monitor the configuration folder change
        //
        private FileSystemWatcher mfwConfigFolderWatcher = null;

        private PerformanceCounter mCountLogonIds;
        private PerformanceCounter mCountSessions;

        //
        // Can the EventLogManager send events to the consumer
        //
        private static bool mblnCanSendEventsToConsumer = true;

        //
        // Used to notify all readers that the evenlog watchers can resume sending the events to the respective consumers
        //
        private static ManualResetEvent mmreEventsCanBeSentToConsumerNotification = new ManualResetEvent(true);

        //
        // The dictionary that holds Sessions. This dictionary is updated by the SessionThread
        //
        PELNETOFixedLengthHashObjectDictionary mudoSessionsDictionary = new PELNETOFixedLengthHashObjectDictionary(5000);

        //
        // The dictionary that holds Logon Id's that are mapped to a user, node and login time from the Logon event
        // When the logoff event is processed, this dictionary entries are checked to determine if the user, node are same.
        //
        PELNETOFixedLengthHashObjectDictionary mudoLogonIdDictionary = new PELNETOFixedLengthHashObjectDictionary(5000);
        //
        // This mutex ensures that the sessions dictionary instance is locked when an entry is added.
        // No point is using the synchronized dictionary instance since we need to deal with Count and Remove etc
        // These are compound operations (that is we don't simply call Add() or Remove() but involve iterating thru the collection, obtaining counts etc
        // It is best to manage this compound operations with our own mutex
        //
        Mutex mSessionMutex = new Mutex();

        //
        // This mutex ensures that the LoginID dictionary instance is locked when an entry is added.
        // No point is using the synchronized dictionary instance since we need to deal with Count and Remove etc
        // These are compound operations (that is we don't simply call Add() or Remove() but involve iterating thru the collection, obtaining counts etc
        // It is best to manage this compound operations with our own mutex
        //
        Mutex mLogonIdMutex = new Mutex();

        /// <summary>
        /// Counter indexes handed to PELNETOPerformanceCounters.UpdateCounterValue whenever a
        /// dictionary size changes. They are protected, so a derived class can set them; this class
        /// only reads them and starts them at -1.
        /// </summary>
        protected int mCountLogonIdsIndex = -1;
        protected int mCountSessionsIndex = -1;
        /// <summary>
        /// Static, so the machine name passed to the most recently constructed instance, or the
        /// last value set through MachineNameToReadLog, applies to every instance.
        /// </summary>
        private static string mstrMachineNameToReadLog = string.Empty;
        /// <summary>
        /// Backs the static MaxPendingEventLogEntriesForAnArm property; this class reads it only
        /// through that property.
        /// </summary>
        private static int mintMaxPendingEventLogEntriesForAnArm = 25000;
        /// <summary>
        /// The three -1 values stay in place until the matching static properties are assigned.
        /// </summary>
        private static int mintReaderThreadSleepIntervalInMilliseconds = -1;
        private static int mintReaderThreadWhileLoopSleepIntervalInMilliseconds = -1;
        private static int mintFSAFileWatcherInternalBufferSize = -1;
        /// <summary>
        /// Written only by AddLocalLogon for logon type 2, so this holds the user and domain of the
        /// most recent such logon, or empty strings if none was seen.
        /// </summary>
        private string mstrCurrentlyLoggedOnUser = string.Empty;
        private string mstrCurrentlyLoggonOnUserDomain = string.Empty;
		#endregion

		#region "Constructor"


        /// <summary>
        /// Reads the event logs of the local machine.
        /// </summary>
        public PELNETOEventLogManager() : this(".")
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public PELNETOEventLogManager(string pstrMachineName)
        {
            // This assigns a static field, so it also changes the machine name seen by every other
            // instance.
            mstrMachineNameToReadLog = pstrMachineName;
            // Takes the parent of the executable's directory and appends "\Config". For example,
            // "C:\Prog\Bin" becomes "C:\Prog\Config". If the directory contains no separator,
            // LastIndexOf returns -1 and Substring throws ArgumentOutOfRangeException out of the
            // constructor.
            string strConfigPath = Path.GetDirectoryName(Application.ExecutablePath);
            strConfigPath = strConfigPath.Substring(0, strConfigPath.LastIndexOf(Path.DirectorySeparatorChar, strConfigPath.Length - 1)) + "\\Config";

            //
            // Launch the Session Information thread only if the operating system is Win2K or WinXP
            //
            if (DoesOSVersionRequireSessionThread())
            {
                ELMLog.Log("PELNETOEventLogManager::PELNETOEventLogManager: Will create and launch the Session Information Thread", TraceLevel.Verbose);

                // IsBackground is left at its default of false, so this thread keeps the process
                // alive until Dispose sets the stop flag and the loop ends.
                mThread = new Thread(new ThreadStart(SessionInformationThread));
                mThread.Name = "ELM Session Information Thread";
                mThread.Start();
            }
            ELMLog.Log("PELNETOEventLogManager::PELNETOEventLogManager: Exiting the method", TraceLevel.Verbose);
        }


        /// <summary>
        /// Returns true only for OS version 5.0 or 5.1. The ServerOSVersion app setting overrides
        /// the real version: "W2K" maps to 5.0, "WXP" to 5.1 and "W3K" to 5.2. Any other value,
        /// including a missing setting (Get returns null, which falls to default), uses
        /// Environment.OSVersion. For example, "W3K" gives 5.2 and so false, and an unset key on a
        /// 6.x system gives false.
        /// </summary>
        private bool DoesOSVersionRequireSessionThread()
        {
            Version osVersion;
            string serverOSVersion = string.Empty;

            serverOSVersion = System.Configuration.ConfigurationManager.AppSettings.Get("ServerOSVersion");

            switch (serverOSVersion)
            {
                case "W2K":
                    osVersion = new System.Version(5, 0);
                    break;
                case "WXP":
                    osVersion = new System.Version(5, 1);
                    break;
                case "W3K":
                    osVersion = new System.Version(5, 2);
                    break;
                default:
                    osVersion = System.Environment.OSVersion.Version;
                    break;
            }

            // Any major version other than 5 returns false, whatever the minor version is.
            if (osVersion.Major == 5)
            {
                switch (osVersion.Minor)
                {
                    case 0:
                        return true;
                    case 1:
                        return true;
                    default:
                        return false;
                }
            }
            else
            {
                return false;
            }

        }
        #endregion
        #region "Dispose methods"

        /// <summary>
        /// Class destructor
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed check makes a second Dispose call skip the shutdown steps and go
            // straight to the base call.
            if (disposing && !this.IsDisposed)
            {
                ELMLog.Log("PELNETOEventLogManager::Dispose: Entered the method", TraceLevel.Verbose);
                // The flag and the ManualResetEvent are both static. Setting them stops this
                // instance's session thread and also signals every reader that received
                // mmreTheThreadHasBeenRequestedToStop through Register.
                mblnStopWasRequested = true;
                mmreTheThreadHasBeenRequestedToStop.Set();

                //
                // We are trying to stop .. free the list
                //
                malRegisteredArms.Clear();

                try
                {
                    RegisteredEventLog oRegisteredEventLog = null;
                    // The loop walks backwards so that Pop(intIndex) only shifts entries that have
                    // already been visited. Each reader is disposed, which also disposes its
                    // thread, before it is removed from the queue.
                    for (int intIndex = mudoRegisteredEventLogs.Count - 1; intIndex >= 0; intIndex--)
                    {
                        oRegisteredEventLog = (RegisteredEventLog)mudoRegisteredEventLogs[intIndex];
                        oRegisteredEventLog.Dispose();
                        mudoRegisteredEventLogs.Pop(intIndex);
                    }

                    // Wakes the session thread from its 100 ms timed wait so that it sees the stop
                    // flag without waiting for the timeout.
                    mareTimerEvent.Set();

                    
                    // Only waits when the session thread has marked itself running. If the OS
                    // check skipped the thread, the flag stays false and Dispose goes on without
                    // blocking. The event waited on is the one the thread sets just before it
                    // exits.
                    if (mblnSessionThreadRunning)
                    {
                        ELMLog.Log("PELNETOEventLogManager::Dispose: Will wait for the session information thread to stop", TraceLevel.Verbose);
                        mareSessionThreadExit.WaitOne();
                        ELMLog.Log("PELNETOEventLogManager::Dispose: The session information thread has stopped. Resuming the Dispose operation", TraceLevel.Verbose);
                    }
                }
                catch (Exception exc)
                {
                    // A failure while disposing a reader stops the loop. Readers not yet visited
                    // stay in the queue, and the session-thread wait is skipped.
                    ELMLog.Log("PELNETOEventLogManager::Dispose: Error while disposing the EventLogManager. Exception: " + exc.ToString(), TraceLevel.Error);
                }

                ELMLog.Log("PELNETOEventLogManager::Dispose: Exiting the method", TraceLevel.Verbose);
            }

            // Runs on every call, including repeated ones, so the base class sees each Dispose.
            base.Dispose(disposing);


        }


		#endregion
		
		#region "Public properties"
        /// <summary>
        /// Static gate that StopSendingEventsToConsumers and StartSendingEventsToConsumers toggle;
        /// it is shared by all instances and readers.
        /// </summary>
        internal static bool CanSendEventsToConsumer
        {
            get
            {
                return mblnCanSendEventsToConsumer;
            }
        }
        /// <summary>
        /// Paired with CanSendEventsToConsumer. It is reset while sending is stopped and set while
        /// sending is allowed, so readers can block on it instead of polling the flag.
        /// </summary>
        internal static ManualResetEvent EventsCanBeSentToConsumerNotification
        {
            get
            {
                return mmreEventsCanBeSentToConsumerNotification;
            }
        }

        /// <summary>
        /// Holds an empty string until AddLocalLogon sees an interactive logon (type 2).
        /// </summary>
        public string CurrentlyLoggedOnUser
        {
            get
            {
                return mstrCurrentlyLoggedOnUser;
            }
        }

        public string CurrentlyLoggedOnUserDomain
        {
            get
            {
                return mstrCurrentlyLoggonOnUserDomain;
            }
        }

        /// <summary>
        /// These static properties only store values; this class does not read them back.
        /// </summary>
        public static int MaxPendingEventLogEntriesForAnArm
        {
            get
            {
                return mintMaxPendingEventLogEntriesForAnArm;
            }
            set
            {
                mintMaxPendingEventLogEntriesForAnArm = value;
            }
        }

        public static int ReaderThreadSleepIntervalInMilliseconds
        {
            get
            {
                return mintReaderThreadSleepIntervalInMilliseconds;
            }
            set
            {
                mintReaderThreadSleepIntervalInMilliseconds = value;
            }
        }

        public static int ReaderThreadWhileLoopSleepIntervalInMilliseconds
        {
            get
            {
                return mintReaderThreadWhileLoopSleepIntervalInMilliseconds;
            }
            set
            {
                mintReaderThreadWhileLoopSleepIntervalInMilliseconds = value;
            }
        }

        public static int FSAFileWatcherInternalBufferSize
        {
            get
            {
                return mintFSAFileWatcherInternalBufferSize;
            }
            set
            {
                mintFSAFileWatcherInternalBufferSize = value;
            }
        }

        public static string MachineNameToReadLog
        {
            get
            {
                return mstrMachineNameToReadLog;
            }
            set
            {
                mstrMachineNameToReadLog = value;
            }
        }

		#endregion
		
		#region "Public methods"
        /// <summary>
        /// Set a threshold value for the entries in this event log.
        /// </summary>
        /// <param name="pstrEventLogName">Event Log Name</param>
        /// <param name="pintThreshold">Threshold value</param>
        public bool SetThresholdRegistration(string pstrEventLogName, int pintThreshold)
        {
            // Looks up a reader by name, ignoring case. If none exists, a new RegisteredEventLog
            // is pushed into the queue before SetThreshold runs, so it stays registered even when
            // SetThreshold returns false. The result is whatever SetThreshold reports.
            RegisteredEventLog oRegisteredEventLog = null;
            bool blnEventLogExists = false;

            ELMLog.Log("PELNETOEventLogManager::SetThresholdRegistration: Entered the method to set a threshold of " + pintThreshold.ToString() + " to the event log: " + pstrEventLogName, TraceLevel.Verbose);

            //
            // check if this event log has a RegisteredEventLog instance
            //
            for (int intIndex = 0; intIndex < mudoRegisteredEventLogs.Count; intIndex++)
            {
                oRegisteredEventLog = (RegisteredEventLog)mudoRegisteredEventLogs[intIndex];
                // Both names are upper-cased so the match ignores case. If pstrEventLogName is
                // null and the queue is not empty, this throws NullReferenceException.
                if (oRegisteredEventLog.EventLogName.ToUpper() == pstrEventLogName.ToUpper())
                {
                    blnEventLogExists = true;
                    ELMLog.Log("PELNETOEventLogManager::SetThresholdRegistration: An active event log reader was found for the event log: " + pstrEventLogName, TraceLevel.Verbose);
                    break;
                }
            }
            //
            // RegisteredEventLog does not exist for this event log
            //
            if (!blnEventLogExists)
            {
                ELMLog.Log("PELNETOEventLogManager::SetThresholdRegistration: No active event log reader exists for the event log: " + pstrEventLogName + ". Will create one", TraceLevel.Verbose);
                oRegisteredEventLog = new RegisteredEventLog();
                mudoRegisteredEventLogs.Push(oRegisteredEventLog);
            }

            if (oRegisteredEventLog.SetThreshold(pstrEventLogName, pintThreshold))
            {
                ELMLog.Log("PELNETOEventLogManager::SetThresholdRegistration: The threshold of " + pintThreshold.ToString() + " was successfully assigned to the event log: " + pstrEventLogName + ". Exiting the method", TraceLevel.Verbose);
                return true;
            }
            else
            {
                ELMLog.Log("PELNETOEventLogManager::SetThresholdRegistration: The threshold of " + pintThreshold.ToString() + " could not be assigned to the event log: " + pstrEventLogName + ". Exiting the method", TraceLevel.Verbose);
                return false;
            }
        }

        /// <summary>
        /// Works in two stages. It first adds the listener to the static malRegisteredArms list
        /// unless the same reference is already there. It then finds or creates the reader for the
        /// log, matched by name ignoring case, and delegates to that reader's Register. The handle
        /// string that reader returns is what Unregister expects later.
        /// </summary>
        public string Register(IEventLogAudit pEventLogAudit, string pstrEventLogName, string pstrRequiredEvents, PELNETOThreadSafeLinkListEx pudoReturnEventsList, AutoResetEvent pareNotifyEvent, EventLogEntryProcessingInquirerDelegate eventLogEntryProcessingInquirer, BLPConfig.TELLENORLogSend pudoLogSend = null)
        {
            string strReturnValue;
            RegisteredEventLog oRegisteredEventLog = null;
            bool blnEventLogExists = false;

            ELMLog.Log("PELNETOEventLogManager::Register: Entered the method to register the events: " + pstrRequiredEvents + " from the event log: " + pstrEventLogName, TraceLevel.Verbose);

            // The listener check compares references, so two distinct objects are both added even
            // if they represent the same subsystem.
            foreach (IEventLogAudit iArm in malRegisteredArms)
            {
                if (iArm == pEventLogAudit)
                {
                    blnEventLogExists = true;
                    break;
                }
            }

            if (!blnEventLogExists)
            {
                malRegisteredArms.Add(pEventLogAudit);
            }

            // The flag is reused for the second search, so it has to be cleared after the listener
            // check.
            blnEventLogExists = false;
            //
            // check if this event log has a RegisteredEventLog instance
            //
            for (int intIndex = 0; intIndex < mudoRegisteredEventLogs.Count; intIndex++)
            {
                oRegisteredEventLog = (RegisteredEventLog)mudoRegisteredEventLogs[intIndex];
                if (oRegisteredEventLog.EventLogName.ToUpper() == pstrEventLogName.ToUpper())
                {
                    ELMLog.Log("PELNETOEventLogManager::Register: An active event log reader was found for the event log: " + pstrEventLogName, TraceLevel.Verbose);
                    blnEventLogExists = true;
                    break;
                }
            }
            //
            // RegisteredEventLog does not exist for this event log
            //
            if (!blnEventLogExists)
            {
                ELMLog.Log("PELNETOEventLogManager::Register: An active event log reader for the event log: " + pstrEventLogName + " was not found. A new one will be created", TraceLevel.Verbose);
                oRegisteredEventLog = new RegisteredEventLog();
                mudoRegisteredEventLogs.Push(oRegisteredEventLog);
            }

            // Each reader receives the same static stop event, which lets one Set in Dispose
            // signal all readers together.
            strReturnValue = oRegisteredEventLog.Register(pEventLogAudit.AuditSubSystemName, pstrEventLogName, pstrRequiredEvents, pudoReturnEventsList, pareNotifyEvent, eventLogEntryProcessingInquirer, mmreTheThreadHasBeenRequestedToStop,
                pudoLogSend == null ? -1 : Convert.ToInt64(pudoLogSend.RecordIndex)); // a new reader goes on after the checkpointed record
            ELMLog.Log("PELNETOEventLogManager::Register: Exiting the method", TraceLevel.Verbose);
            return strReturnValue;
        }

        /// <summary>
        /// Only the first reader whose name matches (ignoring case) is asked to unregister the
        /// handle. The reader is removed from the queue only when its UnRegister returns true. The
        /// result is false when no reader matches or when the reader refuses the handle.
        /// </summary>
        public bool Unregister(string strHandle, string pstrEventLogName)
        {
            RegisteredEventLog oRegisteredEventLog = null;
            bool blnReturnValue = false;
            
            ELMLog.Log("PELNETOEventLogManager::Unregister: Entered the method to unregister the event log: " + pstrEventLogName, TraceLevel.Verbose);
            for (int intIndex = 0; intIndex < mudoRegisteredEventLogs.Count; intIndex++)
            {
                oRegisteredEventLog = (RegisteredEventLog)mudoRegisteredEventLogs[intIndex];
                if (oRegisteredEventLog.EventLogName.ToUpper() == pstrEventLogName.ToUpper())
                {
                    ELMLog.Log("PELNETOEventLogManager::Unregister: The event log: " + pstrEventLogName + " was found in the collection of RegisteredEventLog. Will unregister it", TraceLevel.Verbose);
                    blnReturnValue = oRegisteredEventLog.UnRegister(strHandle);
                    if (blnReturnValue)
                    {
                        // The loop breaks right after Pop, so indexes shifted by the removal are
                        // never read.
                        mudoRegisteredEventLogs.Pop(intIndex);
                        ELMLog.Log("PELNETOEventLogManager::Unregister: The event log: " + pstrEventLogName + " was unregistered successfully", TraceLevel.Verbose);
                    }
                    break;
                }
            }

            ELMLog.Log("PELNETOEventLogManager::Unregister: Exiting the method", TraceLevel.Verbose);
            return blnReturnValue;
        }

        /// <summary>
        /// The arm called to reset the threshold there was an overflow for in the last interval and a reset is requested now that its upto the specified for limit
        /// </summary>
        public void ResetThreshold(string pstrEventLogName)
        {
            // Does nothing beyond logging when no reader matches the name. Otherwise the first
            // match, ignoring case, has its threshold reset.
            RegisteredEventLog oRegisteredEventLog = null;

            ELMLog.Log("PELNETOEventLogManager::ResetThreshold: Entered the method to reset the threshold of the event log: " + pstrEventLogName, TraceLevel.Verbose);
            for (int intIndex = 0; intIndex < mudoRegisteredEventLogs.Count; intIndex++)
            {
                oRegisteredEventLog = (RegisteredEventLog)mudoRegisteredEventLogs[intIndex];
                if (oRegisteredEventLog.EventLogName.ToUpper() == pstrEventLogName.ToUpper())
                {
                    ELMLog.Log("PELNETOEventLogManager::ResetThreshold: The event log: " + pstrEventLogName + " was found in the collection of RegisteredEventLog. Will reset the threshold", TraceLevel.Verbose);
                    oRegisteredEventLog.ResetThreshold();
                    break;
                }
            }

            ELMLog.Log("PELNETOEventLogManager::Unregister: Exiting the method", TraceLevel.Verbose);
        }

        public static void StopSendingEventsToConsumers()
        {
            // The early return makes repeated calls cheap and logs the change only once.
            if (mblnCanSendEventsToConsumer == false) //Already stopped
            {
                return;
            }

            ELMLog.Log("PELNETOEventManager::StopSendingEventsToConsumers: Will stop sending event log entries to the consumers", TraceLevel.Verbose);

            // The flag is cleared before the event is reset, so a reader that checks the flag
            // first already sees "stopped" before waiters start to block.
            mblnCanSendEventsToConsumer = false;
            mmreEventsCanBeSentToConsumerNotification.Reset();
        }

        public static void StartSendingEventsToConsumers()
        {
            if (mblnCanSendEventsToConsumer == true) //Already running
            {
                return; //Dont do anything
            }

            ELMLog.Log("PELNETOEventManager::StartSendingEventsToConsumers: Will start sending event log entries to the consumers", TraceLevel.Verbose);
            // The flag is set before the event is released, so readers woken by Set see
            // CanSendEventsToConsumer as true.
            mblnCanSendEventsToConsumer = true;
            mmreEventsCanBeSentToConsumerNotification.Set();
        }
        /// <summary>
        /// API used by the SAMARM to search for the Node address given a valid LogonId
        /// </summary>
        public string GetNodeAddress(string pstrLogonId)
        {
            // Returns the node address stored for the logon ID, using the lowercased ID as the
            // key. The result is an empty string when the ID is unknown or the lookup throws.
            // Unlike GetValidLogonDuration, this method leaves the entry in place.
            WindowsSessionInfo oWindowsSessionInfo;
            string strNodeAddress = string.Empty;
            string strThreadId = Thread.CurrentThread.ManagedThreadId.ToString();

            ELMLog.Log("PELNETOEventLogManager::GetNodeAddress: Entered the method to process the logon ID: " + pstrLogonId + " from thread: " + strThreadId, TraceLevel.Verbose);

            // The mutex is acquired before the try block, so the finally block only releases a
            // mutex this thread actually holds.
            mLogonIdMutex.WaitOne();

            try
            {
                if (mudoLogonIdDictionary.Contains(pstrLogonId.ToLower()))              //We got the user session information stored
                {
                    ELMLog.Log("PELNETOEventLogManager::GetNodeAddress: The session information for the logon ID: " + pstrLogonId + " was found and will be returned to the thread: " + strThreadId, TraceLevel.Verbose);
                    oWindowsSessionInfo = (WindowsSessionInfo)mudoLogonIdDictionary[pstrLogonId.ToLower()];
                    strNodeAddress = oWindowsSessionInfo.NodeAddress;
                }

                return strNodeAddress;
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::GetNodeAddress: Error while processing the logon ID: " + pstrLogonId + " from thread: " + strThreadId + ". Exception: " + exc.ToString(), TraceLevel.Error);
                return string.Empty;
            }
            finally
            {
                mLogonIdMutex.ReleaseMutex();
                ELMLog.Log("PELNETOEventLogManager::GetNodeAddress: Exiting the method for the logon ID: " + pstrLogonId + " from thread: " + strThreadId, TraceLevel.Verbose);
            }

        }

        /// <summary>
        /// Local logons record this machine's name as the node address.
        /// </summary>
        public void AddLocalLogon(string pstrUserName, string pstrLogonId, DateTime pdtLogonTime, int intLogonType, string pstrDomain)
        {
            AddLocalLogon(pstrUserName, pstrLogonId, pdtLogonTime, intLogonType, pstrDomain, System.Environment.MachineName);
        }

        /// <summary>
        /// Builds the record outside the lock. An exception at that stage, such as a null
        /// pstrLogonId on ToLower, returns before the mutex is taken. The dictionary update then
        /// runs under mLogonIdMutex. Interactive logons (type 2) also overwrite the currently
        /// logged-on user and domain, so the latest one wins.
        /// </summary>
        public void AddLocalLogon(string pstrUserName, string pstrLogonId, DateTime pdtLogonTime, int intLogonType, string pstrDomain, string pstrNodeAddress)
        {
            //
            // Add the local logon to the LogonID dictionary.
            //
            WindowsSessionInfo oWindowsSessionInfo = new WindowsSessionInfo();

            try
            {
                ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: Entered the method to add UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + ", DateTime: " + pdtLogonTime.ToString(), TraceLevel.Verbose);
                
                if (intLogonType == 2) //INteractive logon
                {
                    mstrCurrentlyLoggedOnUser = pstrUserName;
                    mstrCurrentlyLoggonOnUserDomain = pstrDomain;
                }

                oWindowsSessionInfo.UserName = pstrUserName;
                oWindowsSessionInfo.NodeAddress = pstrNodeAddress;
                oWindowsSessionInfo.LogonId = pstrLogonId.ToLower();
                oWindowsSessionInfo.SessionDateTime = pdtLogonTime;
                oWindowsSessionInfo.Hit = true;

                //WE do not add this session information to the session dictionary since we already know this is a local logon!
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: Error while trying to enter the critical section to add UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + ", DateTime: " + pdtLogonTime.ToString() + ". Exception: " + exc.ToString(), TraceLevel.Error);
                return;
            }

            mLogonIdMutex.WaitOne();

            try
            {
                // Removing the old entry first makes the new record replace any earlier one stored
                // under the same lowercased logon ID.
                if (mudoLogonIdDictionary.Contains(pstrLogonId.ToLower()))
                {
                    ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: The session information for the logon ID: " + pstrLogonId + " was found and will be removed to add the new information", TraceLevel.Verbose);
                    mudoLogonIdDictionary.Remove(pstrLogonId.ToLower());
                }

                mudoLogonIdDictionary.Add(pstrLogonId.ToLower(), oWindowsSessionInfo);

                // The logon ID counter is updated with the count after the add, while the mutex is
                // still held, so the value matches the dictionary.
                PELNETOPerformanceCounters.UpdateCounterValue(mCountLogonIdsIndex, mudoLogonIdDictionary.Count, false);
                ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: Total Logon Ids : " + mudoLogonIdDictionary.Count.ToString(), TraceLevel.Verbose);
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: Error while in the method. Exception: " + exc.ToString(), TraceLevel.Error);
            }
            finally
            {
                mLogonIdMutex.ReleaseMutex();
                ELMLog.Log("PELNETOEventLogManager::AddLocalLogon: Exiting the method", TraceLevel.Verbose);
            }

        }

        /// <summary>
        /// Same flow as AddLocalLogon, but the node address comes from the caller and the
        /// current-user fields are left unchanged.
        /// </summary>
        public void AddNetworkLogon(string pstrUserName, string pstrLogonId, DateTime pdtLogonTime, string pstrNodeAddress)
        {
            //
            // Add the network logon to the LogonID dictionary.
            //

            WindowsSessionInfo oWindowsSessionInfo = new WindowsSessionInfo();

            ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: Entered the method to add UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + ", DateTime: " + pdtLogonTime.ToString() + ", NodeAddress: " + pstrNodeAddress, TraceLevel.Verbose);


            try
            {
                oWindowsSessionInfo.UserName = pstrUserName;
                oWindowsSessionInfo.NodeAddress = pstrNodeAddress;
                oWindowsSessionInfo.LogonId = pstrLogonId.ToLower();
                oWindowsSessionInfo.SessionDateTime = pdtLogonTime;
                oWindowsSessionInfo.Hit = true;
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: Error while trying to enter the critical section to add UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + ", DateTime: " + pdtLogonTime.ToString() + ", NodeAddress: " + pstrNodeAddress + ". Exception: " + exc.ToString(), TraceLevel.Error);
                return;
            }

            mLogonIdMutex.WaitOne();

            try
            {
                // A repeated logon ID replaces the earlier record, mirroring AddLocalLogon.
                if (mudoLogonIdDictionary.Contains(pstrLogonId.ToLower()))
                {
                    ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: The session information for the logon ID: " + pstrLogonId + " was found and will be removed to add the new information", TraceLevel.Verbose);
                    mudoLogonIdDictionary.Remove(pstrLogonId.ToLower());
                }

                mudoLogonIdDictionary.Add(pstrLogonId.ToLower(), oWindowsSessionInfo);


                //Update the perfmon counters
                PELNETOPerformanceCounters.UpdateCounterValue(mCountLogonIdsIndex, mudoLogonIdDictionary.Count, false);

                ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: Total Logon Ids: " + mudoLogonIdDictionary.Count.ToString(), TraceLevel.Verbose);
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: Error while in the method. Exception: " + exc.ToString(), TraceLevel.Error);
            }
            finally
            {
                mLogonIdMutex.ReleaseMutex();
                ELMLog.Log("PELNETOEventLogManager::AddNetworkLogon: Exiting the method", TraceLevel.Verbose);
            }
        }

        /// <summary>
        /// Returns the whole seconds between the stored logon time and pdtLogoffTime, and removes
        /// the entry, so a second call for the same ID returns 0. It returns 0 when the ID is
        /// unknown and -1 when an exception occurs. All work happens under mLogonIdMutex.
        /// </summary>
        public int GetValidLogonDuration(string pstrLogonId, DateTime pdtLogoffTime)
        {
            int intReturnVal = -1;
            WindowsSessionInfo oWindowsSessionInfo = null;
            
            ELMLog.Log("PELNETOEventLogManager::GetValidLogonDuration: Entered the method with LogonID: " + pstrLogonId + ", DateTime: " + pdtLogoffTime.ToString(), TraceLevel.Verbose);

            mLogonIdMutex.WaitOne();
            try
            {
                if (mudoLogonIdDictionary.Contains(pstrLogonId.ToLower()))              //We got the user session information stored
                {
                    ELMLog.Log("PELNETOEventLogManager::GetValidLogonDuration: The session information for the logon ID: " + pstrLogonId + " was found", TraceLevel.Verbose);
                    oWindowsSessionInfo = (WindowsSessionInfo)mudoLogonIdDictionary[pstrLogonId.ToLower()];

                    TimeSpan tsSessionLength = pdtLogoffTime.Subtract(oWindowsSessionInfo.SessionDateTime);
                    // TimeSpan components share one sign, so the sum stays consistent. For
                    // example, a logon at 10:00:00 and a logoff at 11:02:05.400 give 0*86400 +
                    // 1*3600 + 2*60 + 5 + 400/1000, and integer division makes the last term 0,
                    // for 3725. A logoff 5 seconds before the logon gives -5.
                    intReturnVal = tsSessionLength.Days * 86400 + tsSessionLength.Hours * 3600 + tsSessionLength.Minutes * 60 + tsSessionLength.Seconds + (tsSessionLength.Milliseconds / 1000);
                    // Removing the entry here ends the session's life in the logon ID dictionary,
                    // and the counter below reflects the smaller count.
                    mudoLogonIdDictionary.Remove(pstrLogonId.ToLower());

                    //Update the perfmon counters
                    PELNETOPerformanceCounters.UpdateCounterValue(mCountLogonIdsIndex, mudoLogonIdDictionary.Count, false);
                }
                else
                {
                    intReturnVal = 0;
                    ELMLog.Log("PELNETOEventLogManager::GetValidLogonDuration: The session information for the logon ID: " + pstrLogonId + " was not found.", TraceLevel.Verbose);
                }

                return intReturnVal;
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::GetValidLogonDuration: Error while getting valid logon duration. Exception: " + exc.ToString(), TraceLevel.Error);
                return -1;
            }
            finally
            {
                mLogonIdMutex.ReleaseMutex();
                ELMLog.Log("PELNETOEventLogManager::GetValidLogonDuration: Exiting the method", TraceLevel.Verbose);
            }

        }

        /// <summary>
        /// Determines the existence of the logon in the sessions dictionary.
        /// </summary>
        public bool IsLogonInSessions(string pstrUserName, string pstrLogonId, DateTime pdtLogonTime)
        {
            // Takes mSessionMutex, then mLogonIdMutex inside it. Any new code that needs both
            // locks should take them in this same order. When a polled session matches the user
            // and time (within ±1 second), the same WindowsSessionInfo object is also stored under
            // the lowercased logon ID, and true is returned. The method returns false when nothing
            // matches or when anything throws, including the Add.
            mSessionMutex.WaitOne();

            try
            {
                string strDictionaryKey = FindSessionDictionaryKey(pstrUserName, pdtLogonTime);

                if (strDictionaryKey != string.Empty)
                {
                    WindowsSessionInfo oWindowsSessionInfo = (WindowsSessionInfo)mudoSessionsDictionary[strDictionaryKey];

                    mLogonIdMutex.WaitOne();
                    try
                    {
                        // This stores a reference to the session record, not a copy, so the
                        // sessions dictionary and the logon ID dictionary share one object.
                        mudoLogonIdDictionary.Add(pstrLogonId.ToLower(), oWindowsSessionInfo);
                        PELNETOPerformanceCounters.UpdateCounterValue(mCountLogonIdsIndex, mudoLogonIdDictionary.Count, false);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        mLogonIdMutex.ReleaseMutex();
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                mSessionMutex.ReleaseMutex();
            }

        }

        /// <summary>
        /// To find the session dictionary entry, will try the time passed, time+1 second and time -1 second
        /// This is done due to the 1 second variation noticed between the latest events and session dictionary entries
        /// </summary>
        private string FindSessionDictionaryKey(string pstrUserName, DateTime pdtLogonTime)
        {
            // Keys are the upper-cased user name followed by the UTC time rendered by
            // DateTime.ToString() in the current culture. This must match the key format
            // GetSessions uses. The default format stops at whole seconds, so the lookup works at
            // one-second resolution. Callers must already hold mSessionMutex. A null user name
            // throws, and IsLogonInSessions catches that.
            string strKey = pstrUserName.ToUpper() + pdtLogonTime.ToUniversalTime().ToString();

            if (mudoSessionsDictionary.Contains(strKey))
            {
                return strKey;
            }
            else //try with + 1 seconds
            {
                // For a logon at 09:15:30 UTC, the keys are tried in this order: 09:15:30, then
                // 09:15:31, then 09:15:29. The first key found is returned.
                strKey = pstrUserName.ToUpper() + (pdtLogonTime.ToUniversalTime().AddSeconds(1)).ToString();
                if (mudoSessionsDictionary.Contains(strKey))
                {
                    return strKey;
                }
                else //try with -1 seconds
                {
                    strKey = pstrUserName.ToUpper() + (pdtLogonTime.ToUniversalTime().AddSeconds(-1)).ToString();
                    if (mudoSessionsDictionary.Contains(strKey))
                    {
                        return strKey;
                    }
                    else
                    {
                        // An empty string means no match. IsLogonInSessions treats it as "not in
                        // sessions".
                        return string.Empty;
                    }
                }
            }        
        }

        /// <summary>
        /// Adds the entry to the logon dictionary
        /// </summary>
        public bool IsValidLogon(string pstrUserName, string pstrLogonId, DateTime pdtLogonTime, string pstrNodeIp)
        {
            // Stores or replaces the record for the lowercased logon ID using the caller's node
            // IP, under mLogonIdMutex. The name suggests a check, but no validation happens here;
            // the method only updates the logon ID dictionary and the counter.
            WindowsSessionInfo oWindowsSessionInfo;
            bool blnReturnValue;

            ELMLog.Log("PELNETOEventLogManager::IsValidLogon: Entered the method with UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + " ,DateTime: " + pdtLogonTime.ToString() + ", NodeIP: " + pstrNodeIp, TraceLevel.Verbose);

            oWindowsSessionInfo = new WindowsSessionInfo();


            mLogonIdMutex.WaitOne();
            try
            {
                // A logon ID already present is removed first, so the new record replaces it.
                if (mudoLogonIdDictionary.Contains(pstrLogonId.ToLower()))              //We have already got an entry
                {
                    mudoLogonIdDictionary.Remove(pstrLogonId.ToLower());
                }

                oWindowsSessionInfo.UserName = pstrUserName;
                oWindowsSessionInfo.NodeAddress = pstrNodeIp;
                oWindowsSessionInfo.LogonId = pstrLogonId.ToLower();
                oWindowsSessionInfo.SessionDateTime = pdtLogonTime;
                oWindowsSessionInfo.Hit = true;
                mudoLogonIdDictionary.Add(pstrLogonId.ToLower(), oWindowsSessionInfo);      //Add this entry in the mudoLogonIdDictionary dictionary

                PELNETOPerformanceCounters.UpdateCounterValue(mCountLogonIdsIndex, mudoLogonIdDictionary.Count, false);

                blnReturnValue = true;
            }
            catch (Exception exc)
            {
                ELMLog.Log("PELNETOEventLogManager::IsValidLogon: Error: " + exc.ToString(), TraceLevel.Verbose);

                blnReturnValue = true;
            }
            finally
            {
                mLogonIdMutex.ReleaseMutex();
                ELMLog.Log("PELNETOEventLogManager::IsValidLogon: Exiting the method with UserName: " + pstrUserName + ", LogonID: " + pstrLogonId + " ,DateTime: " + pdtLogonTime.ToString() + ", NodeIP: " + pstrNodeIp, TraceLevel.Verbose);
            }

            return blnReturnValue;

        }
		#endregion

		#region "Private methods"

		/// <summary>
		/// Body of the session polling thread. Each pass waits up to 100 ms on mareTimerEvent, then
		/// refreshes mudoSessionsDictionary from NetSessionEnum while holding mSessionMutex.
		/// Exceptions are logged and the loop carries on. When the stop flag is seen, the thread
		/// sets mareSessionThreadExit, which Dispose waits on.
		/// </summary>
		private void SessionInformationThread()
		{
            PELNETOThreadSafeQueue udoTempSessionQueue = new PELNETOThreadSafeQueue();

            ELMLog.Log("PELNETOEventLogManager::SessionInformationThread: Entered the method", TraceLevel.Verbose);
            
            PELNETOPerformanceCounters.ReportThreadID("Session Information", Thread.CurrentThread.ManagedThreadId);
            
            // The flag is set from inside the thread, so Dispose only waits once this line has
            // run.
            mblnSessionThreadRunning = true;

            while (!mblnStopWasRequested)
            {
                if (mblnStopWasRequested)
                {
                    break;
                }
                //
                // Sleep 100mS if the thread had not been requested to stop 
                //
                mareTimerEvent.WaitOne(100, false);
                // Checking again after the wait means a stop signalled during the sleep skips the
                // next enumeration instead of taking the lock.
                if (mblnStopWasRequested)
                {
                    break;
                }

                // Holding mSessionMutex across GetSessions keeps IsLogonInSessions from reading
                // the dictionary while entries are being added.
                mSessionMutex.WaitOne();

                try
                {
                    PELNETOEventLogManager.WindowsSession.GetSessions(mudoSessionsDictionary);
                    PELNETOPerformanceCounters.UpdateCounterValue(mCountSessionsIndex, mudoSessionsDictionary.Count, false);
                }
                catch (Exception exc)
                {
                    ELMLog.Log("PELNETOEventLogManager::SessionInformationThread: Error while in the method. Exception: " + exc.ToString(), TraceLevel.Error);
                }
                finally
                {
                    mSessionMutex.ReleaseMutex();
                }

            }

            // The exit event is set before the flag is cleared; Dispose wakes on the event.
            mareSessionThreadExit.Set();
            mblnSessionThreadRunning = false;
            ELMLog.Log("PELNETOEventLogManager::SessionInformationThread: Exiting the method", TraceLevel.Verbose);

		}

		#endregion

        /// <summary>
        /// Wraps the native NetSessionEnum call at level 1 and converts its results into
        /// WindowsSessionInfo entries in the sessions dictionary.
        /// </summary>
        private class WindowsSession
        {
            /// <summary>
            /// The field order and types must match the native level-1 session structure, because
            /// Marshal.PtrToStructure copies the fields in sequence. Dispose only clears the
            /// managed copy's fields; the native buffer is freed separately by NetApiBufferFree.
            /// </summary>
            public struct SESSION_INFO_1 : IDisposable
            {
                [MarshalAs(UnmanagedType.LPWStr)]
                public string sesi1_cname;  // client computer name
                [MarshalAs(UnmanagedType.LPWStr)]
                public string sesi1_username;    //u name
                public int sesi1_num_opens;     // num open files
                public int sesi1_time;      // total elapsed time
                public int sesi1_idle_time; // idle time
                public int sesi1_user_flags;    //station flags

                public void Dispose()
                {
                    sesi1_cname = null;
                    sesi1_username = null;
                    sesi1_num_opens = 0;
                    sesi1_time = 0;
                    sesi1_idle_time = 0;
                    sesi1_user_flags = 0;
                }
            }

            /// <summary>
            /// With CharSet.Auto the Unicode entry point is used on NT-based Windows, which matches
            /// the LPWStr string fields in SESSION_INFO_1.
            /// </summary>
            [DllImport("netapi32", CharSet = CharSet.Auto)]
            private static extern int NetSessionEnum(
            string servername,
            string UncClientName,
            string username,
            [In]
            [MarshalAs(UnmanagedType.U4)]
            int level,
            [Out]
            out IntPtr bufptr,
            [In]
            [MarshalAs(UnmanagedType.U4)]
            int prefmaxlen,
            [Out]
            [MarshalAs(UnmanagedType.U4)]
            out int entriesread,
            [Out]
            [MarshalAs(UnmanagedType.U4)]
            out int totalentries,
            [In, Out]
            [MarshalAs(UnmanagedType.U4)]
            ref int resume_handle);

            /// <summary>
            /// Frees the buffer that NetSessionEnum allocated; GetSessions calls it once per batch.
            /// </summary>
            [DllImport("netapi32", CharSet = CharSet.Auto)]
            private static extern int NetApiBufferFree(IntPtr lpBuffer);

            /// <summary>
            /// Adds to the given dictionary every current session that started within the last
            /// minute and is not already stored within ±1 second. The local server is queried with
            /// MaxPreferredLength -1, which asks for all data in one buffer. The loop repeats while
            /// the resume handle (Descriptor) is non-zero and the last call returned entries.
            /// Entries are only added here and never removed.
            /// </summary>
            public static void GetSessions(PELNETOFixedLengthHashObjectDictionary pudoSessionDictionary)
            {
                string UncServerName = string.Empty;
                string UncClientName = string.Empty;
                string Qualifier = string.Empty;

                int Level = 1;

                IntPtr PtrToStuffArray;
                int MaxPreferredLength = -1;
                int EntriesRead;
                int TotalEntries;
                int Descriptor = 0;
                int structSize;

                DateTime logonTime;
                WindowsSessionInfo oWindowsSessionInfo;

                Type MyType = typeof(SESSION_INFO_1);

                ELMLog.Log("WindowSession::GetSessions: Entered the method", TraceLevel.Verbose);
                
                do
                {
                    // Captured before the native call, so all entries in one batch compute their
                    // logon time from the same base.
                    DateTime dtNow = DateTime.Now;

                    NetSessionEnum(UncServerName, UncClientName, Qualifier,
                        Level, out PtrToStuffArray, MaxPreferredLength,
                        out EntriesRead, out TotalEntries, ref Descriptor);

                    // The item address is the buffer start plus i times the managed size of
                    // SESSION_INFO_1, so this size must equal the native record size.
                    structSize = Marshal.SizeOf(MyType);
                    for (int i = 0; i < EntriesRead; i++)
                    {
                        // The address is computed through ToInt64, which holds a 32-bit and a
                        // 64-bit pointer alike.
                        IntPtr ItemPtr = new IntPtr(PtrToStuffArray.ToInt64() + i * structSize);

                        using (WindowsSession.SESSION_INFO_1 sessionInfo =
                            (WindowsSession.SESSION_INFO_1)Marshal.PtrToStructure(ItemPtr, MyType))
                        {
                            // sesi1_time is the number of seconds the session has existed, so the
                            // logon time is now minus that. For example, dtNow = 12:00:00 and
                            // sesi1_time = 30 give a logon time of 11:59:30.
                            logonTime = dtNow.AddSeconds(0 - sessionInfo.sesi1_time);
                            string strUserName = sessionInfo.sesi1_username.ToUpper();

                            //Don't add any sessions that started more than a min ago!
                            DateTime dtNow1 = System.DateTime.Now;
                            // Only sessions whose computed logon time is within the last minute
                            // are kept. In the example, 11:59:30 is after 11:59:0x, so it is
                            // added; a session with sesi1_time = 90 would be skipped.
                            if (dtNow1.AddMinutes(-1) < logonTime)
                            {
                                // The exact, +1 s and -1 s checks mirror FindSessionDictionaryKey.
                                // A session seen on consecutive polls, where "now minus elapsed
                                // seconds" drifts by a second, is therefore stored only once.
                                if (!pudoSessionDictionary.Contains(strUserName + logonTime.ToUniversalTime().ToString()))
                                {
                                    if (!pudoSessionDictionary.Contains(strUserName + (logonTime.AddSeconds(1).ToUniversalTime().ToString())))
                                    {
                                        if (!pudoSessionDictionary.Contains(strUserName + (logonTime.AddSeconds(-1).ToUniversalTime().ToString())))
                                        {
                                            oWindowsSessionInfo = new WindowsSessionInfo();

                                            oWindowsSessionInfo.UserName = strUserName;
                                            oWindowsSessionInfo.NodeAddress = sessionInfo.sesi1_cname;
                                            oWindowsSessionInfo.SessionDateTime = logonTime;
                                            // The key pairs the upper-cased user name with the UTC
                                            // time string, for example "USER1" followed by the
                                            // rendered 11:59:30 UTC time.
                                            oWindowsSessionInfo.OpenFiles = sessionInfo.sesi1_num_opens;
                                            // store user name (always uppercase) and logon date and time
                                            pudoSessionDictionary.Add(strUserName + logonTime.ToUniversalTime().ToString(), oWindowsSessionInfo);

                                            ELMLog.Log("GetSessions:: Added Session : Total Sessions in dictionary: " + pudoSessionDictionary.Count.ToString() + " " + oWindowsSessionInfo.UserName + logonTime.ToString(), TraceLevel.Verbose);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The buffer is released after each batch, before the resume check decides
                    // whether to call NetSessionEnum again.
                    NetApiBufferFree(PtrToStuffArray);
                }
                while (Descriptor != 0 && EntriesRead > 0);

                ELMLog.Log("WindowSession::GetSessions: Exiting the method", TraceLevel.Verbose);

            }

        }

        /// <summary>
        /// Session record shared by both dictionaries. GetSessions fills UserName, NodeAddress,
        /// SessionDateTime and OpenFiles. The logon paths fill LogonId and set Hit to true. Because
        /// IsLogonInSessions stores the same object under two keys, changes made through one
        /// dictionary are visible through the other.
        /// </summary>
        private class WindowsSessionInfo : PELNETODisposableObject
        {
            public string UserName;
            public string NodeAddress;
            public DateTime SessionDateTime;
            public string LogonId;
            public bool Hit;
            public int OpenFiles;
            public int LogonCount;
            /// <summary>
            /// Disposal clears only the reference fields; the value fields keep their last values.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && !IsDisposed)
                {
                    UserName = null;
                    NodeAddress = null;
                    LogonId = null;
                }

                base.Dispose(disposing);
            }
        }

    }

}
