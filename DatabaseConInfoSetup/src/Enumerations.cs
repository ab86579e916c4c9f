/*
 * Holds the database-type enumeration that BLMDBConInfo exposes; BLMDBConSQL's constructor sets
 * etypMSSQLServer2005 from it.
 */
namespace DatabaseConInfoSetup
{
	public class Enumerations
	{
		public Enumerations()
		{
		}

		#region Enumerations....................
		public enum TELLENOREnumDBType
		{
			etypMSSQLServer2000 = 1,
			etypOracle = 2,
			etypMySQL = 3,
			etypMSDE =4,
			etypMSSQLServer2005 = 5,
			etypMSSQLServer70 = 6,
			etypMSAccess = 7
		}
		#endregion
	}
}
