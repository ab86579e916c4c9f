using System;
using System.Collections;
using System.Threading;

namespace LannoVia
{

	/// <summary>
	/// First-in-first-out list guarded by one Mutex: Push appends at the end and Pop takes from
	/// index 0.
	/// </summary>
	public class PELNETOThreadSafeQueue : CollectionBase, IDisposable
	{
		private bool mblnIsDisposed = false;
		private Mutex mMutex = new Mutex();


		public PELNETOThreadSafeQueue()
		{
		}

		public void Push ( object e )
		{
			// Request ownership of the mutex.
			mMutex.WaitOne();
			this.List.Add ( e );
			// Release the Mutex.
			mMutex.ReleaseMutex();
		}

		public object Pop()
		{
			// Request ownership of the mutex.
			mMutex.WaitOne();

			object oRetVal = null;
			try
			{
				// An empty queue returns null instead of throwing, so a caller cannot tell it
				// apart from a stored null item.
				if ( Count > 0 )
				{
					oRetVal = this.List [ 0 ];
					this.List.RemoveAt ( 0 );
				}
			}
			finally
			{
				// Release the Mutex.
				mMutex.ReleaseMutex();
			}

			return oRetVal;
		}

		public object Pop ( int pintIndex )
		{
			object oRetVal = null;

			// Request ownership of the mutex.
			mMutex.WaitOne();

			try
			{
				// An index at or past Count also returns null; a negative index still throws,
				// after finally has released the mutex.
				if ( this.List.Count > pintIndex )
				{
					oRetVal = this.List [ pintIndex ];
					this.List.RemoveAt ( pintIndex );
				}
			}
			finally
			{
				// Release the Mutex.
				mMutex.ReleaseMutex();
			}

			return oRetVal;
		}

		#region Destructor

		~PELNETOThreadSafeQueue()
		{
			// The finalizer passes false, so it only marks the queue disposed and leaves the Mutex
			// alone.
			Dispose ( false );
		}
		#endregion

		/// <summary>
		/// Read under the mutex, so a Pop on another thread cannot shift the list in between. As
		/// with Pop, an index at or past Count (the list may have shrunk since the caller read
		/// Count) returns null.
		/// </summary>
		public object this[int pintIndex]
		{
			get
			{
				// Request ownership of the mutex.
				mMutex.WaitOne();
				try
				{
					if ( this.List.Count > pintIndex )
					{
						return this.List [ pintIndex ];
					}
					return null;
				}
				finally
				{
					// Release the Mutex.
					mMutex.ReleaseMutex();
				}
			}
			// no set since not public
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by an instance of the <see cref="PELNETOThreadSafeQueue"/> class.
		/// </summary>
		public void Dispose()
		{
			Dispose ( true );
		}

		#endregion

		/// <summary>
		/// Releases the unmanaged resources used by an instance of the <see cref="PELNETOThreadSafeQueue"/> class
		/// and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
		protected virtual void Dispose ( bool disposing )
		{
			if ( disposing && !mblnIsDisposed )
			{
				try
				{
					if ( mMutex != null )
					{
						mMutex.Close();
						mMutex = null;
					}
				}
				catch { }
			}

			mblnIsDisposed = true;

			GC.SuppressFinalize ( this );
		}

	}
}
