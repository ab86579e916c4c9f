/*
 * Holds the shared state and helpers for event readers that watch an audit source on a worker
 * thread and pass events and alerts to other code. Subclasses supply the thread body, archiving
 * and per-entry filtering through the abstract members. The base constructor builds the
 * wait-handle array and, for most subsystem names, the available-events list that Register hands
 * to the event log manager. Register and UnregisterEvents pair up through a private list of
 * handles, and StopAudit unregisters, signals stop and then waits for the worker. The remaining
 * helpers map watcher records and operation ids to operation names, and keep per-device flush
 * flags shared by all instances.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Security.Principal;
using BLPNASFilerHelper;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;
using LannoVia;


namespace LorlaZa
{
    public abstract class BaseEvtReader : PELNETODisposableObject, IEventLogAudit
	{
		public abstract bool		IsAlive							{ get; }
		public abstract	void		Start(object pobjStateData);

		public abstract	void		Stop();

		public abstract	void		StartAudit(Object startAuditData);

		public abstract	void		CreateArchive();

		public abstract	bool		EventLogEntryProcessingInquirer(TELLENOREventLogEntry eventLogEntryToProcess);

		public abstract void		Resurrect();

		public PELNETOThreadSafeLinkList AlertsList
		{
			get { return mudoAlertList; }
			set { mudoAlertList = value; }
		}

		public AutoResetEvent AlertsAreReady
		{
			get { return mAlertARE; }
			set { mAlertARE = value; }
		}

		/// <summary>
		/// Defaults to 10000 records; nothing in this class reads it.
		/// </summary>
		public int RecordCountForArchive
		{
			get { return mintRecordCountForArchive; }
			set { mintRecordCountForArchive = value; }
		}

		/// <summary>
		/// Null when the subsystem name was CFSAudit or CFSHelper, because the constructor skips
		/// creating the list for those two names.
		/// </summary>
		public PELNETOThreadSafeLinkList AvailableEventsList
		{
			get { return mudoAvailableEventsList; }
		}

		public string AuditSubSystemName
		{
			get { return mstrAuditSubSystemName; }
		}

		private ArrayList marlRegistrationHandlers = new ArrayList();
		/// <summary>
		/// Static, so each flag for device ids 1 to 5 is shared by every reader instance; use
		/// SetFlushWatcherVariableValue and GetFlushWatcherVariableValue rather than the fields.
		/// </summary>
		protected	static	bool	bFlushWatcherRecords1 = false;
		protected	static	bool	bFlushWatcherRecords2 = false;
		protected	static	bool	bFlushWatcherRecords3 = false;
		protected	static	bool	bFlushWatcherRecords4 = false;
		protected	static	bool	bFlushWatcherRecords5 = false;
		protected	static AutoResetEvent		autrstFlushWatcherRecords	= new AutoResetEvent(false);
		private int mintRecordCountForArchive = 10000;
		protected AutoResetEvent mareNotifyAvailableEvents = new AutoResetEvent(false);
		/// <summary>
		/// Manual reset, so once the worker sets it, it stays signalled and any later WaitOne in
		/// StopAudit returns at once.
		/// </summary>
		protected ManualResetEvent mArmEngineHasStopped = new ManualResetEvent(false);
		protected ManualResetEvent mArmEngineHasBeenRequestedToStop = new ManualResetEvent(false);
		public	NASSettings			mudoCFSSettings;
		protected	bool				mblnArmEngineHasBeenRequestedToStopped = false;
		protected	WaitHandle[]		EventLogEntryAvailableOrStopRequested;
		protected string mstrAuditSubSystemName = String.Empty;
		protected AutoResetEvent mareNotifyTimeUp = new AutoResetEvent(false);
		protected Thread		 mThread;
		protected	PELNETOThreadSafeLinkListEx		mudoAvailableEventsList;
		protected	PELNETOThreadSafeLinkList		mudoAlertList;
		protected	AutoResetEvent		mAlertARE;

		public	Hashtable							mhshMachineIDList;
		/// <summary>
		/// Not assigned in this class; Register and UnregisterEvents dereference it, so a subclass
		/// must set it before calling either.
		/// </summary>
		protected	PELNETOEventLogManager	mudoEventLogManager;
		

		public BaseEvtReader(string auditSubSystemName)
		{
			// Order matters to anyone waiting on this array: with WaitHandle.WaitAny, index 0
			// means events are available, 1 means stop was requested and 2 means time is up.
			EventLogEntryAvailableOrStopRequested = new WaitHandle[] { mareNotifyAvailableEvents, mArmEngineHasBeenRequestedToStop, mareNotifyTimeUp };
			mstrAuditSubSystemName = auditSubSystemName;
			// The list is built with mareNotifyAvailableEvents, tying the list to slot 0 of the
			// wait array.
			if (auditSubSystemName != "CFSAudit" && auditSubSystemName != "CFSHelper")
			{
				mudoAvailableEventsList = new PELNETOThreadSafeLinkListEx(mstrAuditSubSystemName, mareNotifyAvailableEvents);
			}
		}

		/// <summary>
		/// Passes false, following the dispose pattern in which a finalizer does not touch other
		/// managed objects.
		/// </summary>
		~BaseEvtReader()
		{
			Dispose(false);
		}

		/// <summary>
		/// Turns a change kind plus detail into an operation name. For example, Created with File
		/// gives "NewFile", and Deleted with Folder gives "FolderDeletion". Move and MoveFolder are
		/// never produced here.
		/// </summary>
		protected string GetOperation(TELLENORWatcherRecord udoWatcherRecord)
		{
			switch (udoWatcherRecord.Change)
			{
				case WelneBex.NASEnumChange.Created:
				{
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.File)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.NewFile);
					}
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Folder)
					{	
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.NewFolder);
					}
					break;
				}
				case WelneBex.NASEnumChange.Deleted:
				{
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.File)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.FileDeletion);
					}
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Folder)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.FolderDeletion);
					}
					break;
				}
				case WelneBex.NASEnumChange.Renamed:
				{
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.File)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.Renaming);
					}
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Folder)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.FolderRenaming);
					}
					break;
				}
				case WelneBex.NASEnumChange.ContentChanged:
				{
					// A LastWriteTime change and a Size change both count as Modification.
					if ((udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.LastWriteTime) ||
						(udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Size))
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.Modification);
					}
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Security)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.SecurityFileOrSecurityFolder);
					}
					if (udoWatcherRecord.ChangeDetails == WelneBex.NASEnumChangeDetails.Attributes)
					{
						return Enum.GetName(typeof(WelneBex.NASEnumOperation), WelneBex.NASEnumOperation.AttributeChange);
					}
					break;
				}
			}
			// Any change and detail pair not matched above, such as Renamed with Security, ends
			// here with an empty string.
			return String.Empty;
		}

		/// <summary>
		/// Reverse of GetOperationName. Enum.Parse throws on a null, empty or unknown name, so the
		/// String.Empty from GetOperation cannot be passed in.
		/// </summary>
		protected int GetOperationId(string strAction)
		{
			// Trim lets a padded name such as " NewFile " parse.
			WelneBex.NASEnumOperation enmNASEnumOperation = (WelneBex.NASEnumOperation)
				Enum.Parse(typeof(WelneBex.NASEnumOperation), strAction.Trim());
			switch (enmNASEnumOperation)
			{
				case WelneBex.NASEnumOperation.Move:
				{
					return (int)WelneBex.NASEnumOperation.Move;
				}
				case WelneBex.NASEnumOperation.MoveFolder:
				{
					return (int)WelneBex.NASEnumOperation.MoveFolder;
				}
				case WelneBex.NASEnumOperation.NewFile:
				{
					return (int)WelneBex.NASEnumOperation.NewFile;
				}
				case WelneBex.NASEnumOperation.FileDeletion:
				{
					return (int)WelneBex.NASEnumOperation.FileDeletion;
				}
				case WelneBex.NASEnumOperation.Renaming:
				{
					return (int)WelneBex.NASEnumOperation.Renaming;
				}
				case WelneBex.NASEnumOperation.Modification:
				{
					return (int)WelneBex.NASEnumOperation.Modification;
				}
				case WelneBex.NASEnumOperation.NewFolder:
				{
					return (int)WelneBex.NASEnumOperation.NewFolder;
				}
				case WelneBex.NASEnumOperation.FolderDeletion:
				{
					return (int)WelneBex.NASEnumOperation.FolderDeletion;
				}
				case WelneBex.NASEnumOperation.FolderRenaming:
				{
					return (int)WelneBex.NASEnumOperation.FolderRenaming;
				}
				case WelneBex.NASEnumOperation.SecurityFileOrSecurityFolder:
				{
					return (int)WelneBex.NASEnumOperation.SecurityFileOrSecurityFolder;
				}
				case WelneBex.NASEnumOperation.AttributeChange:
				{
					return (int)WelneBex.NASEnumOperation.AttributeChange;
				}
			}
			// Reached by names that parse but are not listed in the switch.
			return 0;
		}

		/// <summary>
		/// Matches the id against each listed operation cast to long. For example,
		/// (long)NASEnumOperation.Renaming returns "Renaming", and an unlisted id returns an empty
		/// string.
		/// </summary>
		protected string GetOperationName(long plngOperationID)
		{
			switch (plngOperationID)
			{
				case (long)WelneBex.NASEnumOperation.Move:
				{
					return WelneBex.NASEnumOperation.Move.ToString();
				}
				case (long)WelneBex.NASEnumOperation.MoveFolder:
				{
					return WelneBex.NASEnumOperation.MoveFolder.ToString();
				}
				case (long)WelneBex.NASEnumOperation.NewFile:
				{
					return WelneBex.NASEnumOperation.NewFile.ToString();
				}
				case (long)WelneBex.NASEnumOperation.FileDeletion:
				{
					return WelneBex.NASEnumOperation.FileDeletion.ToString();
				}
				case (long)WelneBex.NASEnumOperation.Renaming:
				{
					return WelneBex.NASEnumOperation.Renaming.ToString();
				}
				case (long)WelneBex.NASEnumOperation.Modification:
				{
					return WelneBex.NASEnumOperation.Modification.ToString();
				}
				case (long)WelneBex.NASEnumOperation.NewFolder:
				{
					return WelneBex.NASEnumOperation.NewFolder.ToString();
				}
				case (long)WelneBex.NASEnumOperation.FolderDeletion:
				{
					return WelneBex.NASEnumOperation.FolderDeletion.ToString();
				}
				case (long)WelneBex.NASEnumOperation.FolderRenaming:
				{
					return WelneBex.NASEnumOperation.FolderRenaming.ToString();
				}
				case (long)WelneBex.NASEnumOperation.SecurityFileOrSecurityFolder:
				{
					return WelneBex.NASEnumOperation.SecurityFileOrSecurityFolder.ToString();
				}
				case (long)WelneBex.NASEnumOperation.AttributeChange:
				{
					return WelneBex.NASEnumOperation.AttributeChange.ToString();
				}
			}
			return String.Empty;
		}


		/// <summary>
		/// Only device ids 1 to 5 have a flag; any other id is ignored.
		/// </summary>
		protected	void	SetFlushWatcherVariableValue(int	intDeviceId,bool	blValue)
		{
			switch(intDeviceId)
			{
				case(1):
				{
					bFlushWatcherRecords1 = blValue;
				}break;
				case(2):
				{
					bFlushWatcherRecords2 = blValue;
				}break;
				case(3):
				{
					bFlushWatcherRecords3 = blValue;
				}break;
				case(4):
				{
					bFlushWatcherRecords4 = blValue;
				}break;
				case(5):
				{
					bFlushWatcherRecords5 = blValue;
				}break;
			}
		}
		/// <summary>
		/// Returns false for any device id outside 1 to 5.
		/// </summary>
		protected	bool	GetFlushWatcherVariableValue(int	intDeviceId)
		{
			bool	blValue = false;
			switch(intDeviceId)
			{
				case(1):
				{
					blValue = bFlushWatcherRecords1;
				}break;
				case(2):
				{
					blValue = bFlushWatcherRecords2;
				}break;
				case(3):
				{
					blValue = bFlushWatcherRecords3;
				}break;
				case(4):
				{
					blValue = bFlushWatcherRecords4;
				}break;
				case(5):
				{
					blValue = bFlushWatcherRecords5;
				}break;
			}
			return blValue;
		}

		public virtual void UnregisterEvents()
		{
			// Passes back the handle string and log name that Register stored, so each
			// registration is undone against the same log.
			foreach (RegistrationHandle udoRegistrationHandle in marlRegistrationHandlers)
			{
				mudoEventLogManager.Unregister(udoRegistrationHandle.strHandleString, udoRegistrationHandle.EventLogToMonitor);
			}
		}

		public virtual void StopAudit()
		{
			// Unregistering first stops the manager from feeding more entries before the worker is
			// told to stop.
			UnregisterEvents();

			mblnArmEngineHasBeenRequestedToStopped = true;
			mArmEngineHasBeenRequestedToStop.Set();
			mudoAvailableEventsList.Stop();
			// Waits with no timeout, so this returns only after the worker sets
			// mArmEngineHasStopped; if the thread was never started or has already ended, there is
			// no wait.
			if (mThread != null)
			{
				if (mThread.IsAlive)
				{
					mArmEngineHasStopped.WaitOne();
				}
			}
		}

		protected void Register(string		pstrEventLogToMonitor,
			string		pstrEventsToMonitor)
		{
			RegistrationHandle	udoRegistrationHandle = new RegistrationHandle();

			// Gives the manager the events list, its notify event and
			// EventLogEntryProcessingInquirer as a delegate, so the subclass's filter decides
			// which entries are processed. The returned string is kept for UnregisterEvents.
			udoRegistrationHandle.strHandleString = mudoEventLogManager.Register(this, pstrEventLogToMonitor, pstrEventsToMonitor,
				mudoAvailableEventsList, mareNotifyAvailableEvents,
				new	EventLogEntryProcessingInquirerDelegate(EventLogEntryProcessingInquirer));

			udoRegistrationHandle.EventLogToMonitor = pstrEventLogToMonitor;
			marlRegistrationHandlers.Add(udoRegistrationHandle);

		}

		/// <summary>
		/// Pairs the handle string returned by the manager with the name of the log it was
		/// registered for.
		/// </summary>
		private struct RegistrationHandle
		{
			public string strHandleString;
			public string EventLogToMonitor;
		}
	}

	public class NASMachineDetails
	{
		public	int		intIndividualSettingsId;
		public	StreamWriter mswFilerDataWriter;
		public int Cntr;
	}
}
