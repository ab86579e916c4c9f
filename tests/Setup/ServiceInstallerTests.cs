/*
 * Tests the service installer against the `sc` command on PATH, both called directly and through
 * the wizard's service page. Each test sets `SC_REGISTRY` to its own new temporary folder, so the
 * `sc` processes it starts inherit a service list that starts out empty. Dispose puts the old
 * value back and deletes the folder. `QueryConfig` reads a service's settings back as `sc qc`
 * prints them, and `WizardDatabaseTests` uses it too. The page tests reach the service page
 * through `SetupFlow` and click through it with `Wizard`.
 */
using System;
using System.Diagnostics;
using System.IO;
using BLPServiceInstaller;
using NASSetupDelegate;
using Xunit;

namespace Security.Tests.Setup
{
    /// <summary>BLPServiceInstaller driving the Service Control Manager stand-in (stubs/sc on PATH, env.sh), and the
    /// wizard's service page on top of it. Each test has its own service registry (SC_REGISTRY).</summary>
    public class ServiceInstallerTests : IDisposable
    {
        private readonly string mstrRegistry = Path.Combine(Path.GetTempPath(), "setup-scm-" + Path.GetRandomFileName());
        /// <summary>
        /// Saved so that Dispose can restore the variable, since setting it changes it for the
        /// whole process.
        /// </summary>
        private readonly string mstrEnvRegistry = Environment.GetEnvironmentVariable("SC_REGISTRY");

        public ServiceInstallerTests()
        {
            // Set before any `sc` process is started, so every process this test starts inherits
            // the per-test folder.
            Environment.SetEnvironmentVariable("SC_REGISTRY", mstrRegistry);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SC_REGISTRY", mstrEnvRegistry);
            // A missing folder raises DirectoryNotFoundException, which is an IOException, so a
            // test that never registered anything still disposes without error.
            try { Directory.Delete(mstrRegistry, true); } catch (IOException) { }
        }

        /// <summary>The service's settings as `sc qc` prints them.</summary>
        internal static string QueryConfig(string service)
        {
            ProcessStartInfo start = new ProcessStartInfo("sc", "qc " + service);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process sc = Process.Start(start))
            {
                // All output is read before WaitForExit, because waiting first can block if the
                // redirected pipe fills up.
                string output = sc.StandardOutput.ReadToEnd();
                sc.WaitForExit();
                return output;
            }
        }

        private static TELLENORServiceInfo Info(string exe)
        {
            TELLENORServiceInfo info = new TELLENORServiceInfo();
            info.ExecutablePath = exe;
            info.ServiceName = "LTA_NAS_Service";
            info.ServiceDisplayName = "LT Auditor+ NAS Service";
            // The asserts that expect `SERVICE_START_NAME : LocalSystem` depend on this default.
            info.IsLocalSystemAccount = true;
            return info;
        }

        /// <summary>The service page, reached from the status page of an upgrade.</summary>
        private static ServiceInstaller ServicePage()
        {
            // Hiding the first page leaves the service page as the only visible page once Next has
            // run.
            Wizard.Start(Program.ENInstaltionModes.Upgrade).Hide();
            // Pretending the status page is current lets Next move straight to the service page
            // without a database.
            SetupFlow.CURRENT_SETUP_STAGE = (int)SetupFlow.SetupScreens.InstallationStatus;
            SetupFlow.ProcessSetupFlow(SetupFlow.SetupAction.Next);
            return Wizard.Page<ServiceInstaller>();
        }

        [Fact]
        public void InstallerReturnsTheServiceManagersWin32Codes()
        {
            PELNETOServiceInstaller installer = new PELNETOServiceInstaller();
            TELLENORServiceInfo info = Info(@"C:\NAS\Bin\BLPNASFilerService.exe");

            // The per-test folder starts empty, so nothing is registered yet.
            Assert.False(installer.CheckServiceInstalled(info.ExecutablePath, info.ServiceName));
            // Changing the settings of a service that is not registered returns 1060, not 0.
            Assert.Equal(1060, installer.ModifyServiceSettings(info));
            Assert.Equal(0, installer.InstallService(info));
            Assert.True(installer.CheckServiceInstalled(info.ExecutablePath, info.ServiceName));
            // Registering the same service again returns 1073.
            Assert.Equal(1073, installer.InstallService(info));
            Assert.Contains("SERVICE_START_NAME : LocalSystem", QueryConfig(info.ServiceName));

            info.IsLocalSystemAccount = false;
            // The account name and the password both contain spaces, so the assert on the start
            // name shows the name reached `sc` as a single value.
            info.ServiceAccount = @"DOMAIN\nas user";
            info.Password = "secret word";
            Assert.Equal(0, installer.ModifyServiceSettings(info));
            string config = QueryConfig(info.ServiceName);
            Assert.Contains(@"BINARY_PATH_NAME   : C:\NAS\Bin\BLPNASFilerService.exe", config);
            Assert.Contains(@"SERVICE_START_NAME : DOMAIN\nas user", config);
            // The start type reported after the change is automatic.
            Assert.Contains("AUTO_START", config);
        }

        /// <summary>The page's checks run before anything is registered: a failed one keeps the page open. Under Mono no
        /// account name maps to a SID, so "This Account" ends at the account check.</summary>
        [Fact]
        public void ServicePageChecksTheAccountBeforeRegistering()
        {
            Wizard.Run(delegate
            {
                ServiceInstaller page = ServicePage();
                // Fields are found by name through reflection, so renaming a designer control
                // breaks this test.
                Wizard.Control<System.Windows.Forms.RadioButton>(page, "rdbThisAccount").Checked = true;
                Wizard.Type(page, "txtThisAccount", "svc");
                Wizard.Type(page, "txtPassword", "a");
                Wizard.Type(page, "txtConfirmPassword", "b");

                // The first Next fails on the password mismatch. The second Next, after the
                // confirmation matches, fails on the account name.
                Wizard.Click(page, "btnNext");
                Wizard.Type(page, "txtConfirmPassword", "a");
                Wizard.Click(page, "btnNext");

                Assert.Equal(new[] { "Confirm password mismatch.", "Invalid account name." }, Wizard.Messages);
                // `sc qc` still reports failure 1060, which shows the page's checks stopped it
                // before any registration.
                Assert.Contains("FAILED 1060", QueryConfig("LTA_NAS_Service"));
                Assert.Equal(0, Wizard.ExitRequests);
                Assert.Same(page, Wizard.Visible());
                // Pages are shared across tests, so the radio choice is set back to LocalSystem
                // for the tests that follow.
                Wizard.Control<System.Windows.Forms.RadioButton>(page, "rdbLocalSystem").Checked = true;
            });
        }

        /// <summary>An installed service is changed only when the user clicks OK; Cancel changes and reports nothing.</summary>
        [Fact]
        public void ServicePageAsksBeforeChangingAnInstalledService()
        {
            PELNETOServiceInstaller installer = new PELNETOServiceInstaller();
            // The service is registered first under a different path, so the page finds it already
            // installed.
            Assert.Equal(0, installer.InstallService(Info("old.exe")));
            Wizard.Run(delegate
            {
                ServiceInstaller page = ServicePage();

                // The timer in `Wizard` gives this answer to the question the page asks.
                Wizard.Answer = System.Windows.Forms.DialogResult.Cancel;
                Wizard.Click(page, "btnNext");
                Assert.Single(Wizard.Messages);
                Assert.StartsWith("This service is allready installed on this machine.", Wizard.Messages[0]);
                // After Cancel, the registered path is unchanged.
                Assert.Contains("BINARY_PATH_NAME   : old.exe", QueryConfig("LTA_NAS_Service"));

                Wizard.Messages.Clear();
                Wizard.Answer = System.Windows.Forms.DialogResult.OK;
                Wizard.Click(page, "btnNext");
                // Index 0 is the same question asked again, and index 1 is the success message
                // that follows OK.
                Assert.Equal("The 'LTA_NAS_Service' service registered successfully.", Wizard.Messages[1]);
                Assert.Contains(@"\Bin\BLPNASFilerService.exe", QueryConfig("LTA_NAS_Service"));
            });
        }
    }
}
