/*
 * Holds the SQL Server connection that BLBDBInfoConfig.ReadFile returns and WriteFile stores, and
 * that frmSettings shows and edits.
 */
using WelneBex;

namespace BrateVio
{
    public class BLMDBConSQL:BLMDBConInfo
    {
        #region Private Variables

        private string mstrServer;
        private string mstrDatabase;
        private string mstrUserName;
        private string mstrPassword  ;
        /// <summary>
        /// Starts at 0, which matches neither enumConType member, until ConnectionType is set.
        /// </summary>
        private enumConType  menmType;
        /// <summary>
        /// Values are cast to short into Settings.ConnectionType, and Utility.TestConnection
        /// compares them in that form.
        /// </summary>
        public enum enumConType : int
        {
            //1 = Windows Authentication Mode, 2 = SQL Server Authentication Mode
            enmTrusted = 1,
            enmSQL = 2
        }

        #endregion



        #region "Constructors"

        public BLMDBConSQL()
        {
            // Sets menumType, a field of BLMDBConInfo that is separate from menmType, to the
            // database kind; the connection type is left unset.
            menumType = TELLENOREnumDBType.etypMSSQLServer2005;
        }
        #endregion

        #region "Public Properties"
        public string DatabaseName
        {
            get { return mstrDatabase; }
            set { mstrDatabase = value; }
        }
        public string ServerName
        {
            get { return mstrServer; }
            set { mstrServer = value; }
        }
        public string UserName
        {
            get { return mstrUserName; }
            set { mstrUserName = value; }
        }
        public string Password
        {
            get { return mstrPassword; }
            set { mstrPassword = value; }
        }
        public enumConType ConnectionType
        {
            get { return menmType; }
            set { menmType = value; }
        }
        #endregion


    }
}
