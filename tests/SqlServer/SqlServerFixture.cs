using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using DatabaseConInfoSetup;
using SqlServerStandIn;

namespace Security.Tests.SqlServer
{
    /// <summary>
    /// A SQL Server stand-in of the tests' own: in this process, on a free port of 127.0.0.1, over an empty data
    /// folder, with the SQL login of env.sh (the one .ci/run gives the shared stand-in).
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public static readonly string User = Environment.GetEnvironmentVariable("SQLSERVER_USER") ?? "sa";
        public static readonly string Password = Environment.GetEnvironmentVariable("SQLSERVER_PASSWORD") ?? "StandIn-sa-1";
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "SqlData-" + Guid.NewGuid().ToString("N"));
        private readonly TdsServer server;

        public SqlServerFixture()
        {
            Directory.CreateDirectory(dataFolder);
            SqlEngine engine = new SqlEngine(dataFolder);
            engine.AddLogin(User, Password);
            server = new TdsServer(engine, IPAddress.Loopback, 0);
            server.Start();
        }

        /// <summary>SQL login settings for DatabaseConInfoSetup, as the setup wizard fills them in.</summary>
        public BLMDBConSQL ConInfo(string database, string password = null)
        {
            BLMDBConSQL info = new BLMDBConSQL();
            info.ServerName = "127.0.0.1," + server.Port;
            info.DatabaseName = database;
            info.UserName = User;
            info.Password = password ?? Password;
            info.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
            return info;
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            server.Stop();
            Directory.Delete(dataFolder, true);
        }
    }
}
