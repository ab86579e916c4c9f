using System.Security.Principal;

namespace BLPServiceInstaller
{
	/// <summary>
	/// Account checks against the local security authority.
	/// </summary>
	public class BLBLSAOperation
	{
		/// <summary>
		/// True when the account name maps to a security identifier (SID).
		/// </summary>
		public bool IsValidSID(string pstrAccountName)
		{
			try
			{
				new NTAccount(pstrAccountName).Translate(typeof(SecurityIdentifier));
				return true;
			}
			catch(IdentityNotMappedException)
			{
				return false;
			}
		}
	}
}
