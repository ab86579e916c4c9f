/*
 * Runs the database paths of the wizard against the `SetupSqlServer` fixture, which xUnit shares
 * across this class. Each test then checks the status page text, the tables and procedures on the
 * server, the encrypted configuration read back through `WizardFlowTests.ReadDBConfigFile`, and
 * the registered service through `ServiceInstallerTests.QueryConfig`. The constructor gives each
 * test its own `SC_REGISTRY` folder. It also copies fresh copies of both shipped scripts into the
 * install folder and empties the Config folder, so no test sees a script or configuration file
 * left over from another. Each test starts the wizard again with `Wizard.Start` and drives it on
 * the wizard's thread.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using NASSetupDelegate;
using Xunit;

namespace Security.Tests.Setup
{
    /// <summary>The wizard's paths through the database: pages filled in and clicked as a user would, against the
    /// SQL Server stand-in, with the shipped scripts in the install folder's Database folder.</summary>
    public class WizardDatabaseTests : IClassFixture<SetupSqlServer>, IDisposable
    {
        /// <summary>
        /// One instance is shared by every test in the class and holds the existing database.
        /// </summary>
        private readonly SetupSqlServer mudoSql;
        private readonly string mstrRegistry = Path.Combine(Path.GetTempPath(), "setup-scm-" + Path.GetRandomFileName());
        private readonly string mstrEnvRegistry = Environment.GetEnvironmentVariable("SC_REGISTRY");

        public WizardDatabaseTests(SetupSqlServer sql)
        {
            mudoSql = sql;
            Environment.SetEnvironmentVariable("SC_REGISTRY", mstrRegistry);
            // This runs inside `Wizard.Run` because Run first calls Initialize, which creates the
            // Database and Config folders under the install path.
            Wizard.Run(delegate
            {
                // The copy overwrites because the status-page test replaces `NASDatabase.sql` and
                // then deletes it.
                foreach (string script in new[] { "NASDatabase.sql", "NASUpgrade.sql" })
                    File.Copy(Path.Combine(SetupSqlServer.Scripts, script), Path.Combine(Wizard.InstallPath, "Database", script), true);
                // Emptying Config lets a test tell a configuration it wrote from one left over by
                // an earlier test, as the final check of the status-page test needs.
                foreach (string file in Directory.GetFiles(Path.Combine(Wizard.InstallPath, "Config")))
                    File.Delete(file);
            });
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SC_REGISTRY", mstrEnvRegistry);
            try { Directory.Delete(mstrRegistry, true); } catch (IOException) { }
        }

        /// <summary>
        /// The credentials page and the database information page use the same text box names, so
        /// one helper fills both. The password is a parameter so the wrong-password test can pass a
        /// bad one.
        /// </summary>
        private void FillServerCredentials(Form page, string password)
        {
            Wizard.Type(page, "txtServer", mudoSql.ServerName);
            Wizard.Type(page, "txtUser", SetupSqlServer.User);
            Wizard.Type(page, "txtPassword", password);
        }

        private static string Status()
        {
            return Wizard.Page<InstallationStatus>().txtStatus.Text;
        }

        /// <summary>
        /// Decrypts the written configuration, which also checks that the key in MachineID.xml
        /// equals `SetupFlow.guidNAS`. It then compares every connection field with the fixture's
        /// login.
        /// </summary>
        private static void AssertConfigFilesName(string server, string database)
        {
            XmlNode config = WizardFlowTests.ReadDBConfigFile(Path.Combine(Wizard.InstallPath, "Config"));
            Assert.Equal(server, config.SelectSingleNode("ServerName").InnerText);
            Assert.Equal(database, config.SelectSingleNode("Database").InnerText);
            Assert.Equal("enmSQL", config.SelectSingleNode("ConnectionType").InnerText);
            Assert.Equal(SetupSqlServer.User, config.SelectSingleNode("UserName").InnerText);
            Assert.Equal(SetupSqlServer.Password, config.SelectSingleNode("Password").InnerText);
        }

        [Fact]
        public void FreshYesCreatesTheDatabaseWritesTheConfigurationAndRegistersTheService()
        {
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Fresh);
                // In a fresh install, Yes leads to the server credentials page and then to the
                // create database page.
                first.rdbtnYes.Checked = true;
                Wizard.Click(first, "btnNext");
                ServerCredentials credentials = Wizard.Page<ServerCredentials>();
                FillServerCredentials(credentials, SetupSqlServer.Password);
                Wizard.Click(credentials, "btnNext");
                CreateDatabase create = Wizard.Page<CreateDatabase>();
                Assert.Same(create, Wizard.Visible());
                Wizard.Type(create, "txtSQLDBName", "NASFresh");
                Wizard.Click(create, "btnNext");

                InstallationStatus status = Wizard.Page<InstallationStatus>();
                Assert.Same(status, Wizard.Visible());
                // Only the last line of the status text is checked, because the earlier lines
                // report each step.
                Assert.EndsWith("Database installation status: Successful" + Environment.NewLine, Status());
                // Counting rows in a table the script fills shows the script ran on the new
                // database.
                Assert.Equal(2L, Convert.ToInt64(mudoSql.Scalar("NASFresh", "SELECT COUNT(*) FROM dbo.tblsysCfgFileSystem")));
                AssertConfigFilesName(mudoSql.ServerName, "NASFresh");

                Wizard.Click(status, "btnNext");
                // The service page is left at LocalSystem, and the per-test folder means the
                // service is not registered yet, so no "already installed" question appears.
                Wizard.Click(Wizard.Page<ServiceInstaller>(), "btnNext");
                Assert.Equal(new[] { "The 'LTA_NAS_Service' service registered successfully." }, Wizard.Messages);
                string service = ServiceInstallerTests.QueryConfig("LTA_NAS_Service");
                // The path is built from `Wizard.InstallPath`, which Initialize gave to
                // `Program.strNASInstallPath`.
                Assert.Contains("BINARY_PATH_NAME   : " + Wizard.InstallPath + @"\Bin\BLPNASFilerService.exe", service);
                Assert.Contains("DISPLAY_NAME       : LT Auditor+ NAS Service", service);
                Assert.Contains("SERVICE_START_NAME : LocalSystem", service);
                // Finishing the wizard asks Application.Exit once. The handler in `Wizard` cancels
                // the close and counts it.
                Assert.Equal(1, Wizard.ExitRequests);
                // Start set this flag to true, so false here shows the wizard ended without a
                // cancel.
                Assert.False(Program.bIsCancelSetup);
            });
        }

        [Fact]
        public void FreshNoTestsTheConnectionWritesTheConfigurationAndGoesToTheServicePage()
        {
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Fresh);
                // No leads to the database information page, which connects to an existing
                // database instead of creating one.
                first.rdbtnNo.Checked = true;
                Wizard.Click(first, "btnNext");
                DatabaseInformtion information = Wizard.Page<DatabaseInformtion>();
                FillServerCredentials(information, SetupSqlServer.Password);
                Wizard.Type(information, "txtSQLDBName", SetupSqlServer.ExistingDatabase);
                // The test button is not part of the navigation bar, so it is clicked directly and
                // not through `Wizard.Click`.
                Wizard.Control<Button>(information, "btnTestConnectionSQL").PerformClick();
                Assert.Equal(new[] { "Connected successfully." }, Wizard.Messages);

                // This path writes the configuration and goes straight to the service page,
                // without the status page.
                Wizard.Click(information, "btnNext");
                AssertConfigFilesName(mudoSql.ServerName, SetupSqlServer.ExistingDatabase);
                Assert.Same(Wizard.Page<ServiceInstaller>(), Wizard.Visible());
            });
        }

        /// <summary>The upgrade script re-creates the procedures of the database named on the information page.</summary>
        [Fact]
        public void UpgradeYesRunsTheUpgradeScriptOnTheNamedDatabase()
        {
            // Dropping a procedure first makes its return at the end of the test the evidence that
            // the upgrade script ran on this database.
            mudoSql.Scalar(SetupSqlServer.ExistingDatabase, "DROP PROCEDURE dbo.usys_NASGetFilerSystemNamesS");
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Upgrade);
                // In an upgrade, Yes goes to the database information page instead of the
                // credentials page.
                first.rdbtnYes.Checked = true;
                Wizard.Click(first, "btnNext");
                DatabaseInformtion information = Wizard.Page<DatabaseInformtion>();
                FillServerCredentials(information, SetupSqlServer.Password);
                Wizard.Type(information, "txtSQLDBName", SetupSqlServer.ExistingDatabase);
                Wizard.Click(information, "btnNext");

                Assert.Same(Wizard.Page<InstallationStatus>(), Wizard.Visible());
                Assert.Contains(@"NASUpgrade.sql' on database '" + SetupSqlServer.ExistingDatabase + "'", Status());
                Assert.EndsWith("Database installation status: Successful" + Environment.NewLine, Status());
            });
            // OBJECT_ID returns NULL, read back as DBNull, when the procedure does not exist. The
            // check runs after `Wizard.Run` has returned, on the test's own thread.
            Assert.NotEqual(DBNull.Value, mudoSql.Scalar(SetupSqlServer.ExistingDatabase, "SELECT OBJECT_ID(N'dbo.usys_NASGetFilerSystemNamesS', N'P')"));
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessageAndStays()
        {
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Fresh);
                first.rdbtnYes.Checked = true;
                Wizard.Click(first, "btnNext");
                ServerCredentials credentials = Wizard.Page<ServerCredentials>();
                FillServerCredentials(credentials, "not the password");
                Wizard.Click(credentials, "btnNext");

                Assert.Single(Wizard.Messages);
                // Only the start of the message is fixed, because the rest is the server's own
                // login error text.
                Assert.StartsWith("Login failed for user '" + SetupSqlServer.User + "'.", Wizard.Messages[0]);
                Assert.Same(credentials, Wizard.Visible());
            });
        }

        /// <summary>Each failure is reported with its status, Next stays disabled, and no configuration is written.</summary>
        [Fact]
        public void StatusPageReportsEachFailureAndKeepsNextDisabled()
        {
            // This is the script the create-database step runs; the last two cases change it.
            string script = Path.Combine(Wizard.InstallPath, "Database", "NASDatabase.sql");
            Wizard.Run(delegate
            {
                // Each call starts the wizard again, sets the connection information directly
                // instead of through the pages, and runs Next from the create database stage. It
                // returns the status text after checking that Next is disabled.
                Func<string, string, string> install = delegate(string server, string database)
                {
                    Wizard.Start(Program.ENInstaltionModes.Fresh).Hide();
                    SetupFlow.sudoSQLInfo = mudoSql.ConInfo(database);
                    // The server name is set after ConInfo, so a case can point at a server the
                    // fixture does not serve.
                    SetupFlow.sudoSQLInfo.ServerName = server;
                    SetupFlow.CURRENT_SETUP_STAGE = (int)SetupFlow.SetupScreens.CreateDatabase;
                    SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
                    InstallationStatus status = Wizard.Page<InstallationStatus>();
                    Assert.Same(status, Wizard.Visible());
                    Assert.False(Wizard.Control<Navigation>(status, "navigation1").btnNext.Enabled);
                    return Status();
                };

                // Creating the fixture's existing database fails before any script runs.
                string text = install(mudoSql.ServerName, SetupSqlServer.ExistingDatabase);
                Assert.Contains("Database '" + SetupSqlServer.ExistingDatabase + "' already exists.", text);
                Assert.EndsWith("status: DatabaseAlreadyExist" + Environment.NewLine, text);

                // A host,port address the fixture does not listen on gives a plain connection
                // error.
                Assert.EndsWith("status: Error" + Environment.NewLine, install("127.0.0.1,1", "NASNoServer"));

                // The first batch is valid and the batch after GO is not, so the script fails
                // partway through.
                File.WriteAllText(script, "CREATE TABLE dbo.t (a int)" + Environment.NewLine + "GO" + Environment.NewLine + "NOT A STATEMENT");
                Assert.EndsWith("status: ErrorExecutingScript" + Environment.NewLine, install(mudoSql.ServerName, "NASBadScript"));

                // With the script deleted, the next test's constructor copies it back.
                File.Delete(script);
                text = install(mudoSql.ServerName, "NASNoScript");
                Assert.Contains("Script file not found: " + Wizard.InstallPath + @"\Database\NASDatabase.sql", text);
                Assert.EndsWith("status: ScriptFileNotFound" + Environment.NewLine, text);

                // None of the four failures wrote a configuration file.
                Assert.Empty(Directory.GetFiles(Path.Combine(Wizard.InstallPath, "Config")));
            });
        }
    }
}
