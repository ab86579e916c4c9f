using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using DatabaseConInfoSetup;
using SqlServerStandIn;

namespace Security.Tests.Setup
{
    /// <summary>A SQL Server stand-in for the wizard's tests: in this process, on a free port of 127.0.0.1, over an
    /// empty data folder, with the SQL login of env.sh. It holds one database made with the shipped schema script,
    /// for the paths that join an existing database.</summary>
    public class SetupSqlServer : IDisposable
    {
        public static readonly string User = Environment.GetEnvironmentVariable("SQLSERVER_USER") ?? "sa";
        public static readonly string Password = Environment.GetEnvironmentVariable("SQLSERVER_PASSWORD") ?? "StandIn-sa-1";
        public const string ExistingDatabase = "NASExisting";
        /// <summary>The schema scripts as the build copies them, to out/Database.</summary>
        public static readonly string Scripts = Path.Combine(Path.GetDirectoryName(typeof(SetupSqlServer).Assembly.Location), "..", "Database");
        private readonly string mstrData = Path.Combine(Path.GetTempPath(), "setup-sql-" + Path.GetRandomFileName());
        private readonly TdsServer mudoServer;

        public SetupSqlServer()
        {
            Directory.CreateDirectory(mstrData);
            SqlEngine engine = new SqlEngine(mstrData);
            engine.AddLogin(User, Password);
            mudoServer = new TdsServer(engine, IPAddress.Loopback, 0);
            mudoServer.Start();

            BLBDBInfoConfig setup = new BLBDBInfoConfig();
            setup.OpenConnection(ConInfo("master"));
            setup.CreateDatabase(ExistingDatabase);
            setup.CloseConnection();
            setup.OpenConnection(ConInfo(ExistingDatabase));
            setup.ExtecuteDBScript(Path.Combine(Scripts, "NASDatabase.sql"));
            setup.CloseConnection();
        }

        public string ServerName { get { return "127.0.0.1," + mudoServer.Port; } }

        public BLMDBConSQL ConInfo(string database)
        {
            BLMDBConSQL info = new BLMDBConSQL();
            info.ServerName = ServerName;
            info.DatabaseName = database;
            info.UserName = User;
            info.Password = Password;
            info.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
            return info;
        }

        /// <summary>Runs one statement on a database and gives the first column of the first row.</summary>
        public object Scalar(string database, string sql)
        {
            using (SqlConnection connection = new SqlConnection("Server=" + ServerName + "; Database=" + database + "; User ID=" + User + "; Password=" + Password))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            mudoServer.Stop();
            try { Directory.Delete(mstrData, true); } catch (IOException) { }
        }
    }
}
