using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using DatabaseConInfoSetup;
using SqlServerStandIn;

namespace Security.Tests.Database
{
    /// <summary>
    /// A SQL Server stand-in in this process on a free port of 127.0.0.1, over an empty data folder; each test gets a
    /// database of its own, created from out/Database/NASDatabase.sql through 014 as the setup wizard does.
    /// </summary>
    public class NASDatabaseFixture : IDisposable
    {
        public const string User = "sa";
        public const string Password = "NASDatabase-sa-1";
        public static readonly string ScriptFolder = Path.Combine(Path.GetDirectoryName(typeof(NASDatabaseFixture).Assembly.Location), "..", "Database");
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "NASDatabase-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer server;
        private int databases;

        public NASDatabaseFixture()
        {
            SqlEngine engine = new SqlEngine(dataFolder);
            engine.AddLogin(User, Password);
            server = new TdsServer(engine, IPAddress.Loopback, 0);
            server.Start();
        }

        public BLMDBConSQL ConInfo(string database)
        {
            BLMDBConSQL info = new BLMDBConSQL();
            info.ServerName = "127.0.0.1," + server.Port;
            info.DatabaseName = database;
            info.UserName = User;
            info.Password = Password;
            info.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
            return info;
        }

        /// <summary>Creates a database and runs the script in it through 014; returns the connection string 002/018 build.</summary>
        public string CreateDatabase()
        {
            string name = "NAS" + (++databases);
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            config.OpenConnection(ConInfo("master"));
            config.CreateDatabase(name);
            config.CloseConnection();
            RunScript(name, "NASDatabase.sql");
            return "Server=127.0.0.1," + server.Port + "; Database=" + name + "; User ID=" + User + "; Password=" + Password;
        }

        public void RunScript(string database, string script)
        {
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            config.OpenConnection(ConInfo(database));
            config.ExtecuteDBScript(Path.Combine(ScriptFolder, script));
            config.CloseConnection();
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            server.Stop();
            try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        }
    }
}
