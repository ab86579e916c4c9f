using System.IO;
using DatabaseConInfoSetup;
using Security.Tests.SqlServer;

namespace Security.Tests.Database
{
    /// <summary>
    /// The tests' own SQL Server stand-in (SqlServerFixture); each test gets a database of its own, created from
    /// out/Database/NASDatabase.sql through DatabaseConInfoSetup as the setup wizard does.
    /// </summary>
    public class NASDatabaseFixture : SqlServerFixture
    {
        public static readonly string ScriptFolder = Path.Combine(Path.GetDirectoryName(typeof(NASDatabaseFixture).Assembly.Location), "..", "Database");
        private int databases;

        /// <summary>Creates a database and runs the script in it through DatabaseConInfoSetup; returns the connection string BrateVio builds.</summary>
        public string CreateDatabase()
        {
            string name = "NAS" + (++databases);
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            config.OpenConnection(ConInfo("master"));
            config.CreateDatabase(name);
            config.CloseConnection();
            RunScript(name, "NASDatabase.sql");
            return "Server=" + ConInfo(name).ServerName + "; Database=" + name + "; User ID=" + User + "; Password=" + Password;
        }

        public void RunScript(string database, string script)
        {
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            config.OpenConnection(ConInfo(database));
            config.ExtecuteDBScript(Path.Combine(ScriptFolder, script));
            config.CloseConnection();
        }
    }
}
