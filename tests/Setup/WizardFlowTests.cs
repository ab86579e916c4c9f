/*
 * Tests the wizard's paths that end before the database server or the service manager is reached:
 * argument checks in Main, Cancel and the upgrade No choice, empty-field messages, and Back
 * navigation. Each test restarts the wizard with `Wizard.Start` or jumps to a stage by setting
 * `SetupFlow.CURRENT_SETUP_STAGE` and calling ProcessSetupFlow. It then checks the collected
 * messages, the counted exit requests, `Program.bIsCancelSetup` and the single visible page. The
 * last test writes the machine ID and the encrypted configuration and reads them back with
 * `ReadDBConfigFile`, which `WizardDatabaseTests` also uses to check configurations.
 */
using System;
using System.IO;
using System.Xml;
using DatabaseConInfoSetup;
using NASSetupDelegate;
using Xunit;

namespace Security.Tests.Setup
{
    /// <summary>The wizard's paths that end before the database server or the service manager is reached, and
    /// the configuration files it writes, read back as the service reads them.</summary>
    public class WizardFlowTests
    {
        [Fact]
        public void WrongNumberOfArgumentsShowsTheMessageAndReturnsMinusOne()
        {
            Wizard.Run(delegate
            {
                // Hiding the first page leaves only the message box open while Main runs.
                Wizard.Start(Program.ENInstaltionModes.Fresh).Hide();
                Assert.Equal(-1, Program.Main(new[] { "0" }));
                Assert.Equal(new[] { " Wrong number of parameters.Requires one parameter to identify whether fresh installation or upgrade installation." }, Wizard.Messages);
            });
        }

        [Fact]
        public void UpgradeNoEndsTheSetupAtOnceWithExitCodeZero()
        {
            Wizard.Run(delegate
            {
                // In an upgrade, No means the database is kept, and the setup ends right away.
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Upgrade);
                first.rdbtnNo.Checked = true;
                Wizard.Click(first, "btnNext");

                Assert.Equal(1, Wizard.ExitRequests);
                // Start set the flag to true, and this path clears it, which the test name ties to
                // exit code zero.
                Assert.False(Program.bIsCancelSetup);
                Assert.Null(Wizard.Visible());
            });
        }

        [Fact]
        public void CancelEndsTheSetupWithExitCodeMinusOne()
        {
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Fresh);
                // The close is cancelled and counted, so the first page stays open and the test
                // can go on to the next page.
                Wizard.Click(first, "btnCancel");
                first.rdbtnYes.Checked = true;
                Wizard.Click(first, "btnNext");
                Wizard.Click(Wizard.Page<ServerCredentials>(), "btnCancel");

                // One exit request comes from each Cancel click.
                Assert.Equal(2, Wizard.ExitRequests);
                Assert.True(Program.bIsCancelSetup);
            });
        }

        [Fact]
        public void EmptyServerNameShowsTheMessageAndBackReturnsToTheFirstPage()
        {
            Wizard.Run(delegate
            {
                InstallDatabase first = Wizard.Start(Program.ENInstaltionModes.Fresh);
                // The first page has no page before it, so Back is disabled there.
                Assert.False(Wizard.Control<Navigation>(first, "navigation1").btnBack.Enabled);
                first.rdbtnYes.Checked = true;
                Wizard.Click(first, "btnNext");
                ServerCredentials credentials = Wizard.Page<ServerCredentials>();
                Assert.Same(credentials, Wizard.Visible());

                // A name made only of spaces counts as empty.
                Wizard.Type(credentials, "txtServer", "  ");
                Wizard.Click(credentials, "btnNext");
                Assert.Equal(new[] { "Please enter server name." }, Wizard.Messages);
                Assert.Same(credentials, Wizard.Visible());

                Wizard.Click(credentials, "btnBack");
                Assert.Same(first, Wizard.Visible());
                Assert.Equal((int)SetupFlow.SetupScreens.InstallDatabase, SetupFlow.CURRENT_SETUP_STAGE);
            });
        }

        [Fact]
        public void EmptyDatabaseNameShowsTheMessageAndStays()
        {
            Wizard.Run(delegate
            {
                Wizard.Start(Program.ENInstaltionModes.Fresh).Hide();
                // Calling Next from the credentials stage through ProcessSetupFlow reaches the
                // create database page without the credentials page's own checks.
                SetupFlow.CURRENT_SETUP_STAGE = (int)SetupFlow.SetupScreens.ServerCredentials;
                SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
                CreateDatabase page = Wizard.Page<CreateDatabase>();
                Assert.Same(page, Wizard.Visible());

                Wizard.Type(page, "txtSQLDBName", "");
                Wizard.Click(page, "btnNext");
                Assert.Equal(new[] { "Please enter database name." }, Wizard.Messages);
                Assert.Same(page, Wizard.Visible());
            });
        }

        /// <summary>In an upgrade the page before the status page is database information, not create database.</summary>
        [Fact]
        public void BackFromTheStatusPageInAnUpgradeReturnsToDatabaseInformation()
        {
            Wizard.Run(delegate
            {
                Wizard.Start(Program.ENInstaltionModes.Upgrade).Hide();
                SetupFlow.CURRENT_SETUP_STAGE = (int)SetupFlow.SetupScreens.InstallationStatus;
                // Back is sent to the flow directly, with the status page as the current stage.
                SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Back);
                Assert.Same(Wizard.Page<DatabaseInformtion>(), Wizard.Visible());
                Assert.Equal((int)SetupFlow.SetupScreens.DatabaseInformation, SetupFlow.CURRENT_SETUP_STAGE);
            });
        }

        /// <summary>DBConfig.cfg read back as BrateVio's ReadDBConfigFile reads it: the key is the GUID of MachineID.xml
        /// in the same folder. Characters XML escapes come back as typed.</summary>
        [Fact]
        public void ConfigurationFilesDecryptWithTheMachineIDToTheValuesGiven()
        {
            Wizard.Run(delegate
            {
                BLMDBConSQL info = new BLMDBConSQL();
                info.ServerName = "127.0.0.1";
                info.DatabaseName = "NAS & Co";
                info.ConnectionType = BLMDBConSQL.enumConType.enmSQL;
                info.UserName = "sa";
                // The database name and password use characters that XML escapes, to show they are
                // read back as typed.
                info.Password = "p<w>&\"'d";
                SetupFlow.sudoSQLInfo = info;
                // The machine ID file is written first because the configuration is encrypted with
                // its GUID.
                SetupFlow.CreateMachineIDXML();
                SetupFlow.CreateDBConfigFile();

                XmlNode config = ReadDBConfigFile(Path.Combine(Wizard.InstallPath, "Config"));
                Assert.Equal("127.0.0.1", config.SelectSingleNode("ServerName").InnerText);
                Assert.Equal("NAS & Co", config.SelectSingleNode("Database").InnerText);
                Assert.Equal("enmSQL", config.SelectSingleNode("ConnectionType").InnerText);
                Assert.Equal("sa", config.SelectSingleNode("UserName").InnerText);
                Assert.Equal("p<w>&\"'d", config.SelectSingleNode("Password").InnerText);
                // Writing both files shows no message box.
                Assert.Equal(new string[0], Wizard.Messages.ToArray());
            });
        }

        /// <summary>BrateVio's ReadDBConfigFile: the GUID from MachineID.xml, then PELNETORijndaelProvider.DecryptFile.</summary>
        internal static XmlNode ReadDBConfigFile(string configFolder)
        {
            BLDMachineIDFile machineID = new BLDMachineIDFile();
            machineID.Read(configFolder + "\\\\MachineID.xml");
            // The key stays empty if no machine ID section is found, and the assert below then
            // fails.
            Guid key = Guid.Empty;
            foreach (ISection section in machineID.Sections)
                if (section is TELLENORMachineIDSection)
                    key = new Guid(((TELLENORMachineIDSection)section).MachineGuid);
            Assert.Equal(SetupFlow.guidNAS, key);
            // Takes the MSSQL element from the decrypted document, which holds the connection
            // fields the callers check.
            return PELNETORijndaelProvider.DecryptFile(Path.Combine(configFolder, "DBConfig.cfg"), key).SelectSingleNode("MSSQL");
        }
    }
}
