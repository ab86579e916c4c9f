/*
 * Runs CFSHelper's load-and-match cycle against a new database per test. UseNewDatabase adds one
 * filer through usys_NASIndividualSettingsI and points BrateVio's static configuration at that
 * database; the tests then write watcher and Evt data files under the install's FilerData folder,
 * and IsInsertedintoDB loads them, removing the loaded files and moving a file that fails to load
 * into Suspect\<device>. GetMatchRecordsFromDB then gives the watcher and audit lines that paired
 * up. The last tests call CFSHelper's private WriteToEventLog by reflection on hand-built tables
 * and read back only the entries that call added to the "NAS Auditing" log.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BrateVio;
using Security.Tests.Database;
using Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>
    /// CFSHelper's cycle: the data files under &lt;install&gt;\FilerData loaded through BrateVio's BulkInsert*Data, the
    /// pairs read back through GetMatchRecordsFromDB, and each pair written into the "NAS Auditing" event log.
    /// </summary>
    public class LoadMatchAndEventTests : IClassFixture<NASDatabaseFixture>
    {
        private static readonly DateTime Time = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);
        /// <summary>
        /// Two GetDirectoryName calls give the parent of the folder holding the CFSHelper assembly;
        /// FilerData and Suspect are looked for there.
        /// </summary>
        private static readonly string Install = Path.GetDirectoryName(Path.GetDirectoryName(typeof(CFSHelper).Assembly.Location));
        private readonly NASDatabaseFixture server;

        public LoadMatchAndEventTests(NASDatabaseFixture server)
        {
            this.server = server;
        }

        /// <summary>A database with one filer (device 1, match window 10 s), named in a plain DBConfig file that BrateVio reads.</summary>
        private string UseNewDatabase()
        {
            // A new database from the script on each call, so tests sharing the fixture's server
            // never see each other's filers.
            string connection = server.CreateDatabase();
            using (SqlConnection sql = new SqlConnection(connection))
            {
                sql.Open();
                SqlCommand command = new SqlCommand("usys_NASIndividualSettingsI", sql);
                command.CommandType = CommandType.StoredProcedure;
                // Pairs of parameter name and value: among them an empty cisPassword, file system
                // id 1, a match window of 10 and 1 day to keep Evt files.
                object[] values = { "@cisIPAddress", "127.0.0.1", "@cisMajorVersion", 1, "@cisMinorVersion", 7, "@cisUserName", "root",
                    "@cisPassword", "", "@cisMatchTimeDiff", 10, "@cisEventReaderDelay", 1, "@cisEvtLogPath", "\\etc$\\log",
                    "@cisMachineName", "FILER1", "@cisFilerSystemID", 1, "@cisDaysToKeepEvtFiles", 1,
                    "@cisReaderThreadSleepIntervalInMilliseconds", 4, "@cisReaderThreadWhileLoopSleepIntervalInMilliseconds", 4, "@cisAuditing", true };
                for (int i = 0; i < values.Length; i += 2)
                    command.Parameters.AddWithValue((string)values[i], values[i + 1]);
                command.ExecuteNonQuery();
            }
            // The plain config is built from the connection string's parts, read by the static
            // ReadDBConfigFile and then deleted, so the later static calls work from what was
            // read.
            SqlConnectionStringBuilder parts = new SqlConnectionStringBuilder(connection);
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<MSSQL><ServerName>" + parts.DataSource + "</ServerName><Database>" + parts.InitialCatalog
                + "</Database><ConnectionType>enmSQL</ConnectionType><UserName>" + parts.UserID + "</UserName><Password>" + parts.Password + "</Password></MSSQL>");
            Assert.True(BLBDBInfoConfig.ReadDBConfigFile(config, true));
            File.Delete(config);
            return connection;
        }

        [Fact]
        public void AFilerOfATypeNamedInMixedCaseIsLoaded()
        {
            using (SqlConnection sql = new SqlConnection(UseNewDatabase()))
            {
                sql.Open();
                // The name of the WelneBex.NASEnumCFSType member NASFilerService starts that type's reader for.
                SqlCommand command = new SqlCommand("INSERT INTO dbo.tblsysCfgFileSystem (cfsFileSystemID, cfsFileSystemName) VALUES (5, @name)", sql);
                // File system id 5, named in the exact mixed case of the enum member.
                command.Parameters.AddWithValue("@name", "cfsePowerShell");
                command.ExecuteNonQuery();
                // The filer moved to that type, with its password stored as the settings editor stores it.
                command = new SqlCommand("UPDATE dbo.tblsysCfgIndividualSet SET cisFilerSystemID = 5, cisPassword = @password", sql);
                // The password is stored encrypted by GetEncryptedString, as the editor stores it,
                // so reading the filer back can decrypt it.
                command.Parameters.AddWithValue("@password", BLBDBInfoConfig.GetEncryptedString("root"));
                command.ExecuteNonQuery();
            }

            ArrayList filers = BLBDBInfoConfig.GetCommonSettingsFromDB();

            Assert.NotNull(filers);
            // Exactly one filer, a NASSettings whose menmType came from the file-system name.
            Assert.Equal(WelneBex.NASEnumCFSType.cfsePowerShell, Assert.IsType<BLPNASFilerHelper.NASSettings>(Assert.Single(filers)).menmType);
        }

        [Fact]
        public void TheFilersDataFilesAreLoadedRemovedAndMatched()
        {
            UseNewDatabase();
            // A random machine folder name, so files from other runs under the same install are
            // not picked up.
            string machine = "NASTEST" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Install, "FilerData", machine);
            Directory.CreateDirectory(Path.Combine(folder, "WatcherData"));
            Directory.CreateDirectory(Path.Combine(folder, "EvtLog"));
            // The lines as CFSAudit.WriteToDB and JALTETRANetApp.WriteToFile write them (see WatcherLineTests, EvtReadingTests).
            File.WriteAllLines(Path.Combine(folder, "WatcherData", "Wat1.dat"), new[] {
                @"|1|12/13/2026 10:30:02 AM|NewFile|256|\vol\vol0\data\report.txt|-|\\127.0.0.1\data\report.txt",
                @"|1|12/13/2026 10:30:02 AM|NewFile|256|\vol\vol0\data\unaudited.txt|-|\\127.0.0.1\data\unaudited.txt" });
            File.WriteAllLines(Path.Combine(folder, "EvtLog", "Evt1.dat"), new[] {
                "|1|12/13/2026 10:30:00 AM|560|/vol/vol0/data/report.txt|alice|192.168.1.20|FILER1|S-1-5-21-1004336348-1177238915-682003330-1001|CORP|SuccessAudit|WriteData (or AddFile)" });
            // An empty watcher file, which must be removed as well.
            File.WriteAllText(Path.Combine(folder, "WatcherData", "Wat2.dat"), "");
            try
            {
                // Maps the machine folder to device 1, the id the matches are then read with.
                CFSHelper helper = new CFSHelper(new Hashtable { { machine, 1 } });
                Assert.True(helper.IsInsertedintoDB());

                // Every .dat file, loaded or empty, is gone, and no Suspect folder for device 1
                // means nothing failed to load.
                Assert.Empty(Directory.GetFiles(folder, "*.dat", SearchOption.AllDirectories));
                Assert.False(Directory.Exists(Path.Combine(Install, "Suspect", "1")));
                DataTable matched = new BLBDBInfoConfig().GetMatchRecordsFromDB(1).Tables[0];
                Assert.Equal(1, matched.Rows.Count);
                object[] row = matched.Rows[0].ItemArray;
                // Column 0 is the audit line's 10:30:00, not the watcher's 10:30:02; the database
                // value comes back without a kind, so it is marked UTC to compare with Time.
                Assert.Equal(Time, DateTime.SpecifyKind(Convert.ToDateTime(row[0]), DateTimeKind.Utc));
                Assert.Equal("256", row[1].ToString());
                // Columns 3 to 10: the new name "-", user, client, machine, the watcher line's UNC
                // path, SID, domain and entry type.
                Assert.Equal(new object[] { "-", "alice", "192.168.1.20", "FILER1", @"\\127.0.0.1\data\report.txt", "S-1-5-21-1004336348-1177238915-682003330-1001", "CORP", "SuccessAudit" },
                    row.Skip(3).Take(8).ToArray());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFileThatFailsToLoadIsKeptInSuspectAndRemoved(bool nameAlreadyInSuspect)
        {
            UseNewDatabase();
            string machine = "NASTEST" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Install, "FilerData", machine, "WatcherData");
            Directory.CreateDirectory(folder);
            // A line cut short (as by a full disk): the bulk load fails.
            File.WriteAllLines(Path.Combine(folder, "Wat1.dat"), new[] { @"|1|12/13/2026 10:30:02 AM|NewFile|256|\vol\vol0\data\a" });
            // A device id of its own, so the Suspect folder is this test's.
            int device = new Random().Next(100000, 999999);
            // The Suspect folder for this device, under the install folder.
            string suspect = Path.Combine(Install, "Suspect", device.ToString());
            if (nameAlreadyInSuspect)
            {
                // As an earlier failed load of that name left it.
                Directory.CreateDirectory(suspect);
                // A file of the same name with other content, to see what happens to it.
                File.WriteAllText(Path.Combine(suspect, "Wat1.dat"), "earlier");
            }
            try
            {
                new CFSHelper(new Hashtable { { machine, device } }).IsInsertedintoDB();

                Assert.False(File.Exists(Path.Combine(folder, "Wat1.dat")));
                // In both cases the suspect file holds the failed line, so an earlier file of that
                // name is replaced.
                Assert.StartsWith("|1|12/13/2026", File.ReadAllText(Path.Combine(suspect, "Wat1.dat")));
            }
            finally
            {
                // Removes the whole machine folder, not only WatcherData.
                Directory.Delete(Path.Combine(Install, "FilerData", machine), true);
                if (Directory.Exists(suspect))
                    Directory.Delete(suspect, true);
            }
        }

        /// <summary>CFSHelper.WriteToEventLog for rows as usys_GetMatchedRecord gives them, into Mono's event log store.</summary>
        private static EventLogEntry[] Write(params object[][] rows)
        {
            // Eleven columns, column 0 a DateTime and the rest strings, in the order Row fills
            // them.
            DataTable table = new DataTable();
            for (int i = 0; i < 11; i++)
                table.Columns.Add("c" + i, i == 0 ? typeof(DateTime) : typeof(string));
            foreach (object[] row in rows)
                table.Rows.Add(row);
            DataSet data = new DataSet();
            data.Tables.Add(table);
            // The log and source as NASFilerService.OnStart creates them.
            if (!EventLog.SourceExists("NASAUDITING"))
                EventLog.CreateEventSource("NASAUDITING", "NAS Auditing");
            // Entries already in the log are counted first, so only those this call writes are
            // returned.
            int before = new EventLog("NAS Auditing").Entries.Count;
            // An empty machine table; only the private WriteToEventLog is used.
            CFSHelper helper = new CFSHelper(new Hashtable());
            typeof(CFSHelper).GetMethod("WriteToEventLog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, new object[] { data });
            return new EventLog("NAS Auditing").Entries.Cast<EventLogEntry>().Skip(before).ToArray();
        }

        private static object[] Row(string id, string newName, string node, string entryType)
        {
            // Order: time, event id as text, server path, new name, user, client node, machine,
            // UNC path, SID, domain, entry type.
            return new object[] { new DateTime(2026, 12, 13, 10, 30, 0), id, @"\vol\vol0\data\a.txt", newName, "alice", node, "FILER1",
                @"\\127.0.0.1\data\a.txt", "S-1-5-21-1004336348-1177238915-682003330-1001", "CORP", entryType };
        }

        [Fact]
        public void AMatchedRenameIsWrittenNamingTheFilesOnTheServerTheUserAndTheDomain()
        {
            EventLogEntry entry = Assert.Single(Write(Row("258", @"\\127.0.0.1\data\b.txt", "192.168.1.20", "SuccessAudit")));

            Assert.Equal(258, entry.InstanceId);
            Assert.Equal(EventLogEntryType.SuccessAudit, entry.EntryType);
            Assert.Equal("NASAUDITING", entry.Source);
            Assert.Contains("NAS Data: Renaming", entry.ReplacementStrings[0]);
            Assert.Equal(new[] { @"\\FILER1\data\a.txt", @"\\FILER1\data\b.txt", "alice", "192.168.1.20", "FILER1", "S-1-5-21-1004336348-1177238915-682003330-1001", "CORP" },
                entry.ReplacementStrings.Skip(2).Take(7).ToArray());
        }

        [Fact]
        public void RepeatedRowsAreWrittenOnceAndADeletionFromAnUnknownNodeNotAtAll()
        {
            // Two identical 259 rows give one entry; of the two 257 rows the one with node "-"
            // gives none, so the ids written are 259 then 257.
            EventLogEntry[] entries = Write(
                Row("259", "-", "192.168.1.20", "FailureAudit"), Row("259", "-", "192.168.1.20", "FailureAudit"),
                Row("257", "-", "-", "SuccessAudit"), Row("257", "-", "192.168.1.20", "SuccessAudit"));

            Assert.Equal(new long[] { 259, 257 }, entries.Select(entry => entry.InstanceId));
            Assert.Equal(EventLogEntryType.FailureAudit, entries[0].EntryType);
        }
    }
}
