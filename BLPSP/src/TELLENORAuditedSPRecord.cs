/*
 * Holds one converted event log entry as the audit data record sent by BLBSP, with a property for
 * each field and token substitution for message text. PELNETOConvert fills Category, EventID,
 * EventLog, LogDate, Origin, RecordNumber, ServerName, Source, UserSID and Description, and BLBSP
 * sends Description and checkpoints from LogDate and RecordNumber. The fields it does not fill,
 * including LogArchiveFileName, Status, UserDomain, UserName, NodeAddress and RecordHash, stay
 * null unless set elsewhere. Dispose clears the string fields only.
 */
using System;
using BrisaZa;

namespace BLPSP
{
	public class TELLENORAuditedSPRecord : TELLENORAuditDataRecord
	{
		private string mstrCategory;
		private string mstrDescription;
		private int    mintEventID;
		private string mstrEventLog;		
		private string mstrLogArchiveFile;		
		private DateTime mdatLogDate;		
		private string mstrOrigin;		
		private int    mintRecordNumber;		
		private string mstrServerName;		
		private string mstrSource;		
		private string mstrStatus;		
		private string mstrUserDomain;		
		private string mstrUserID;		
		private string mstrUserSID;		
		private string mstrNodeAddress;
		private string mstrRecordHash;

		public TELLENORAuditedSPRecord() : base()
		{
		}

		/// <summary>
		/// Sets every field except mstrRecordHash, which stays null until RecordHash is assigned.
		/// </summary>
		public TELLENORAuditedSPRecord(string strCategory, string strDescription, int intEventID, 
			string strLogArchiveFile, string strEventLog, DateTime datLogDate, string strOrigin, int intRecordNumber,
			string strServerName, string strSource, string strStatus, string strUserDomain, string strUserID, string strUserSID, string strNodeAddress) : base()
		{
			mstrCategory = strCategory;
			mstrDescription = strDescription;
			mintEventID = intEventID;
			mstrEventLog = strEventLog;		
			mstrLogArchiveFile = strLogArchiveFile;		
			mdatLogDate = datLogDate;		
			mstrOrigin = strOrigin;		
			mintRecordNumber = intRecordNumber;		
			mstrServerName = strServerName;		
			mstrSource = strSource;		
			mstrStatus = strStatus;		
			mstrUserDomain = strUserDomain;		
			mstrUserID = strUserID;		
			mstrUserSID = strUserSID;		
			mstrNodeAddress = strNodeAddress;
		}		
		
		public string Category
		{
			get{return mstrCategory;}
			set{mstrCategory = value;}
		}

		public string Description
		{
			get{return mstrDescription;}
			set{mstrDescription = value;}
		}

		public int EventID
		{
			get{return mintEventID;}
			set{mintEventID = value;}
		}

		public string LogArchiveFileName
		{
			get{return mstrLogArchiveFile;}
			set{mstrLogArchiveFile = value;}
		}
		
		public string EventLog
		{
			get{return mstrEventLog;}
			set{mstrEventLog = value;}
		}
		
		public DateTime LogDate
		{
			get{return mdatLogDate;}
			set{mdatLogDate = value;}
		}
		
		public string Origin
		{
			get{return mstrOrigin;}
			set{mstrOrigin = value;}
		}
		
		public int RecordNumber
		{
			get{return mintRecordNumber;}
			set{mintRecordNumber = value;}
		}
		
		public string ServerName
		{
			get{return mstrServerName;}
			set{mstrServerName = value;}
		}

		public string Source
		{
			get{return mstrSource;}
			set{mstrSource = value;}
		}


		public string Status
		{
			get{return mstrStatus;}
			set{mstrStatus = value;}
		}
		
		public string UserDomain
		{
			get{return mstrUserDomain;}
			set{mstrUserDomain = value;}
		}		
		
		/// <summary>
		/// Backed by mstrUserID, so the constructor's strUserID argument is what this returns.
		/// </summary>
		public string UserName
		{
			get{return mstrUserID;}
			set{mstrUserID = value;}
		}	

		public string UserSID
		{
			get{return mstrUserSID;}
			set{mstrUserSID = value;}
		}
		
		public string NodeAddress
		{
			get{return mstrNodeAddress;}
			set{mstrNodeAddress = value;}
		}

		public string RecordHash
		{
			get{return mstrRecordHash;}
			set{mstrRecordHash = value;}
		}


		/// <summary>
		/// Only "%cT" is replaced, with a sentence naming the server followed by the description;
		/// any other token is returned unchanged.
		/// </summary>
		protected override string SubstituteToken(string tokenName)
		{
			switch(tokenName)
			{
				case "%cT":
				{
					return "On server " + mstrServerName + ", the following event occurred: \r\n" + mstrDescription;
				}
				default:
				{
					return tokenName;
				}
			}
		}

		/// <summary>
		/// Only the reference fields are cleared; the event ID, log date and record number keep
		/// their values after disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				mstrCategory = null;
				mstrDescription = null;
				mstrEventLog = null;		
				mstrLogArchiveFile = null;		
				mstrOrigin = null;		
				mstrServerName = null;		
				mstrSource = null;				
				mstrStatus = null;		
				mstrUserDomain = null;		
				mstrUserID = null;		
				mstrUserSID = null;		
				mstrNodeAddress = null;		
				mstrRecordHash = null;		

			}
		}

	} // End of class definition
} // End of Namespace
