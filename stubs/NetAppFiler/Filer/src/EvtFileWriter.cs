// NetApp filer stand-in (stubs/NetAppFiler): writes the filer's CIFS audit log as a filer saves it, an .evt file
// in the Windows legacy event log format (ELF_LOGFILE_HEADER, EVENTLOGRECORD records, ELF_EOF_RECORD; written from
// the format's public documentation), one Security record (event 560 object open / 563 object open for delete)
// for each given access.
// Replacement strings are laid out as the Windows 560 object-open event lays them out, at the indexes the
// project's reader takes them from (CynoNia JALTETRANetApp.WriteToFile): [2] object name (path on the volume),
// [7] user, [8] domain, [10] client address, [14] accesses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace NetAppFilerStandIn
{
	/// <summary>One audited access: who opened which object on the volume, from where, with which accesses.</summary>
	public class AuditAccess
	{
		public int EventId = 560;
		public DateTime TimeUtc = DateTime.UtcNow;
		public string User;
		public string Domain;
		public string Sid;
		public string Client;
		public string ObjectPath;
		public string Accesses;
		public bool Success = true;

		/// <summary>Reads "eventid|time|user|domain|sid|client|objectpath|accesses" (time in UTC as
		/// yyyy-MM-dd HH:mm:ss, or "now"; several accesses separated by commas).</summary>
		public static AuditAccess Parse(string line)
		{
			string[] fields = line.Split('|');
			if (fields.Length != 8)
			{
				throw new FormatException("expected eventid|time|user|domain|sid|client|objectpath|accesses: " + line);
			}
			AuditAccess access = new AuditAccess();
			access.EventId = int.Parse(fields[0]);
			if (fields[1] != "now")
			{
				access.TimeUtc = DateTime.ParseExact(fields[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
					DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			}
			access.User = fields[2];
			access.Domain = fields[3];
			access.Sid = fields[4];
			access.Client = fields[5];
			access.ObjectPath = fields[6];
			access.Accesses = fields[7];
			return access;
		}
	}

	public static class EvtFileWriter
	{
		private const int SIGNATURE = 0x654C664C;               // "LfLe"
		private const int HEADER_SIZE = 0x30;
		private const int EOF_RECORD_SIZE = 0x28;
		private const short EVENTLOG_AUDIT_SUCCESS = 0x0008;
		private const short EVENTLOG_AUDIT_FAILURE = 0x0010;
		private const short CATEGORY_OBJECT_ACCESS = 3;

		/// <summary>Writes a new adtlog.&lt;stamp&gt;.evt into the audit log folder (\\127.0.0.1\etc$\log), under a
		/// temporary name first so that a watcher sees only the whole file; returns its path.</summary>
		public static string WriteAuditLog(IList<AuditAccess> accesses)
		{
			Directory.CreateDirectory(FilerSettings.AuditLogFolder);
			string path = Path.Combine(FilerSettings.AuditLogFolder, "adtlog." + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + ".evt");
			string temporary = path + ".tmp";
			File.WriteAllBytes(temporary, Build(FilerSettings.Name, accesses));
			File.Move(temporary, path);
			return path;
		}

		/// <summary>The bytes of an .evt file holding one record per access, numbered from 1.</summary>
		public static byte[] Build(string computerName, IList<AuditAccess> accesses)
		{
			MemoryStream file = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(file);
			writer.Write(new byte[HEADER_SIZE]);
			for (int i = 0; i < accesses.Count; i++)
			{
				writer.Write(Record(i + 1, computerName, accesses[i]));
			}
			int endOffset = (int)file.Position;
			int currentRecordNumber = accesses.Count + 1;
			int oldestRecordNumber = accesses.Count > 0 ? 1 : 0;

			// ELF_EOF_RECORD
			writer.Write(EOF_RECORD_SIZE);
			writer.Write(0x11111111);
			writer.Write(0x22222222);
			writer.Write(0x33333333);
			writer.Write(0x44444444);
			writer.Write(HEADER_SIZE);
			writer.Write(endOffset);
			writer.Write(currentRecordNumber);
			writer.Write(oldestRecordNumber);
			writer.Write(EOF_RECORD_SIZE);

			// ELF_LOGFILE_HEADER: a clean (not dirty, not wrapped) log of MaxSize = the file's size.
			file.Position = 0;
			writer.Write(HEADER_SIZE);
			writer.Write(SIGNATURE);
			writer.Write(1);                    // MajorVersion
			writer.Write(1);                    // MinorVersion
			writer.Write(HEADER_SIZE);          // StartOffset
			writer.Write(endOffset);            // EndOffset: where the EOF record starts
			writer.Write(currentRecordNumber);
			writer.Write(oldestRecordNumber);
			writer.Write((int)file.Length);     // MaxSize
			writer.Write(0);                    // Flags
			writer.Write(0);                    // Retention
			writer.Write(HEADER_SIZE);          // EndHeaderSize
			writer.Flush();
			return file.ToArray();
		}

		/// <summary>One EVENTLOGRECORD: the fixed part, source and computer names, the user SID (DWORD
		/// aligned), the strings, padding to a DWORD and the length again.</summary>
		private static byte[] Record(int recordNumber, string computerName, AuditAccess access)
		{
			byte[] names = Concat(Unicode("Security"), Unicode(computerName));
			int sidOffset = Align(56 + names.Length);
			byte[] sid = SidBytes(access.Sid);
			string[] strings = ReplacementStrings(access);
			MemoryStream stringBytes = new MemoryStream();
			foreach (string s in strings)
			{
				byte[] b = Unicode(s);
				stringBytes.Write(b, 0, b.Length);
			}
			int stringOffset = sidOffset + sid.Length;
			int dataOffset = stringOffset + (int)stringBytes.Length;
			int length = Align(dataOffset) + 4;
			int time = (int)(access.TimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

			MemoryStream record = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(record);
			writer.Write(length);
			writer.Write(SIGNATURE);
			writer.Write(recordNumber);
			writer.Write(time);                 // TimeGenerated
			writer.Write(time);                 // TimeWritten
			writer.Write(access.EventId);
			writer.Write(access.Success ? EVENTLOG_AUDIT_SUCCESS : EVENTLOG_AUDIT_FAILURE);
			writer.Write((short)strings.Length);
			writer.Write(CATEGORY_OBJECT_ACCESS);
			writer.Write((short)0);             // ReservedFlags
			writer.Write(0);                    // ClosingRecordNumber
			writer.Write(stringOffset);
			writer.Write(sid.Length);
			writer.Write(sidOffset);
			writer.Write(0);                    // DataLength
			writer.Write(dataOffset);
			writer.Write(names);
			writer.Write(new byte[sidOffset - 56 - names.Length]);
			writer.Write(sid);
			writer.Write(stringBytes.ToArray());
			writer.Write(new byte[length - 4 - dataOffset]);
			writer.Write(length);
			writer.Flush();
			return record.ToArray();
		}

		/// <summary>The 560/563 object-open strings: object server, object type, object name, handle id,
		/// operation id (two parts), process id, user, domain, logon id, client address, client user,
		/// client domain, client logon id, accesses (one a line, as Windows lists them), privileges,
		/// restricted SID count, access mask.</summary>
		private static string[] ReplacementStrings(AuditAccess access)
		{
			return new string[]
			{
				"Security", "File", access.ObjectPath, "-", "0", "0", "-",
				access.User, access.Domain, "-", access.Client, "-", "-", "-",
				string.Join("\r\n\t\t\t", access.Accesses.Split(',')), "-", "0", "-"
			};
		}

		/// <summary>A string SID "S-1-5-21-..." in binary form: revision, sub-authority count, the 48-bit
		/// identifier authority big-endian, the sub-authorities little-endian.</summary>
		private static byte[] SidBytes(string sid)
		{
			string[] parts = sid.Split('-');
			if (parts.Length < 3 || parts[0] != "S")
			{
				throw new FormatException("not a SID: " + sid);
			}
			MemoryStream bytes = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(bytes);
			writer.Write(byte.Parse(parts[1]));
			writer.Write((byte)(parts.Length - 3));
			long authority = long.Parse(parts[2]);
			for (int shift = 40; shift >= 0; shift -= 8)
			{
				writer.Write((byte)(authority >> shift));
			}
			for (int i = 3; i < parts.Length; i++)
			{
				writer.Write(uint.Parse(parts[i]));
			}
			writer.Flush();
			return bytes.ToArray();
		}

		private static byte[] Unicode(string s)
		{
			return Encoding.Unicode.GetBytes(s + "\0");
		}

		private static byte[] Concat(byte[] a, byte[] b)
		{
			byte[] result = new byte[a.Length + b.Length];
			a.CopyTo(result, 0);
			b.CopyTo(result, a.Length);
			return result;
		}

		private static int Align(int offset)
		{
			return (offset + 3) & ~3;
		}
	}
}
