using System;

namespace LannoVia
{
	/// <summary>
	/// The archive (.evt) members of PELNETOEventLogAccess. They are reached only by the archive
	/// paths of PELNETOEventLogReader, which nothing starts; they come with the NAS service (the .evt
	/// reader), and until then say so.
	/// </summary>
	public partial class PELNETOEventLogAccess
	{
		private const string NOT_YET = "Event log archives (.evt) come with the NAS service's event log reader.";

		public long EventLogCurrentSize
		{
			get { throw new NotSupportedException(NOT_YET); }
		}

		public long EventLogMaxSize
		{
			get { throw new NotSupportedException(NOT_YET); }
		}

		public bool OpenBackup(string pstrEvtFilePath)
		{
			throw new NotSupportedException(NOT_YET);
		}

		public bool BackupAndClear(string pstrEvtFilePath)
		{
			throw new NotSupportedException(NOT_YET);
		}
	}
}
