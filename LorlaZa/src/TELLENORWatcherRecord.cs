/*
 * Carries one file-system change as a mutable record: when it happened, the path, the kind of
 * change and its detail, plus a flag for whether it has already been used.
 * BaseEvtReader.GetOperation reads Change and ChangeDetails to name the operation.
 */
using System;
using WelneBex;

namespace LorlaZa
{
	public class TELLENORWatcherRecord
	{
		private DateTime mdatDateTime;
		private string	mstrNewFileName;
		private string	mstrFullPath;
		private	NASEnumChange	menmChange;
		private	NASEnumChangeDetails	menmChangeDetails;
		private	bool	mblnAlreadyUsed;

		public TELLENORWatcherRecord()
		{ }

		/// <summary>
		/// strFileName and strMilliseconds are not stored, so NewFileName stays null until it is
		/// set through its property.
		/// </summary>
		public TELLENORWatcherRecord(DateTime datDateTime, string strFileName, string strFullPath, 
			NASEnumChange enmChange, NASEnumChangeDetails enmChangeDetails, string strMilliseconds)
		{
			mdatDateTime = datDateTime;
			mstrFullPath = strFullPath;
			menmChange = enmChange;
			menmChangeDetails = enmChangeDetails;
		}

		public	bool	AlreadyUsed
		{
			get { return mblnAlreadyUsed; }
			set {mblnAlreadyUsed = value;}
		}
		public	DateTime	DateTime
		{
			get { return mdatDateTime;}
			set {mdatDateTime = value;}
		}
		public string NewFileName
		{
			get { return mstrNewFileName; }
			set { mstrNewFileName = value; }
		}
		public	string	FullPath
		{
			get { return mstrFullPath;}
			set {mstrFullPath = value;}
		}
		public	NASEnumChange	Change
		{
			get { return menmChange;}
			set {menmChange = value;}
		}
		public	NASEnumChangeDetails ChangeDetails
		{
			get { return menmChangeDetails; }
			set { menmChangeDetails = value; }
		}
	}
}
