/*
 * Holds the values that PELNETOServiceInstaller turns into sc arguments; each property only reads
 * or writes its own field, so a null value reaches sc as an empty quoted string.
 */
namespace BLPServiceInstaller
{
	/// <summary>
	/// What PELNETOServiceInstaller registers: the service's executable, names and log-on account.
	/// ServiceAccount and Password are read only when IsLocalSystemAccount is false.
	/// </summary>
	public class TELLENORServiceInfo
	{
		#region member variables
		private string	mstrExecutablePath;
		private string	mstrServiceName;
		private string	mstrServiceDisplayName;
		private bool	mblnIsLocalSystemAccount;
		private string	mstrServiceAccount;
		private string	mstrPassword;
		#endregion

		#region properties
		public string ExecutablePath
		{
			get { return mstrExecutablePath; }
			set { mstrExecutablePath = value; }
		}

		public string ServiceName
		{
			get { return mstrServiceName; }
			set { mstrServiceName = value; }
		}

		public string ServiceDisplayName
		{
			get { return mstrServiceDisplayName; }
			set { mstrServiceDisplayName = value; }
		}

		/// <summary>
		/// Defaults to false, so a new instance registers under ServiceAccount with Password unless
		/// this is set to true.
		/// </summary>
		public bool IsLocalSystemAccount
		{
			get { return mblnIsLocalSystemAccount; }
			set { mblnIsLocalSystemAccount = value; }
		}

		public string ServiceAccount
		{
			get { return mstrServiceAccount; }
			set { mstrServiceAccount = value; }
		}

		/// <summary>
		/// Sent to sc as the password= argument, wrapped in double quotes as it stands.
		/// </summary>
		public string Password
		{
			get { return mstrPassword; }
			set { mstrPassword = value; }
		}
		#endregion
	}
}
