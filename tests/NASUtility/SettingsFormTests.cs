/*
 * Drives NASUtility's settings form through SettingsFormDriver against one SettingsFixture
 * install, then checks what reached the database through BLBDBInfoConfig and, in one test, how the
 * service side reads a saved filer back. Each test opens the form, fills its controls, clicks its
 * buttons and reads the message boxes the driver recorded. The fixture's database is shared by the
 * whole class, so every filer test uses an IP address of its own and finds its filer by that
 * address, never by count. Stored is the common read-back: it finds a filer by IP and collects the
 * shared-path rows whose first column is that filer's IndividualSetID.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using BLPNASFilerHelper;
using BrateVio;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.NASUtility
{
    /// <summary>NASUtility's settings editor, driven through its own controls against the database and filer stand-ins.</summary>
    public class SettingsFormTests : IClassFixture<SettingsFixture>
    {
        /// <summary>
        /// One fixture is built for the whole class and shared by all its tests, so rows one test
        /// saves are still there in the next.
        /// </summary>
        private readonly SettingsFixture setup;

        public SettingsFormTests(SettingsFixture setup)
        {
            this.setup = setup;
        }

        /// <summary>
        /// Each call builds a new form on the fixture's DBConfig.cfg, which loads from the
        /// database; a test opens it twice to check what survives a restart.
        /// </summary>
        private SettingsFormDriver Open()
        {
            return new SettingsFormDriver(setup.ConfigPath);
        }

        /// <summary>Add, fill the editor, two shared paths, Save: the way a user adds a filer.</summary>
        private static void AddFiler(SettingsFormDriver form, string ip, string password)
        {
            // Add comes first and Save last, so the values typed in between are the ones saved for
            // this filer.
            form.Click("btnAddFiler");
            form.Set("txtIPAddress", ip);
            form.Set("txtMachineName", "FILER1");
            form.Set("txtFilerUserName", "root");
            form.Set("txtFilerPassword", password);
            form.Set("txtMatchTimeDiff", "30");
            // Rows go straight into the grid: column 0 is the UNC path, column 1 the filer's
            // volume path, the order the restart test reads them back in.
            DataGridView paths = form.Get<DataGridView>("dgvSharedPaths");
            paths.Rows.Add(@"\\" + ip + @"\data", "/vol/vol0/data");
            paths.Rows.Add(@"\\" + ip + @"\home", "/vol/vol1/home");
            form.Click("btnSaveFiler");
        }

        /// <summary>
        /// Reads all filers and all shared-path rows with a new BLBDBInfoConfig, so it sees the
        /// database, not the form's state. Returns null when no filer has the IP; then no row can
        /// match and sharedPaths stays empty.
        /// </summary>
        private static Settings Stored(string ip, out List<string[]> sharedPaths)
        {
            ArrayList rows;
            // GetNASLocalSettings returns the filers and hands back every shared-path row of every
            // filer through rows.
            List<Settings> filers = new BLBDBInfoConfig().GetNASLocalSettings(out rows);
            Settings filer = filers.Find(s => s.IPAddress == ip);
            sharedPaths = new List<string[]>();
            foreach (string[] row in rows)
            {
                // Column 0 of a row is the owning filer's IndividualSetID as text, so the id is
                // compared as a string.
                if (filer != null && row[0] == filer.IndividualSetID.ToString())
                    sharedPaths.Add(row);
            }
            return filer;
        }

        /// <summary>
        /// The first form adds and saves; the second, a separate instance, must load the same filer
        /// and fields back from the database.
        /// </summary>
        [Fact]
        public void AddedFilerShowsAfterARestartWithItsSharedPaths()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.11", "pa55word");
                Assert.Equal("The filer settings are saved.", form.LastMessage);
            }

            using (SettingsFormDriver form = Open())
            {
                Assert.True(form.SelectFiler("127.0.0.11"));
                form.Click("btnEditFiler");
                Assert.Equal("FILER1", form.Get<TextBox>("txtMachineName").Text);
                Assert.Equal("30", form.Get<TextBox>("txtMatchTimeDiff").Text);
                DataGridView paths = form.Get<DataGridView>("dgvSharedPaths");
                Assert.Equal(@"\\127.0.0.11\data", paths.Rows[0].Cells[0].Value);
                Assert.Equal("/vol/vol1/home", paths.Rows[1].Cells[1].Value);
                // Exactly two paths came back: the third row is the grid's empty new-row line, so
                // an extra stored path would fail here.
                Assert.True(paths.Rows[2].IsNewRow);
            }
        }

        /// <summary>BrateVio's decryption of cisPassword: AES, key "&lt;ENCRYPTION-KEY&gt;", IV "NETAPPSRVCONNECT", base64.</summary>
        private static string EncryptedAsTheServiceReadsIt(string password)
        {
            // Encrypts the way the service's reader decrypts: UTF-8 bytes, RijndaelManaged with
            // its default mode and padding, ASCII key and IV, base64 text. The IV is fixed, so one
            // password always gives the same text and can be compared with the stored value.
            byte[] plain = Encoding.UTF8.GetBytes(password);
            using (RijndaelManaged aes = new RijndaelManaged())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Encoding.ASCII.GetBytes("<ENCRYPTION-KEY>"), Encoding.ASCII.GetBytes("NETAPPSRVCONNECT")))
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
        }

        [Fact]
        public void TheServiceReadsTheSavedFilerWithItsPasswordAndSharedPaths()
        {
            using (SettingsFormDriver form = Open())
                AddFiler(form, "127.0.0.12", "pa55word");

            List<string[]> paths;
            // The stored LocalPassword must be exactly this encryption, so the editor and the
            // service agree on the format.
            Assert.Equal(EncryptedAsTheServiceReadsIt("pa55word"), Stored("127.0.0.12", out paths).LocalPassword);
            // Loads the connection from the install's encrypted DBConfig.cfg before the static
            // service-side reads that follow.
            Assert.True(BLBDBInfoConfig.ReadDBConfigFile(setup.ConfigPath, false));
            NASSettings service = null;
            // Keeps the filer with this test's IP; if none is found service stays null and the
            // next assertion throws.
            foreach (NASSettings filer in BLBDBInfoConfig.GetCommonSettingsFromDB())
            {
                if (filer.mstrIPAddress == "127.0.0.12")
                    service = filer;
            }
            // The service side gets the plain password back, so it decrypts what the editor
            // stored.
            Assert.Equal("pa55word", service.mstrPassword);
            Assert.Equal("FILER1", service.mstrMachineName);
            // Shared paths are filled into the settings object by a separate call; the dictionary
            // is keyed by UNC path with the volume path as value.
            BLBDBInfoConfig.FillSharedPathCollectionFromDB(service);
            Assert.Equal(2, service.mNASSharedPathDictionary.Count);
            Assert.Equal("/vol/vol1/home", service.mNASSharedPathDictionary[@"\\127.0.0.12\home"]);
        }

        [Fact]
        public void EditedFilerIsSavedWithItsNewSharedPaths()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.13", "pa55word");
                Assert.True(form.SelectFiler("127.0.0.13"));
                form.Click("btnEditFiler");
                form.Set("txtMachineName", "FILER2");
                // Removing row 0 drops the data path, leaving only the home path for Save to
                // store.
                form.Get<DataGridView>("dgvSharedPaths").Rows.RemoveAt(0);
                form.Click("btnSaveFiler");
                Assert.Equal("The filer settings are saved.", form.LastMessage);
            }

            List<string[]> paths;
            Settings stored = Stored("127.0.0.13", out paths);
            Assert.Equal("FILER2", stored.MachineName);
            // Column 1 is the UNC path; the whole list must be exactly the home path, so the
            // removed path must be gone from the database, not only absent from the grid.
            Assert.Equal(new[] { @"\\127.0.0.13\home" }, paths.ConvertAll(p => p[1]).ToArray());
        }

        [Fact]
        public void DeletedFilerIsGoneWithItsSharedPaths()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.14", "pa55word");
                Assert.True(form.SelectFiler("127.0.0.14"));
                // The list refreshes at once: the filer is gone without reopening the form.
                form.Click("btnDeleteFiler");
                Assert.False(form.SelectFiler("127.0.0.14"));
            }

            List<string[]> paths;
            Assert.Null(Stored("127.0.0.14", out paths));
        }

        [Fact]
        public void DeleteWithCredentialsTheDatabaseRefusesNamesTheLoginFailure()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.17", "pa55word");
                // ReadFile returns the profile that every later call connects with.
                BLBDBInfoConfig.ReadFile(setup.ConfigPath, false).Password = "not the password";
                Assert.True(form.SelectFiler("127.0.0.17"));
                form.Click("btnDeleteFiler");
                // The form's prefix is followed by the SQL Server error text, here a login failure
                // for the changed password.
                Assert.StartsWith("The filer could not be deleted: Login failed", form.LastMessage);
            }
        }

        [Fact]
        public void AConfigurationThatDoesNotDecryptLeavesTheConnectionReadBefore()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.18", "pa55word");
                // The result of ReadFile is ignored; only its effect on the connection matters,
                // and Stored must still reach the fixture's database.
                BLBDBInfoConfig.ReadFile(setup.InstallFolder + "\\Config\\Missing.cfg", false);
                List<string[]> paths;
                Assert.NotNull(Stored("127.0.0.18", out paths));
            }
        }

        [Fact]
        public void CommonSettingsRoundTripAndKeepTheFilersSharedPaths()
        {
            using (SettingsFormDriver form = Open())
            {
                AddFiler(form, "127.0.0.15", "pa55word");
                // chkLogForDB is checked and chkLogForService left as loaded; after reopening, the
                // first must be checked and the second not.
                form.Get<CheckBox>("chkLogForDB").Checked = true;
                form.Set("txtLogLifeCycle", "7");
                form.Set("txtArchiveUnmatched", "3");
                form.Set("txtDeleteUnmatched", "9");
                form.Set("txtEvtLogReaderThreshold", "250");
                form.Set("txtFileWatcherThreshold", "260");
                form.Click("btnSaveCommon");
                Assert.Equal("The common settings are saved.", form.LastMessage);
            }

            using (SettingsFormDriver form = Open())
            {
                Assert.True(form.Get<CheckBox>("chkLogForDB").Checked);
                Assert.False(form.Get<CheckBox>("chkLogForService").Checked);
                Assert.Equal("7", form.Get<TextBox>("txtLogLifeCycle").Text);
                Assert.Equal("9", form.Get<TextBox>("txtDeleteUnmatched").Text);
                Assert.Equal("260", form.Get<TextBox>("txtFileWatcherThreshold").Text);
            }
            // The common settings are saved by writing back a filer as it was read.
            foreach (Settings filer in new BLBDBInfoConfig().GetNASLocalSettings(out ArrayList rows))
            {
                // Each filer the common save wrote back is looked up by IP; its paths must still
                // carry its own UNC prefix and a volume path.
                List<string[]> paths;
                Settings stored = Stored(filer.IPAddress, out paths);
                Assert.Equal(filer.IPAddress, stored.IPAddress);
                Assert.All(paths, p => Assert.StartsWith(@"\\" + filer.IPAddress + @"\", p[1]));
                Assert.All(paths, p => Assert.StartsWith("/vol/", p[2]));
            }
        }

        [Fact]
        public void ADatabaseWithoutCommonSettingsShowsTheDefaults()
        {
            // A second database and install folder under the fixture's folder, so the fixture's
            // Dispose deletes this folder along with the rest.
            string config = setup.Install(Path.Combine(setup.InstallFolder, "Empty"), "NASEmpty");

            using (SettingsFormDriver form = new SettingsFormDriver(config))
            {
                Assert.Empty(form.Get<ListView>("lstFilers").Items);
                // With no common settings in the database the form shows the Settings constants as
                // defaults.
                Assert.Equal(Settings.NETAPPS_LOG_LIFE_CYCLE.ToString(), form.Get<TextBox>("txtLogLifeCycle").Text);
                Assert.Equal(Settings.NETAPS_DELETE_UNMATCHED_RECORDS.ToString(), form.Get<TextBox>("txtDeleteUnmatched").Text);
                Assert.Equal(Settings.NETAPP_THRESHOLD_FOR_WATCHER_PROCESS.ToString(), form.Get<TextBox>("txtFileWatcherThreshold").Text);
            }
        }

        [Fact]
        public void NonNumericFieldIsNamedAndNothingIsSaved()
        {
            using (SettingsFormDriver form = Open())
            {
                // Only the IP and one non-numeric field are filled; validation stops Save, and the
                // message names the field by its words.
                form.Click("btnAddFiler");
                form.Set("txtIPAddress", "127.0.0.16");
                form.Set("txtDaysToKeepEvtFiles", "a week");
                form.Click("btnSaveFiler");
                Assert.Equal("Please enter a whole number for Days To Keep Evt Files.", form.LastMessage);
            }

            List<string[]> paths;
            // Null shows validation stopped the save before any row was written.
            Assert.Null(Stored("127.0.0.16", out paths));
        }

        [Fact]
        public void TestConnectionSaysWhetherTheDatabaseAnswers()
        {
            using (SettingsFormDriver form = Open())
            {
                // The server name comes from DBConfig.cfg, which Install wrote from the fixture's
                // server, the same one as its master connection.
                Assert.Equal(setup.Server.ConInfo("master").ServerName, form.Get<TextBox>("txtServer").Text);
                form.Click("btnTestConnection");
                Assert.Equal("Connected successfully.", form.LastMessage);

                // Only the password box changes, so Test Connection works from the typed values,
                // not from the saved file.
                form.Set("txtPassword", "not the password");
                form.Click("btnTestConnection");
                Assert.StartsWith("Could not connect to the database", form.LastMessage);
            }
        }

        [Fact]
        public void SaveWritesTheConnectionToDBConfig()
        {
            // A copy of the config in its own folder with MachineID.xml beside it, since the file
            // is encrypted with that machine ID; saving here leaves the fixture's config as it
            // was.
            string config = setup.InstallFolder + "\\Other\\Config\\DBConfig.cfg";
            Directory.CreateDirectory(Path.Combine(setup.InstallFolder, "Other", "Config"));
            File.Copy(Path.Combine(setup.InstallFolder, "Config", "MachineID.xml"), Path.Combine(setup.InstallFolder, "Other", "Config", "MachineID.xml"));
            File.Copy(setup.ConfigPath, config);

            using (SettingsFormDriver form = new SettingsFormDriver(config))
            {
                // Only the database name changes; the server, user and password stay as the form
                // loaded them.
                form.Set("txtSQLDBName", "master");
                form.Click("btnSaveDatabase");
                // Contains rather than LastMessage, because the error messages of the reload come
                // after the save message.
                Assert.Contains("The database connection information is saved.", form.Messages);
                // The settings are then read from that database, which holds none of their tables.
                foreach (string procedure in new[] { "usys_NASGetFilerSystemNamesS", "usys_NASIndividualSettingsS", "usys_NASCommonSettingsS" })
                    Assert.Contains(form.Messages, m => m.Contains("Could not find stored procedure '" + procedure + "'"));
            }

            // Reading the saved file back shows it was written in a form ReadFile accepts, with
            // the fixture's user, password and connection type kept.
            BLMDBConSQL saved = BLBDBInfoConfig.ReadFile(config, false);
            Assert.Equal("master", saved.DatabaseName);
            Assert.Equal(SqlServerFixture.User, saved.UserName);
            Assert.Equal(SqlServerFixture.Password, saved.Password);
            Assert.Equal(BLMDBConSQL.enumConType.enmSQL, saved.ConnectionType);
        }

        [Fact]
        public void InSetupModeTheConnectionIsReadOnly()
        {
            // true sets IsSetup: the connection fields and their Save button are disabled, while
            // testing the connection stays possible.
            using (SettingsFormDriver form = new SettingsFormDriver(setup.ConfigPath, true))
            {
                Assert.False(form.Get<TextBox>("txtServer").Enabled);
                Assert.False(form.Get<Button>("btnSaveDatabase").Enabled);
                Assert.True(form.Get<Button>("btnTestConnection").Enabled);
            }
        }

        [Fact]
        public void TestFilerSucceedsWithTheRightPasswordOnly()
        {
            using (SettingsFormDriver form = Open())
            {
                form.Click("btnAddFiler");
                form.Set("txtIPAddress", "127.0.0.1");
                form.Set("txtFilerUserName", "root");
                form.Set("txtFilerPassword", "filer-secret");
                form.Click("btnTestFiler");
                Assert.Equal("Connected to the filer successfully.", form.LastMessage);

                // The second try differs only in the password, so its failure shows the password
                // is checked.
                form.Set("txtFilerPassword", "wrong");
                form.Click("btnTestFiler");
                Assert.StartsWith("Could not connect to the filer", form.LastMessage);
            }
        }
    }
}
