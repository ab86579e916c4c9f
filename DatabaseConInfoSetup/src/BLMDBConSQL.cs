/*
 * Holds SQL Server connection settings that BLBDBInfoConfig.OpenConnection turns into a connection
 * string; the constructor sets the base database type to etypMSSQLServer2005. Its ConnectionType
 * property hides the base one, so a BLMDBConSQL reference yields the trusted or SQL-login choice
 * while a BLMDBConInfo reference yields the database type.
 */
namespace DatabaseConInfoSetup
{
    public class BLMDBConSQL : BLMDBConInfo
    {
        #region member variables
        private string mstrServer;
        private string mstrDatabase;
        private string mstrUserName;
        private string mstrPassword;
        /// <summary>
        /// Defaults to 0, which matches neither enumConType member; OpenConnection then builds a
        /// SQL-login connection string.
        /// </summary>
        private enumConType menmType;
        #endregion
        #region Constructors ........................................
        public BLMDBConSQL()
        {

            menumType = Enumerations.TELLENOREnumDBType.etypMSSQLServer2005;
        }
        #endregion

        #region properties..................
        public string DatabaseName
        {
            get
            {
                return mstrDatabase;
            }
            set
            {
                mstrDatabase = value;
            }
        }
        public string ServerName
        {
            get
            {
                return mstrServer;
            }
            set
            {
                mstrServer = value;
            }
        }
        public string UserName
        {
            get
            {
                return mstrUserName;
            }
            set
            {
                mstrUserName = value;
            }
        }
        public string Password
        {
            get
            {
                return mstrPassword;
            }
            set
            {
                mstrPassword = value;
            }
        }
        public BLMDBConSQL.enumConType ConnectionType
        {
            get
            {
                return menmType;
            }
            set
            {
                menmType = value;
            }
        }
        #endregion

        #region enumerations.................
        /// <summary>
        /// enmTrusted makes OpenConnection use Integrated Security and ignore UserName and
        /// Password; any other value puts both into the connection string.
        /// </summary>
        public enum enumConType
        {
            enmTrusted = 1,
            enmSQL = 2
        }
        #endregion
    }
}
