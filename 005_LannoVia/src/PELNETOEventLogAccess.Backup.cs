using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace LannoVia
{
	/// <summary>
	/// The archive (.evt) members of PELNETOEventLogAccess. OpenBackup reads a backup event log file,
	/// the Windows legacy event log format (ELF_LOGFILE_HEADER, EVENTLOGRECORD records, ELF_EOF_RECORD),
	/// in managed code; the record-number members then read its records. Sizing and backing up a
	/// live log are reached only by the archive paths of PELNETOEventLogReader, which nothing starts.
	/// </summary>
	public partial class PELNETOEventLogAccess
	{
		private const string NOT_YET = "Sizing and backing up a live event log are not available on this platform.";
		private const int ELF_SIGNATURE = 0x654C664C;      // "LfLe"
		private const int ELF_HEADER_SIZE = 0x30;
		private const int ELF_LOGFILE_HEADER_WRAP = 0x2;
		private const int ELF_EOF_MARK = 0x11111111;

		/// <summary>
		/// The records of the open backup file, oldest first; null while no backup is open.
		/// </summary>
		private TELLENOREventLogEntry[] mudoBackupEntries = null;

		public long EventLogCurrentSize
		{
			get { throw new NotSupportedException(NOT_YET); }
		}

		public long EventLogMaxSize
		{
			get { throw new NotSupportedException(NOT_YET); }
		}

		/// <summary>
		/// Opens a backup event log file (.evt) and reads its records; false if the file cannot be
		/// read or is not in the event log format.
		/// </summary>
		public bool OpenBackup(string pstrEvtFilePath)
		{
			try
			{
				Close();
				mudoBackupEntries = ReadEvtFile(File.ReadAllBytes(pstrEvtFilePath), pstrEvtFilePath);
				return true;
			}
			catch
			{
				mudoBackupEntries = null;
				return false;
			}
		}

		public bool BackupAndClear(string pstrEvtFilePath)
		{
			throw new NotSupportedException(NOT_YET);
		}

		/// <summary>
		/// The records from the header's StartOffset up to the EOF record (or EndOffset). In a log
		/// that wrapped, the records go on from the end of the file at the first byte after the header.
		/// </summary>
		private TELLENOREventLogEntry[] ReadEvtFile(byte[] pbytFile, string pstrEvtFilePath)
		{
			if (pbytFile.Length < ELF_HEADER_SIZE || BitConverter.ToInt32(pbytFile, 0) != ELF_HEADER_SIZE || BitConverter.ToInt32(pbytFile, 4) != ELF_SIGNATURE)
				throw new InvalidDataException(pstrEvtFilePath + " is not an event log file");
			int intOffset = BitConverter.ToInt32(pbytFile, 16);
			int intEnd = BitConverter.ToInt32(pbytFile, 20);
			bool blnWrapped = (BitConverter.ToInt32(pbytFile, 36) & ELF_LOGFILE_HEADER_WRAP) != 0;
			List<TELLENOREventLogEntry> ludoEntries = new List<TELLENOREventLogEntry>();
			int intBytesRead = 0;
			while (intOffset != intEnd && intBytesRead < pbytFile.Length)
			{
				byte[] lbytHead = ReadBytes(pbytFile, intOffset, 8, blnWrapped);
				int intLength = BitConverter.ToInt32(lbytHead, 0);
				if (BitConverter.ToInt32(lbytHead, 4) == ELF_EOF_MARK)
					break;
				if (BitConverter.ToInt32(lbytHead, 4) != ELF_SIGNATURE || intLength < 56)
					throw new InvalidDataException(pstrEvtFilePath + ": no event log record at offset " + intOffset);
				ludoEntries.Add(ToEventLogEntry(ReadBytes(pbytFile, intOffset, intLength, blnWrapped), pstrEvtFilePath));
				intBytesRead += intLength;
				intOffset += intLength;
				if (intOffset >= pbytFile.Length)
					intOffset = intOffset - pbytFile.Length + ELF_HEADER_SIZE;
			}
			return ludoEntries.ToArray();
		}

		/// <summary>
		/// pintCount bytes from pintOffset; in a wrapped log the bytes past the end of the file are
		/// those after the header.
		/// </summary>
		private static byte[] ReadBytes(byte[] pbytFile, int pintOffset, int pintCount, bool pblnWrapped)
		{
			if (!pblnWrapped && pintOffset + pintCount > pbytFile.Length)
				throw new InvalidDataException("event log record past the end of the file");
			byte[] lbytRead = new byte[pintCount];
			for (int i = 0; i < pintCount; i++)
			{
				int intPosition = pintOffset + i;
				lbytRead[i] = pbytFile[intPosition < pbytFile.Length ? intPosition : intPosition - pbytFile.Length + ELF_HEADER_SIZE];
			}
			return lbytRead;
		}

		/// <summary>
		/// One EVENTLOGRECORD: the fixed part, then the source and computer names, the user SID, the
		/// strings and the data at the offsets the record gives.
		/// </summary>
		private TELLENOREventLogEntry ToEventLogEntry(byte[] pbytRecord, string pstrEvtFilePath)
		{
			DateTime dtEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			TELLENOREventLogEntry udoEntry = new TELLENOREventLogEntry();
			udoEntry.LogName = mstrLogName;
			udoEntry.EventLogArchiveFileName = pstrEvtFilePath;
			udoEntry.RecordNumber = BitConverter.ToUInt32(pbytRecord, 8);
			udoEntry.TimeGenerated = dtEpoch.AddSeconds(BitConverter.ToUInt32(pbytRecord, 12)).ToLocalTime();
			udoEntry.TimeWritten = dtEpoch.AddSeconds(BitConverter.ToUInt32(pbytRecord, 16)).ToLocalTime();
			// The event id is the low word of the record's event id, as the event viewer shows it.
			udoEntry.EventId = (int)(BitConverter.ToUInt32(pbytRecord, 20) & 0xFFFF);
			int intEventType = BitConverter.ToUInt16(pbytRecord, 24);
			udoEntry.EntryType = intEventType == 0 ? EventLogEntryType.Information : (EventLogEntryType)intEventType;
			int intNumStrings = BitConverter.ToUInt16(pbytRecord, 26);
			udoEntry.CategoryNumber = BitConverter.ToUInt16(pbytRecord, 28);
			udoEntry.Category = "(" + udoEntry.CategoryNumber + ")";
			int intStringOffset = BitConverter.ToInt32(pbytRecord, 36);
			int intSidLength = BitConverter.ToInt32(pbytRecord, 40);
			int intSidOffset = BitConverter.ToInt32(pbytRecord, 44);
			int intDataLength = BitConverter.ToInt32(pbytRecord, 48);
			int intDataOffset = BitConverter.ToInt32(pbytRecord, 52);

			int intOffset = 56;
			udoEntry.Source = ReadUnicodeString(pbytRecord, ref intOffset);
			udoEntry.MachineName = ReadUnicodeString(pbytRecord, ref intOffset);
			udoEntry.UserSid = intSidLength > 0 ? SidToString(pbytRecord, intSidOffset) : string.Empty;
			string[] lstrStrings = new string[intNumStrings];
			intOffset = intStringOffset;
			for (int i = 0; i < intNumStrings; i++)
				lstrStrings[i] = ReadUnicodeString(pbytRecord, ref intOffset);
			udoEntry.ReplacementStrings = lstrStrings;
			byte[] lbytData = new byte[intDataLength];
			Array.Copy(pbytRecord, intDataOffset, lbytData, 0, intDataLength);
			udoEntry.Data = lbytData;
			return udoEntry;
		}

		/// <summary>
		/// A null-terminated UTF-16 string at pintOffset, which is moved past its terminator.
		/// </summary>
		private static string ReadUnicodeString(byte[] pbytRecord, ref int pintOffset)
		{
			int intEnd = pintOffset;
			while (intEnd + 1 < pbytRecord.Length && (pbytRecord[intEnd] != 0 || pbytRecord[intEnd + 1] != 0))
				intEnd += 2;
			string strValue = Encoding.Unicode.GetString(pbytRecord, pintOffset, intEnd - pintOffset);
			pintOffset = intEnd + 2;
			return strValue;
		}

		/// <summary>
		/// A binary SID as "S-1-5-21-...": revision, sub-authority count, the 48-bit identifier
		/// authority big-endian, the sub-authorities little-endian.
		/// </summary>
		private static string SidToString(byte[] pbytRecord, int pintOffset)
		{
			StringBuilder sbSid = new StringBuilder("S-" + pbytRecord[pintOffset]);
			long lngAuthority = 0;
			for (int i = 2; i < 8; i++)
				lngAuthority = (lngAuthority << 8) | pbytRecord[pintOffset + i];
			sbSid.Append("-" + lngAuthority);
			for (int i = 0; i < pbytRecord[pintOffset + 1]; i++)
				sbSid.Append("-" + BitConverter.ToUInt32(pbytRecord, pintOffset + 8 + 4 * i));
			return sbSid.ToString();
		}
	}
}
