/*
 * Exercises BLBDBInfoConfig the way the setup wizard would, against one server that
 * SqlServerFixture hosts for the whole class. Each test opens through the fixture's ConInfo, calls
 * config methods, then closes. The fixture is shared, so databases outlive each test, and every
 * test uses its own database name.
 */
using System.Data.SqlClient;
using System.IO;
using DatabaseConInfoSetup;
using Xunit;

namespace Security.Tests.SqlServer
{
    /// <summary>DatabaseConInfoSetup's BLBDBInfoConfig against the SQL Server stand-in, as the setup wizard drives it.</summary>
    public class DatabaseCreationTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// Goes up one folder from the test assembly's folder, into Database.
        /// </summary>
        private static readonly string ScriptPath = Path.Combine(Path.GetDirectoryName(typeof(DatabaseCreationTests).Assembly.Location), "..", "Database", "NASDatabase.sql");
        private readonly SqlServerFixture server;

        public DatabaseCreationTests(SqlServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void DatabaseIsCreatedFromTheSchemaScript()
        {
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            // CREATE DATABASE runs from master, since the new database does not exist yet.
            config.OpenConnection(server.ConInfo("master"));
            Assert.True(config.CreateDatabase("NASAudit"));
            config.CloseConnection();
            // Reconnecting to the new database makes the script's objects land there rather than
            // in master.
            config.OpenConnection(server.ConInfo("NASAudit"));
            Assert.True(config.ExtecuteDBScript(ScriptPath));
            config.CloseConnection();

            // The script ran in the new database: its tables are there, with their seed rows.
            using (SqlConnection connection = new SqlConnection("Server=" + server.ConInfo("").ServerName + "; Database=NASAudit; User ID=" + SqlServerFixture.User + "; Password=" + SqlServerFixture.Password))
            {
                connection.Open();
                // Ordering by ID makes the first row read the first seeded one.
                SqlCommand command = new SqlCommand("SELECT cfsFileSystemName, cfsBEClassID FROM dbo.tblsysCfgFileSystem ORDER BY cfsFileSystemID", connection);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("NetApp", reader.GetString(0));
                    Assert.Equal("CynoNia.JALTETRANetApp", reader.GetString(1));
                }
            }
        }

        [Fact]
        public void CreatingAnExistingDatabaseGives1801()
        {
            BLBDBInfoConfig config = new BLBDBInfoConfig();
            config.OpenConnection(server.ConInfo("master"));
            // The first call creates the database; its result is ignored.
            config.CreateDatabase("Twice");
            SqlException error = Assert.Throws<SqlException>(() => config.CreateDatabase("Twice"));
            config.CloseConnection();

            // 1801 is SQL Server's "database already exists" error.
            Assert.Equal(1801, error.Number);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            SqlException error = Assert.Throws<SqlException>(() => new BLBDBInfoConfig().OpenConnection(server.ConInfo("master", "not the password")));

            // 18456 is SQL Server's "login failed" error.
            Assert.Equal(18456, error.Number);
        }
    }
}
