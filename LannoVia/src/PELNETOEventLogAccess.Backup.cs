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
	/// in managed code; the record-number members then read its records. BackupAndClear writes the
	/// open live log in that format and clears it; it and the sizes are reached only by the archive
	/// paths of PELNETOEventLogReader, which nothing starts.
	/// </summary>
	public partial class PELNETOEventLogAccess
	{
		private const int ELF_SIGNATURE = 0x654C664C;      // "LfLe"
		private const int ELF_HEADER_SIZE = 0x30;
		private const int ELF_LOGFILE_HEADER_WRAP = 0x2;
		private const int ELF_EOF_MARK = 0x11111111;
		private const int ELF_EOF_SIZE = 0x28;
		private const int ELF_RECORD_FIXED_SIZE = 56;
		/// <summary>
		/// The largest maximum size Windows allows an event log, in kilobytes.
		/// </summary>
		private const long ELF_MAX_KILOBYTES = 4194240;
		/// <summary>
		/// Record times are seconds since this.
		/// </summary>
		private static readonly DateTime mdtEvtEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// The records of the open backup file, oldest first; null while no backup is open.
		/// </summary>
		private TELLENOREventLogEntry[] mudoBackupEntries = null;

		/// <summary>
		/// The size in bytes of the open log as an event log file: the length of the file
		/// BackupAndClear would write now.
		/// </summary>
		public long EventLogCurrentSize
		{
			get { return WriteEvtFile(mudoEventLog.Entries).Length; }
		}

		/// <summary>
		/// The maximum size in bytes of the open log, at most the largest Windows allows: a store
		/// without a limit (Mono's local store gives long.MaxValue) gets that one, so the caller's
		/// size * threshold stays in range.
		/// </summary>
		public long EventLogMaxSize
		{
			get { return Math.Min(mudoEventLog.MaximumKilobytes, ELF_MAX_KILOBYTES) * 1024; }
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

		/// <summary>
		/// Writes the records of the open log into pstrEvtFilePath as an event log file (.evt), then
		/// clears the log; false if the log is not open or either step fails.
		/// </summary>
		public bool BackupAndClear(string pstrEvtFilePath)
		{
			try
			{
				File.WriteAllBytes(pstrEvtFilePath, WriteEvtFile(mudoEventLog.Entries));
				mudoEventLog.Clear();
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The entries as an event log file, as ReadEvtFile reads it: the header, one EVENTLOGRECORD
		/// per entry (with their record numbers; no user SID, which the entries do not hold), the EOF record.
		/// </summary>
		private static byte[] WriteEvtFile(EventLogEntryCollection pudoEntries)
		{
			MemoryStream udoFile = new MemoryStream();
			BinaryWriter udoWriter = new BinaryWriter(udoFile);
			udoWriter.Write(new byte[ELF_HEADER_SIZE]);
			int intOldest = 0;
			int intNext = 1;
			foreach (EventLogEntry udoEntry in pudoEntries)
			{
				string[] lstrStrings = udoEntry.ReplacementStrings ?? new string[0];
				byte[] lbytNames = Encoding.Unicode.GetBytes(udoEntry.Source + "\0" + udoEntry.MachineName + "\0");
				byte[] lbytStrings = Encoding.Unicode.GetBytes(lstrStrings.Length == 0 ? string.Empty : string.Join("\0", lstrStrings) + "\0");
				byte[] lbytData = udoEntry.Data ?? new byte[0];
				int intStringOffset = ELF_RECORD_FIXED_SIZE + lbytNames.Length;
				int intDataOffset = intStringOffset + lbytStrings.Length;
				// The record is padded to whole DWORDs and ends with its length.
				int intLength = (intDataOffset + lbytData.Length + 4 + 3) & ~3;
				if (intOldest == 0)
					intOldest = udoEntry.Index;
				intNext = udoEntry.Index + 1;
				udoWriter.Write(intLength);
				udoWriter.Write(ELF_SIGNATURE);
				udoWriter.Write(udoEntry.Index);
				udoWriter.Write(ToEvtTime(udoEntry.TimeGenerated));
				udoWriter.Write(ToEvtTime(udoEntry.TimeWritten));
				udoWriter.Write((uint)udoEntry.InstanceId);
				udoWriter.Write((ushort)udoEntry.EntryType);
				udoWriter.Write((ushort)lstrStrings.Length);
				udoWriter.Write((ushort)udoEntry.CategoryNumber);
				udoWriter.Write((ushort)0);				// reserved flags
				udoWriter.Write(0);						// closing record number
				udoWriter.Write(intStringOffset);
				udoWriter.Write(0);						// no user SID: length 0, offset at the strings
				udoWriter.Write(intStringOffset);
				udoWriter.Write(lbytData.Length);
				udoWriter.Write(intDataOffset);
				udoWriter.Write(lbytNames);
				udoWriter.Write(lbytStrings);
				udoWriter.Write(lbytData);
				udoWriter.Write(new byte[intLength - 4 - intDataOffset - lbytData.Length]);
				udoWriter.Write(intLength);
			}
			// The EOF record: its size, the four marks, the first record's and its own offsets, the
			// current and oldest record numbers, its size again.
			int intEnd = (int)udoFile.Position;
			foreach (int intValue in new int[] { ELF_EOF_SIZE, ELF_EOF_MARK, 0x22222222, 0x33333333, 0x44444444, ELF_HEADER_SIZE, intEnd, intNext, intOldest, ELF_EOF_SIZE })
				udoWriter.Write(intValue);
			// The header: size, signature, version 1.1, start and end (EOF record) offsets, current and
			// oldest record numbers, maximum size, flags (none: not dirty, not wrapped), retention.
			int intFileSize = (int)udoFile.Position;
			udoFile.Position = 0;
			foreach (int intValue in new int[] { ELF_HEADER_SIZE, ELF_SIGNATURE, 1, 1, ELF_HEADER_SIZE, intEnd, intNext, intOldest, intFileSize, 0, 0, ELF_HEADER_SIZE })
				udoWriter.Write(intValue);
			return udoFile.ToArray();
		}

		private static uint ToEvtTime(DateTime pdtTime)
		{
			return (uint)(pdtTime.ToUniversalTime() - mdtEvtEpoch).TotalSeconds;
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
				if (BitConverter.ToInt32(lbytHead, 4) != ELF_SIGNATURE || intLength < ELF_RECORD_FIXED_SIZE)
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
			TELLENOREventLogEntry udoEntry = new TELLENOREventLogEntry();
			udoEntry.LogName = mstrLogName;
			udoEntry.EventLogArchiveFileName = pstrEvtFilePath;
			udoEntry.RecordNumber = BitConverter.ToUInt32(pbytRecord, 8);
			udoEntry.TimeGenerated = mdtEvtEpoch.AddSeconds(BitConverter.ToUInt32(pbytRecord, 12)).ToLocalTime();
			udoEntry.TimeWritten = mdtEvtEpoch.AddSeconds(BitConverter.ToUInt32(pbytRecord, 16)).ToLocalTime();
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

			int intOffset = ELF_RECORD_FIXED_SIZE;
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
