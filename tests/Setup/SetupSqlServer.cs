using System.Data.SqlClient;
using DatabaseConInfoSetup;
using Security.Tests.Database;

namespace Security.Tests.Setup
{
    /// <summary>The tests' own SQL Server stand-in (NASDatabaseFixture), holding one database made with the shipped
    /// schema script, for the paths that join an existing database.</summary>
    public class SetupSqlServer : NASDatabaseFixture
    {
        public const string ExistingDatabase = "NASExisting";
        /// <summary>The schema scripts as the build copies them, to out/Database.</summary>
        public static readonly string Scripts = ScriptFolder;

        public SetupSqlServer()
        {
            BLBDBInfoConfig setup = new BLBDBInfoConfig();
            setup.OpenConnection(ConInfo("master"));
            setup.CreateDatabase(ExistingDatabase);
            setup.CloseConnection();
            RunScript(ExistingDatabase, "NASDatabase.sql");
        }

        public string ServerName { get { return ConInfo("master").ServerName; } }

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
    }
}
