// Stand-in for NetApp.Manage.NaException of the Manage ONTAP SDK (stubs/NetAppFiler): what NaServer throws when
// the filer refuses the login, cannot be reached, or answers an API call with status "failed".
using System;

namespace NetApp.Manage
{
	public class NaException : Exception
	{
		private int mintErrno;

		public NaException(string message, int errno) : base(message)
		{
			mintErrno = errno;
		}

		public NaException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>The ONTAPI errno of a failed call (0 when the failure was not an API answer).</summary>
		public int Errno
		{
			get { return mintErrno; }
		}
	}
}
