using System;
using System.IO;
using System.Security;
using System.IO.IsolatedStorage;

namespace BLPFP
{
	/// <summary>
	/// Turns a received file entry into the record that is forwarded; keeps file name and line
	/// number, and prefixes the line text.
	/// </summary>
	internal class PELNETOConvert
	{
		/// <summary>
		/// Converts the file entry into our proprietary format which will
		/// be exported.
		/// </summary>
		/// <param name="udoFileEntry">The file entry that was received</param>
		public TELLENORAuditedFPRecord Convert(BLPFileManagement.TELLENORFileEntry udoFileEntry)
		{
			TELLENORAuditedFPRecord objAuditedFPRecord = new TELLENORAuditedFPRecord();

			objAuditedFPRecord.FileName = udoFileEntry.FileName;
			objAuditedFPRecord.LineNumber = udoFileEntry.LineNumber;
			// Prefix is local time, then machine name, then "File"; e.g. "<time> HOST File
			// <line>".
			objAuditedFPRecord.LineData = DateTime.Now + " " + Environment.MachineName + " File " + udoFileEntry.LineData;			
			return objAuditedFPRecord;
		}
	}
}
