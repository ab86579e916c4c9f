/*
 * Runs the NAS database script in a fresh database for each test and calls every stored procedure
 * with the parameters its callers pass and reads it the way they read it, by column position or by
 * name. The class fixture is shared by all tests, but each test calls CreateDatabase, so rows from
 * one test never reach another. Procedure and Fill are the common helpers. SaveFiler and
 * SaveCommonSettings save settings as the editor does. EvtLine and WatcherLine build the
 * pipe-delimited lines that the bulk insert procedures load before the match procedure pairs them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Security.Tests.Database
{
    /// <summary>
    /// Database/NASDatabase.sql on the SQL Server stand-in, through SqlClient: every procedure called the way its
    /// caller calls it (BrateVio's settings side, BrateVio's service side, the service's CFSHelper) and read as the caller reads it.
    /// </summary>
    public class NASDatabaseTests : IClassFixture<NASDatabaseFixture>
    {
        private readonly NASDatabaseFixture server;

        public NASDatabaseTests(NASDatabaseFixture server)
        {
            this.server = server;
        }

        private static SqlCommand Procedure(SqlConnection connection, SqlTransaction transaction, string name, params object[] parameters)
        {
            SqlCommand command = new SqlCommand(name, connection, transaction);
            command.CommandType = CommandType.StoredProcedure;
            for (int i = 0; i < parameters.Length; i += 2)
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            return command;
        }

        private static DataTable Fill(SqlCommand command)
        {
            DataSet data = new DataSet();
            // With constraints off, Fill does not enforce keys or nullability on the table it
            // builds; only the first result set is returned.
            data.EnforceConstraints = false;
            new SqlDataAdapter(command).Fill(data);
            return data.Tables[0];
        }

        /// <summary>InsertUpdateNASLocalSettings: I or U, shared paths D then I, common settings, in one transaction.</summary>
        private static void SaveFiler(SqlConnection connection, long updateId, string ip, int matchTimeDiff, string sharedPath)
        {
            SqlTransaction transaction = connection.BeginTransaction();
            // An updateId of 0 means a new filer and selects the insert procedure; any other value
            // updates that set, and its ID is added as a parameter below.
            SqlCommand command = Procedure(connection, transaction, updateId == 0 ? "usys_NASIndividualSettingsI" : "usys_NASIndividualSettingsU",
                "@cisIPAddress", ip, "@cisMajorVersion", 1, "@cisMinorVersion", 7, "@cisUserName", "root", "@cisPassword", "c2VjcmV0",
                "@cisMatchTimeDiff", matchTimeDiff, "@cisEventReaderDelay", 2);
            if (updateId != 0)
                command.Parameters.AddWithValue("@cisIndividualSetID", updateId);
            command.Parameters.AddWithValue("@cisEvtLogPath", "\\etc$\\log");
            command.Parameters.AddWithValue("@cisMachineName", "filer1");
            command.Parameters.AddWithValue("@cisFilerSystemID", 1);
            command.Parameters.AddWithValue("@cisDaysToKeepEvtFiles", 3);
            command.Parameters.AddWithValue("@cisReaderThreadSleepIntervalInMilliseconds", 100);
            command.Parameters.AddWithValue("@cisReaderThreadWhileLoopSleepIntervalInMilliseconds", 200);
            command.Parameters.AddWithValue("@cisAuditing", 1);
            command.ExecuteNonQuery();
            // The set's old shared paths are removed before the new one is added, so after an
            // update only the latest path is left; on insert updateId is 0.
            Procedure(connection, transaction, "usys_NetAppSharedPathD", "@csplIndividualSetID", updateId).ExecuteNonQuery();
            // The set ID is the string "1", which matches the only set these tests create (its ID
            // is asserted as 1 below).
            Procedure(connection, transaction, "usys_NetAppSharedPathI", "@csplIndividualSetID", "1", "@SharedPath", sharedPath, "@MountPoint", "/vol/vol0/" + sharedPath).ExecuteNonQuery();
            transaction.Commit();
        }

        private static void SaveCommonSettings(SqlConnection connection, bool logForService, long logLifeCycle)
        {
            Procedure(connection, null, "usys_NASCommonSettingsI", "@ccsLogForService", logForService, "@ccsLogForEVT", false,
                "@ccsLogForWatcher", true, "@ccsLogForDB", false, "@ccsLogLifeCycle", logLifeCycle, "@ccsArchiveUnmatchedInterval", 1,
                "@ccsDeleteUnmatchedInterval", 2, "@ccsEvtLogReaderThreshold", 500L, "@ccsFileWatcherThreshold", 600L).ExecuteNonQuery();
        }

        [Fact]
        public void FilerSettingsSavedByTheEditorAreReadByTheEditorAndTheService()
        {
            using (SqlConnection connection = new SqlConnection(server.CreateDatabase()))
            {
                connection.Open();
                SaveFiler(connection, 0, "127.0.0.1", 10, "share1");
                // The second save updates set 1 with time difference 15 and share2, so the reads
                // below must see the updated values and only share2.
                SaveFiler(connection, 1, "127.0.0.1", 15, "share2");

                // GetNASLocalSettings: by position, typed.
                using (SqlDataReader reader = Procedure(connection, null, "usys_NASIndividualSettingsS").ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // GetNASLocalSettings reads these by index, so the positions pin the
                    // procedure's column order; the 15 at index 8 is the updated time difference.
                    Assert.Equal(1L, reader.GetInt64(0));
                    Assert.Equal(1, reader.GetInt32(1));
                    Assert.Equal("127.0.0.1", reader.GetString(2));
                    Assert.Equal("filer1", reader.GetString(3));
                    Assert.Equal(7, reader.GetInt32(5));
                    Assert.Equal("c2VjcmV0", reader.GetString(7));
                    Assert.Equal(15, reader.GetInt32(8));
                    Assert.Equal("\\etc$\\log", reader.GetString(10));
                    Assert.Equal(3, reader.GetInt32(11));
                    Assert.Equal(200, reader.GetInt32(13));
                    // There is only one row, so the update changed set 1 rather than adding a
                    // second set.
                    Assert.False(reader.Read());
                }
                using (SqlDataReader reader = Procedure(connection, null, "usys_NetAppSharedPathS").ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Column 1 holds the set ID as bigint. share1 is gone because the delete ran
                    // before the second insert.
                    Assert.Equal(1L, reader.GetInt64(1));
                    Assert.Equal("share2", reader.GetString(2));
                    Assert.Equal("/vol/vol0/share2", reader.GetString(3));
                    Assert.False(reader.Read());
                }

                // GetCommonSettingsFromDB / FillSharedPathCollectionFromDB / GetEvtThreshold: by name.
                DataRow filer = Fill(Procedure(connection, null, "usys_GetIndividualSettings")).Rows[0];
                // The name is upper-cased before comparing, so the case stored by the script does
                // not matter.
                Assert.Equal("NETAPP", filer["cfsFileSystemName"].ToString().ToUpper());
                Assert.Equal("CynoNia.JALTETRANetApp", filer["cfsBEClassID"]);
                Assert.Equal("CynoNia.dll", filer["cfsBEDll"]);
                Assert.Equal(1, Convert.ToInt32(filer["cisDeviceID"]));
                Assert.Equal(15, Convert.ToInt32(filer["cisMatchTimeDiff"]));
                DataTable paths = Fill(Procedure(connection, null, "usys_GetSharedPathList", "@FilerSystemID", 1));
                Assert.Equal("/vol/vol0/share2", paths.Rows[0]["csplMountPoint"]);
                // This is plain SQL rather than a procedure, so the table and column names
                // themselves are part of what is checked.
                SqlCommand threshold = new SqlCommand("Select cisDaysToKeepEvtFiles from tblsysCfgIndividualSet where cisIPAddress = @IpAddress", connection);
                threshold.Parameters.Add(new SqlParameter("@IpAddress", "127.0.0.1"));
                Assert.Equal(3, Convert.ToInt32(threshold.ExecuteScalar()));

                // DeleteFileSystemSetting.
                SqlTransaction transaction = connection.BeginTransaction();
                // The settings and their shared paths are deleted in one transaction. Committing
                // before the reads lets the following commands run with no transaction attached.
                Procedure(connection, transaction, "usys_NASIndividualSettingsD", "@cisIndividualSetID", 1L).ExecuteNonQuery();
                Procedure(connection, transaction, "usys_NetAppSharedPathD", "@csplIndividualSetID", 1L).ExecuteNonQuery();
                transaction.Commit();
                Assert.Equal(0, Fill(Procedure(connection, null, "usys_GetIndividualSettings")).Rows.Count);
                Assert.Equal(0, Fill(Procedure(connection, null, "usys_NetAppSharedPathS")).Rows.Count);

                // getFilerSystemNames: the reader types the script seeds, named as WelneBex.NASEnumCFSType names them.
                using (SqlDataReader reader = Procedure(connection, null, "usys_NASGetFilerSystemNamesS").ExecuteReader())
                {
                    // Exactly two reader types are seeded, with IDs 1 and 2 in that order; the
                    // third Read must return false.
                    Assert.True(reader.Read());
                    Assert.Equal("1 NETAPP", reader.GetInt32(0) + " " + reader.GetString(1).ToUpper());
                    Assert.True(reader.Read());
                    Assert.Equal("2 CELLERA", reader.GetInt32(0) + " " + reader.GetString(1).ToUpper());
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void CommonSettingsStayOneRowThatTheLastSaveWrote()
        {
            using (SqlConnection connection = new SqlConnection(server.CreateDatabase()))
            {
                connection.Open();
                SaveCommonSettings(connection, true, 20);
                // Both saves insert, yet the procedure must keep a single row holding the second
                // save's values.
                SaveCommonSettings(connection, false, 40);

                using (SqlDataReader reader = Procedure(connection, null, "usys_NASCommonSettingsS").ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // Indexes 1 to 9 hold the second save's parameters in the order they were
                    // passed. For example, index 5 is the life cycle 40 and index 8 is the 500
                    // threshold.
                    Assert.False(reader.GetBoolean(1));
                    Assert.True(reader.GetBoolean(3));
                    Assert.Equal(40L, reader.GetInt64(5));
                    Assert.Equal(2, reader.GetInt32(7));
                    Assert.Equal(500L, reader.GetInt64(8));
                    Assert.Equal(600L, reader.GetInt64(9));
                    Assert.False(reader.Read());
                }
                DataTable common = Fill(Procedure(connection, null, "usys_GetCommonSettings"));
                // The read by name sees the same single row with the same values.
                Assert.Equal(1, common.Rows.Count);
                Assert.False(Convert.ToBoolean(common.Rows[0]["ccsLogForService"]));
                Assert.Equal(40, Convert.ToInt32(common.Rows[0]["ccsLogLifeCycle"]));
            }
        }

        [Fact]
        public void UpgradeScriptKeepsTheRowsAndTheProcedures()
        {
            string connectionString = server.CreateDatabase();
            // The upgrade script is run by database name, which is taken from the connection
            // string CreateDatabase built.
            string database = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SaveCommonSettings(connection, true, 20);
            }
            server.RunScript(database, "NASUpgrade.sql");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // One row with life cycle 30 after this save shows that the insert procedure still
                // works after the upgrade and still keeps a single row.
                SaveCommonSettings(connection, true, 30);

                DataTable common = Fill(Procedure(connection, null, "usys_NASCommonSettingsS"));
                Assert.Equal(1, common.Rows.Count);
                Assert.Equal(30L, common.Rows[0][5]);
            }
        }

        /// <summary>A line as CynoNia's WriteToFile writes it (an empty accesses field is written as a second '|').</summary>
        private static string EvtLine(DateTime utc, string objectName, string accesses)
        {
            // With accesses "" the line ends "SuccessAudit||", and with "%%1538" it ends
            // "SuccessAudit|%%1538". The HH format gives a 24-hour hour even though tt appends the
            // designator.
            return "|1|" + utc.ToString("MM/dd/yyyy HH:mm:ss tt") + "|560|" + objectName + "|bob|10.0.0.9|FILER1|S-1-5-21-7|CORP|SuccessAudit|"
                + (accesses == "" ? "|" : accesses);
        }

        /// <summary>A line as the service's CFSAudit.WriteToDB writes it.</summary>
        private static string WatcherLine(DateTime utc, string file)
        {
            // The line carries the filer-side volume path and then the UNC path as the share is
            // reached; the match returns the UNC path (row[7] below).
            return "|1|" + utc.ToString("MM/dd/yyyy HH:mm:ss tt") + "|Modification|259|\\vol\\vol0\\share1\\" + file + "|-|\\\\127.0.0.1\\share1\\" + file;
        }

        [Fact]
        public void LoadedDataFilesGiveEachMatchingPairOnce()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FilerData-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The fixed UTC time is the watcher time of all three files; the event times are
            // offsets from it.
            DateTime time = new DateTime(2026, 12, 13, 14, 5, 3, DateTimeKind.Utc);
            File.WriteAllLines(Path.Combine(folder, "Wat1.dat"), new[] {
                WatcherLine(time, "inside.txt"), WatcherLine(time, "outside.txt"), WatcherLine(time, "other.txt") });
            // Three events are set up: INSIDE.txt 4 s early and in other case, outside.txt 11 s
            // late, and another.txt, whose name no watcher line has. Only inside.txt is expected
            // to pair, so name matching ignores case.
            File.WriteAllLines(Path.Combine(folder, "Evt1.dat"), new[] {
                EvtLine(time.AddSeconds(-4), "/vol/vol0/share1/INSIDE.txt", ""),
                EvtLine(time.AddSeconds(11), "/vol/vol0/share1/outside.txt", "%%1538"),
                EvtLine(time, "/vol/vol0/share1/another.txt", "%%1538") });
            try
            {
                using (SqlConnection connection = new SqlConnection(server.CreateDatabase()))
                {
                    connection.Open();
                    // Both loads below use DeviceID 1, the filer saved here with time difference
                    // 10.
                    SaveFiler(connection, 0, "127.0.0.1", 10, "share1");
                    // BulkInsertFilerData / BulkInsertEvtData, with the path as CFSHelper has it.
                    Procedure(connection, null, "usys_BulkInsertFilerData", "@dataFilePath", folder + "\\Wat1.dat", "@DeviceID", 1).ExecuteNonQuery();
                    Procedure(connection, null, "usys_BulkInsertEvtData", "@dataFilePath", folder + "\\Evt1.dat", "@DeviceID", 1).ExecuteNonQuery();

                    // GetMatchRecordsFromDB as the service's CFSHelper reads it: by position.
                    SqlCommand match = Procedure(connection, null, "usys_GetMatchedRecord");
                    match.Parameters.Add(new SqlParameter("@DeviceID", 1));
                    DataTable matched = Fill(match);
                    Assert.Equal(1, matched.Rows.Count);
                    object[] row = matched.Rows[0].ItemArray;
                    // The matched row carries the event's time, 4 s before the watcher's. It comes
                    // back without a kind, so it is marked UTC before comparing.
                    Assert.Equal(time.AddSeconds(-4), DateTime.SpecifyKind(Convert.ToDateTime(row[0]), DateTimeKind.Utc));
                    Assert.Equal(259L, long.Parse(row[1].ToString()));
                    Assert.Equal("-", row[3]);
                    Assert.Equal("bob", row[4]);
                    Assert.Equal("10.0.0.9", row[5]);
                    Assert.Equal("FILER1", row[6]);
                    Assert.Equal("\\\\127.0.0.1\\share1\\inside.txt", row[7]);
                    Assert.Equal("S-1-5-21-7", row[8]);
                    Assert.Equal("CORP", row[9]);
                    Assert.Equal("SuccessAudit", row[10]);

                    // A second call returns nothing, so a pair is handed out only once.
                    Assert.Equal(0, Fill(match).Rows.Count);
                    // Cleans up the device's loaded records; the test only checks that the call
                    // succeeds.
                    Procedure(connection, null, "usys_DeleteOldWatcherAndEvtRecords", "@DeviceID", 1).ExecuteNonQuery();
                }
            }
            finally
            {
                // Removes the data folder even when an assert has failed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BulkLoadOfAMissingFileFailsAndTheNextLoadStillWorks()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { WatcherLine(DateTime.UtcNow, "a.txt") });
            try
            {
                using (SqlConnection connection = new SqlConnection(server.CreateDatabase()))
                {
                    connection.Open();
                    SqlException error = Assert.Throws<SqlException>(() => Procedure(connection, null, "usys_BulkInsertFilerData",
                        "@dataFilePath", file + ".missing", "@DeviceID", 1).ExecuteNonQuery());
                    // A missing data file surfaces as a SqlException with number 4860 instead of
                    // an empty load.
                    Assert.Equal(4860, error.Number);

                    // The same connection then loads the real file, showing that the failed load
                    // left nothing that blocks the next one.
                    Procedure(connection, null, "usys_BulkInsertFilerData", "@dataFilePath", file, "@DeviceID", 1).ExecuteNonQuery();
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
