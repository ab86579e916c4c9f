using System;
using System.Diagnostics;

namespace LannoVia
{
	/// <summary>
	/// Reads the entries of one event log by record number, over System.Diagnostics.EventLog (on
	/// Mono, its local event log store: there every entry's Index is its record number, 1 upwards, in
	/// the order of Entries).
	/// </summary>
	public partial class PELNETOEventLogAccess
	{
		#region private variables
		private EventLog mudoEventLog = null;
		private string mstrLogName = string.Empty;
		private string mstrMachineName = ".";
		private bool mblnGetMessage = false;
		#endregion

		#region public properties
		public string LogName
		{
			get { return mstrLogName; }
			set { mstrLogName = value; }
		}

		public string MachineName
		{
			get { return mstrMachineName; }
			set { mstrMachineName = value; }
		}

		/// <summary>
		/// Set to true to fill the Message of the entries read.
		/// </summary>
		public bool IsGetMessage
		{
			get { return mblnGetMessage; }
			set { mblnGetMessage = value; }
		}
		#endregion

		#region public methods
		/// <summary>
		/// Opens the log LogName; false if it does not exist or cannot be opened.
		/// </summary>
		public bool Open()
		{
			try
			{
				Close();
				if (!EventLog.Exists(mstrLogName, mstrMachineName))
					return false;
				mudoEventLog = new EventLog(mstrLogName, mstrMachineName);
				return true;
			}
			catch
			{
				mudoEventLog = null;
				return false;
			}
		}

		public bool IsOpen()
		{
			return mudoEventLog != null || mudoBackupEntries != null;
		}

		public bool Close()
		{
			try
			{
				if (mudoEventLog != null)
					mudoEventLog.Close();
			}
			catch
			{
			}
			mudoEventLog = null;
			mudoBackupEntries = null;
			return true;
		}

		/// <summary>
		/// The record number of the oldest entry, 0 when the log is empty.
		/// </summary>
		public long GetOldestRecordNumber()
		{
			if (mudoBackupEntries != null)
				return mudoBackupEntries.Length == 0 ? 0 : mudoBackupEntries[0].RecordNumber;
			EventLogEntryCollection udoEntries = mudoEventLog.Entries;
			return udoEntries.Count == 0 ? 0 : udoEntries[0].Index;
		}

		/// <summary>
		/// The record number of the newest entry, 0 when the log is empty.
		/// </summary>
		public long GetNewestRecordNumber()
		{
			if (mudoBackupEntries != null)
				return mudoBackupEntries.Length == 0 ? 0 : mudoBackupEntries[mudoBackupEntries.Length - 1].RecordNumber;
			EventLogEntryCollection udoEntries = mudoEventLog.Entries;
			return udoEntries.Count == 0 ? 0 : udoEntries[udoEntries.Count - 1].Index;
		}

		/// <summary>
		/// Reads the entries with record numbers plngFromRecord to plngToRecord (both included) that
		/// the log holds. plngLastIndex is set to the index of the last filled slot of the returned
		/// array (its length - 1), -1 when none was read.
		/// </summary>
		public TELLENOREventLogEntry[] ReadEventLogRecords(long plngFromRecord, long plngToRecord, ref long plngLastIndex)
		{
			plngLastIndex = -1;
			if (mudoBackupEntries != null)
			{
				TELLENOREventLogEntry[] ludoInRange = Array.FindAll(mudoBackupEntries, e => e.RecordNumber >= plngFromRecord && e.RecordNumber <= plngToRecord);
				plngLastIndex = ludoInRange.Length - 1;
				return ludoInRange;
			}
			EventLogEntryCollection udoEntries = mudoEventLog.Entries;
			int intCount = udoEntries.Count;
			TELLENOREventLogEntry[] ludoRead = new TELLENOREventLogEntry[Math.Max(0, plngToRecord - plngFromRecord + 1)];
			if (intCount > 0)
			{
				long lngOldest = udoEntries[0].Index;
				for (long lngRecord = Math.Max(plngFromRecord, lngOldest); lngRecord <= plngToRecord && lngRecord - lngOldest < intCount; lngRecord++)
				{
					EventLogEntry udoEntry = udoEntries[(int)(lngRecord - lngOldest)];
					if (udoEntry.Index == lngRecord)
						ludoRead[++plngLastIndex] = ToEventLogEntry(udoEntry);
				}
			}
			Array.Resize(ref ludoRead, (int)(plngLastIndex + 1));
			return ludoRead;
		}
		#endregion

		#region private methods
		private TELLENOREventLogEntry ToEventLogEntry(EventLogEntry pudoEntry)
		{
			TELLENOREventLogEntry udoEntry = new TELLENOREventLogEntry();
			udoEntry.LogName = mstrLogName;
			udoEntry.RecordNumber = pudoEntry.Index;
			udoEntry.TimeGenerated = pudoEntry.TimeGenerated;
			udoEntry.TimeWritten = pudoEntry.TimeWritten;
			// The event id is the low word of the instance id, as the event viewer shows it.
			udoEntry.EventId = (int)(pudoEntry.InstanceId & 0xFFFF);
			udoEntry.ReplacementStrings = pudoEntry.ReplacementStrings ?? new string[0];
			udoEntry.Source = pudoEntry.Source;
			udoEntry.Category = pudoEntry.Category;
			udoEntry.CategoryNumber = pudoEntry.CategoryNumber;
			udoEntry.UserName = pudoEntry.UserName ?? string.Empty;
			udoEntry.MachineName = pudoEntry.MachineName;
			udoEntry.EntryType = pudoEntry.EntryType;
			udoEntry.Data = pudoEntry.Data;
			if (mblnGetMessage)
				udoEntry.Message = pudoEntry.Message;
			return udoEntry;
		}
		#endregion
	}
}
