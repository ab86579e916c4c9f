/*
 * Holds the fields of one event log record as settable properties, plus a reference count that
 * decides when the entry disposes itself. Each holder calls AddReference, and DelReference when
 * done; once the count left by a DelReference call is zero or below, Dispose nulls the strings and
 * passes the data and replacement-string arrays to PELNETOMemory.FreeUp. The finalizer's
 * Dispose(false) frees nothing. ToString formats the event id, generation time and replacement
 * strings, returning an empty string if formatting throws.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;

using Welvatec.LTAuditor.Windows.Auditing.Utilities;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;


namespace LannoVia
{
	[Serializable]
	public class TELLENOREventLogEntry : IDisposable
	{
		/*------------------------------------------------------
		|  Member Variables
		-------------------------------------------------------*/
		private string mstrLogName = string.Empty;
		private string mstrEventLogArchiveFileName = string.Empty;
		private long mintRecordNumber;
		/// <summary>
		/// Both times read as 1970-01-01 until a caller sets them.
		/// </summary>
		private DateTime mdtTimeGenerated = new DateTime ( 1970, 1, 1 );
		private DateTime mdtTimeWritten = new DateTime ( 1970, 1, 1 );
		private string[] mstrReplacementStrings;
		private string mstrSource = string.Empty;
		private string mstrCategory = string.Empty;
		private string mstrUserName = string.Empty;
		private string mstrUserSid = string.Empty;
		private string mstrMachineName = string.Empty;
		private string mstrMessage = string.Empty;
		private int mintEventId;
		private int mintCategoryNumber;
		private EventLogEntryType mshtEventLogEntryType = EventLogEntryType.SuccessAudit;
		private byte[] mbytData;
		/// <summary>
		/// Starts at zero, so a DelReference with no earlier AddReference takes the count to -1 and
		/// disposes the entry.
		/// </summary>
		private int mintReferenceCounter = 0;
		private bool mblnIsDisposed = false;
		/// <summary>
		/// Stamped in local time at construction and exposed read-only through Created.
		/// </summary>
		private DateTime mdtCreated = DateTime.Now;


		public TELLENOREventLogEntry()
		{
			mblnIsDisposed = false;
		}


		/*------------------------------------------------------
		|  Destructor
		-------------------------------------------------------*/
		~TELLENOREventLogEntry()
		{
			Dispose ( false );
		}


		/*------------------------------------------------------
		|  Dispose(bool disposing)
		-------------------------------------------------------*/
		protected void Dispose ( bool disposing )
		{
			// A second Dispose does nothing because of the IsDisposed check. The flag is set only
			// as the last step of the try, so if FreeUp throws, the exception is swallowed, the
			// entry stays not disposed, and a later Dispose runs the whole block again.
			if ( disposing && !this.IsDisposed )
			{
				//--------------  free any referenced objects first...
				try
				{
					// first the strings
					mstrLogName = null;
					mstrEventLogArchiveFileName = null;
					mstrSource = null;
					mstrCategory = null;
					mstrUserName = null;
					mstrUserSid = null;
					mstrMachineName = null;
					mstrMessage = null;
					// the byte list
					if ( mbytData != null )
					{
						PELNETOMemory.FreeUp ( mbytData );
						mbytData = null;
					}
					// and then the string lists
					if ( mstrReplacementStrings != null )
					{
						PELNETOMemory.FreeUp ( mstrReplacementStrings );
						mstrReplacementStrings = null;
					}

					mblnIsDisposed = true;
				}
				catch { }
			}

			// release UNMANAGED memory for this class
			// none here...
		}


		#region IDisposable Members

		public void Dispose()
		{
			Dispose ( true );
			// After an explicit dispose the finalizer is suppressed, so Dispose(false) will not
			// run later.
			GC.SuppressFinalize ( this );
		}

		#endregion


		/*------------------------------------------------------
		|  Public Properties
		-------------------------------------------------------*/
		// these have been lifted from EventLog

		public string LogName
		{
			get { return mstrLogName; }
			set { mstrLogName = value; }
		}

		public string EventLogArchiveFileName
		{
			get { return mstrEventLogArchiveFileName; }
			set { mstrEventLogArchiveFileName = value; }
		}

		public long RecordNumber
		{
			get { return mintRecordNumber; }
			set { mintRecordNumber = value; }
		}

		public DateTime TimeGenerated
		{
			get { return mdtTimeGenerated; }
			set { mdtTimeGenerated = value; }
		}

		public DateTime TimeWritten
		{
			get { return mdtTimeWritten; }
			set { mdtTimeWritten = value; }
		}

		public string[] ReplacementStrings
		{
			get { return mstrReplacementStrings; }
			set { mstrReplacementStrings = value; }
		}

		public string Source
		{
			get { return mstrSource; }
			set { mstrSource = value; }
		}

		public string Category
		{
			get { return mstrCategory; }
			set { mstrCategory = value; }
		}

		public string UserName
		{
			get { return mstrUserName; }
			set { mstrUserName = value; }
		}

		public string UserSid
		{
			get { return mstrUserSid; }
			set { mstrUserSid = value; }
		}

		public string MachineName
		{
			get { return mstrMachineName; }
			set { mstrMachineName = value; }
		}

		public string Message
		{
			get { return mstrMessage; }
			set { mstrMessage = value; }
		}

		public int EventId
		{
			get { return mintEventId; }
			set { mintEventId = value; }
		}

		public int CategoryNumber
		{
			get { return mintCategoryNumber; }
			set { mintCategoryNumber = value; }
		}

		public EventLogEntryType EntryType
		{
			get { return mshtEventLogEntryType; }
			set { mshtEventLogEntryType = value; }
		}

		public byte[] Data
		{
			get { return mbytData; }
			set { mbytData = value; }
		}

		public DateTime Created
		{
			get { return mdtCreated; }
		}

		public bool IsDisposed
		{
			get { return mblnIsDisposed; }
		}


		/*------------------------------------------------------
		|  public methods
		-------------------------------------------------------*/
		public void AddReference()
		{
			this.AddReference ( 1 );
		}


		public void AddReference ( int numberOfReferencesToAdd )
		{
			// The post-decrement test sees 3, 2, 1 for an argument of 3, giving three increments;
			// zero or a negative argument adds nothing. Each increment is atomic, but increments
			// from other threads may interleave with the batch.
			while ( 0 < numberOfReferencesToAdd-- )
			{
				Interlocked.Increment ( ref mintReferenceCounter );
			}
		}


		public void DelReference()
		{
			this.DelReference ( 1 );
		}


		public void DelReference ( int numberOfReferencesToRemove )
		{
			// The count that this call's own last decrement left is kept, so of two threads that
			// remove the last two references at once only the one that reached zero disposes.
			int intReferenceCounter = mintReferenceCounter;
			while ( 0 < numberOfReferencesToRemove-- )
			{
				intReferenceCounter = Interlocked.Decrement ( ref mintReferenceCounter );
			}

			// An entry that is already disposed still has its count decremented, so the count can
			// go below zero without further effect.
			if ( this.IsDisposed )
			{
				// nothing to do as already disposed
				return;
			}
			else
			{
				// Example: count 2 and DelReference(2) decrement to 1 then 0, leaving 0, so the
				// entry disposes. With an argument of 0 no decrement runs and the value read
				// before the loop decides, so an entry whose count is already zero disposes.
				if ( intReferenceCounter <= 0 )
				{
					Dispose();
				}
			}
		}


		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			try
			{
				sb.Append ( "EventId: " + this.EventId.ToString() + "\r\n" );
				// The generation time is rendered through
				// PELNETODateTimeHelper.ToUTCDateTimeString rather than DateTime's own ToString.
				sb.Append ( "TimeGenerated: " + PELNETODateTimeHelper.ToUTCDateTimeString ( this.TimeGenerated ) + "\r\n" );
				// ReplacementStrings is null when none were set and after disposal: no strings then.
				sb.Append ( "Number of replacement strings: " + ( this.ReplacementStrings == null ? 0 : this.ReplacementStrings.Length ).ToString() + "\r\n" );
				for ( int i = 0; this.ReplacementStrings != null && i < this.ReplacementStrings.Length; i++ )
				{
					sb.Append ( "Replacement string[" + i.ToString() + "]: " + this.ReplacementStrings[i] + "\r\n" );
				}
			}
			catch
			{
				// Any exception while formatting discards the partial text, so the result is
				// either the full listing or an empty string.
				sb = new StringBuilder();
			}
			return sb.ToString();
		}

	}
}
