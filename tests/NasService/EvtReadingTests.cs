using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BLPNASFilerHelper;
using CynoNia;
using LannoVia;
using LorlaZa;
using NetAppFilerStandIn;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>The filer stand-in's CIFS audit log (.evt) read back by the reader's PELNETOEventLogAccess.</summary>
    public class EvtReadingTests
    {
        /// <summary>
        /// The time WriteEvt puts in every record, as UTC; the reader hands it back in local time.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Record i is event 560 when i is even and 563 otherwise, with path f&lt;i&gt;.txt; e.g.
        /// count 3 gives records 1 to 3 as 560 (f0), 563 (f1), 560 (f2). Every record has the same
        /// time, user, domain, SID and client. The caller deletes the returned file.
        /// </summary>
        private static string WriteEvt(int count)
        {
            List<AuditAccess> accesses = new List<AuditAccess>();
            for (int i = 0; i < count; i++)
            {
                // Pipe-separated: event id, time, user, domain, SID, client address, path, then
                // the accesses separated by commas.
                accesses.Add(AuditAccess.Parse((i % 2 == 0 ? "560" : "563") + "|2026-12-13 10:30:00|alice|CORP|S-1-5-21-1004336348-1177238915-682003330-1001|192.168.1.20|/vol/vol0/data/f" + i + ".txt|WriteData (or AddFile),DELETE"));
            }
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, EvtFileWriter.Build("FILER1", accesses));
            return path;
        }

        [Fact]
        public void OpenBackupReadsTheFilersAuditRecords()
        {
            string path = WriteEvt(3);
            PELNETOEventLogAccess access = new PELNETOEventLogAccess();
            // The file is deleted right after opening; the later reads no longer use its path.
            Assert.True(access.OpenBackup(path));
            File.Delete(path);

            Assert.Equal(1, access.GetOldestRecordNumber());
            Assert.Equal(3, access.GetNewestRecordNumber());
            long last = 0;
            // Records 2 to 3 give two entries, and last comes back as 1, the index of the final
            // entry in the array, so entries[1] is record 3 (event 560, path f2).
            TELLENOREventLogEntry[] entries = access.ReadEventLogRecords(2, 3, ref last);
            Assert.Equal(1, last);
            TELLENOREventLogEntry entry = entries[1];
            Assert.Equal(3, entry.RecordNumber);
            Assert.Equal(560, entry.EventId);
            Assert.Equal(Time.ToLocalTime(), entry.TimeGenerated);
            Assert.Equal(EventLogEntryType.SuccessAudit, entry.EntryType);
            Assert.Equal("FILER1", entry.MachineName);
            Assert.Equal("Security", entry.Source);
            Assert.Equal("S-1-5-21-1004336348-1177238915-682003330-1001", entry.UserSid);
            Assert.Equal("/vol/vol0/data/f2.txt", entry.ReplacementStrings[2]);
            Assert.Equal("alice", entry.ReplacementStrings[7]);
            Assert.Equal("CORP", entry.ReplacementStrings[8]);
            Assert.Equal("192.168.1.20", entry.ReplacementStrings[10]);
            // The comma-separated accesses come back one per line, joined by CR LF and three tabs.
            Assert.Equal("WriteData (or AddFile)\r\n\t\t\tDELETE", entry.ReplacementStrings[14]);
            access.Close();
            Assert.False(access.IsOpen());
        }

        [Fact]
        public void ARangeWithOneRecordGivesLastIndexZeroAndAnEmptyRangeMinusOne()
        {
            string path = WriteEvt(1);
            PELNETOEventLogAccess access = new PELNETOEventLogAccess();
            access.OpenBackup(path);
            File.Delete(path);
            long last = 0;

            // A range of one record gives last 0; a range past the newest record gives no entries
            // and last -1, so last tells an empty read apart.
            Assert.Single(access.ReadEventLogRecords(1, 1, ref last));
            Assert.Equal(0, last);
            Assert.Empty(access.ReadEventLogRecords(2, 101, ref last));
            Assert.Equal(-1, last);
        }

        [Fact]
        public void OpenBackupFailsOnAFileThatIsNotAnEventLog()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not an event log");
            // Text that is not an event log makes OpenBackup return false rather than throw.
            Assert.False(new PELNETOEventLogAccess().OpenBackup(path));
            File.Delete(path);
        }

        /// <summary>A live log of the event log store backed up into an .evt file and cleared (the archive path of LannoVia's reader).</summary>
        [Fact]
        public void BackupAndClearWritesTheLiveLogAsAnEvtFileThatOpenBackupReadsBack()
        {
            string log = Security.Tests.LogSender.EventLogStore.NewLog("EvtBackupTest");
            EventLog.WriteEntry(log + "Src", "one", EventLogEntryType.Warning, 4663);
            EventLog.WriteEntry(log + "Src", "two", EventLogEntryType.Information, 100);
            // Read before the backup clears the log, so each backed-up record can be compared with
            // the live original.
            EventLogEntry[] written = new EventLog(log).Entries.Cast<EventLogEntry>().ToArray();
            string path = Path.GetTempFileName();
            PELNETOEventLogAccess access = new PELNETOEventLogAccess();
            access.LogName = log;
            Assert.True(access.Open());
            // Two short entries fill at most about one percent of the log's maximum size; the
            // percentage uses integer division.
            Assert.InRange(access.EventLogCurrentSize * 100 / access.EventLogMaxSize, 0, 1);

            Assert.True(access.BackupAndClear(path));

            // The live log is empty after the backup, while the file still holds both records.
            Assert.Empty(new EventLog(log).Entries);
            Assert.True(access.OpenBackup(path));
            File.Delete(path);
            long last = 0;
            // Record numbers in the file are the live entries' Index values, so the range is taken
            // from them; two records give last 1.
            TELLENOREventLogEntry[] entries = access.ReadEventLogRecords(written[0].Index, written[1].Index, ref last);
            Assert.Equal(1, last);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(written[i].Index, entries[i].RecordNumber);
                Assert.Equal((int)written[i].InstanceId, entries[i].EventId);
                Assert.Equal(written[i].EntryType, entries[i].EntryType);
                Assert.Equal(log + "Src", entries[i].Source);
                Assert.Equal(written[i].ReplacementStrings, entries[i].ReplacementStrings);
                // The .evt time keeps whole seconds only, so the live time is cut to its second
                // first; e.g. 10:30:00.75 is compared as 10:30:00.
                Assert.Equal(written[i].TimeGenerated.AddTicks(-(written[i].TimeGenerated.Ticks % TimeSpan.TicksPerSecond)), entries[i].TimeGenerated);
            }
            Assert.Equal("two", entries[1].ReplacementStrings[0]);
            EventLog.Delete(log);
        }

        /// <summary>The backed-up audit logs in the NASBackup date folders are kept DaysToKeepEvtFiles days.</summary>
        [Fact]
        public void OldBackupsAreRemovedAfterTheirDaysNotMinutes()
        {
            string log = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Backups sit in NASBackup\<date folder> under the log folder; RemoveOldEvtFolders
            // gets the log folder and a limit of 1 day.
            string backup = Path.Combine(log, "NASBackup", "20261201");
            Directory.CreateDirectory(backup);
            string recent = Path.Combine(backup, "recent.evt"), old = Path.Combine(backup, "old.evt");
            File.WriteAllText(recent, "evt");
            File.WriteAllText(old, "evt");
            // Mono gives the older of a file's change and write times as its creation time.
            File.SetLastWriteTime(recent, DateTime.Now.AddMinutes(-30));
            // Two days old is past the 1-day limit; thirty minutes old is not, though a limit
            // counted in minutes would remove it too.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-2));

            JALTETRAFileHandler.RemoveOldEvtFolders(log, 1);

            Assert.True(File.Exists(recent));
            Assert.False(File.Exists(old));
            Directory.Delete(log, true);
        }

        /// <summary>The reader's line for a 560 record (JALTETRANetApp.WriteToFile, as the Evt .dat file gets it).</summary>
        [Fact]
        public void TheReaderWritesTheRecordAsAnEvtDataLine()
        {
            string path = WriteEvt(1);
            PELNETOEventLogAccess access = new PELNETOEventLogAccess();
            access.OpenBackup(path);
            File.Delete(path);
            long last = 0;
            TELLENOREventLogEntry entry = access.ReadEventLogRecords(1, 1, ref last)[0];
            // The reader without its constructor, which starts the pending-data queue of a running reader.
            JALTETRANetApp reader = (JALTETRANetApp)FormatterServices.GetUninitializedObject(typeof(JALTETRANetApp));
            // Only the trace listener is set, writing to EvtReadingTests.txt; no other
            // constructor-set field is given a value.
            typeof(JALTETRANetApp).GetField("mudoTraceListener", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, new NASTraceLog("EvtReadingTests.txt"));
            MethodInfo writeToFile = typeof(JALTETRANetApp).GetMethod("WriteToFile", BindingFlags.NonPublic | BindingFlags.Instance);

            // The arguments are the entry and the id 7, which comes out as the line's second
            // field.
            string line = (string)writeToFile.Invoke(reader, new object[] { entry, 7 });

            // Field order: id, time, event id, path, user, client, machine, SID, domain, entry
            // type, then the accesses joined by three spaces.
            Assert.Equal("|7|12/13/2026 10:30:00 AM|560|/vol/vol0/data/f0.txt|alice|192.168.1.20|FILER1|S-1-5-21-1004336348-1177238915-682003330-1001|CORP|SuccessAudit|WriteData (or AddFile)   DELETE", line);
        }

        /// <summary>The reader's rotation of the filer's data file (JALTETRANetApp.CreateNewFilerDataFile) when the new file
        /// cannot be opened: its EvtLog folder is gone.</summary>
        [Fact]
        public void TheNextAuditLogsRecordsAreWrittenWhenTheDataFileCannotRotate()
        {
            // The parent holds the filer's HeartBeat file and the data file but no EvtLog folder,
            // so a rotation cannot open its new file.
            string parent = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(parent, "HeartBeat", "FILER1"));
            File.WriteAllText(Path.Combine(parent, "HeartBeat", "FILER1", "EvtHeartBeat.dat"), "");
            string data = Path.Combine(parent, "Evt1.dat");
            // Opened for append and left open as the filer's current data writer, the one a
            // rotation would replace.
            StreamWriter writer = new StreamWriter(data, true);
            NASMachineDetails machine = new NASMachineDetails();
            // The machine entry is keyed by FILER1 in the hashtable, matching the mstrMachineName
            // given to the reader.
            machine.intIndividualSettingsId = 7;
            machine.mswFilerDataWriter = writer;
            JALTETRANetApp reader = (JALTETRANetApp)FormatterServices.GetUninitializedObject(typeof(JALTETRANetApp));
            reader.mudoCFSSettings = new NASSettings();
            reader.mudoCFSSettings.mstrMachineName = "FILER1";
            // The fields a started reader has; its last rotation long ago, so the next pass rotates.
            object[] fields = { "mudoTraceListener", new NASTraceLog("EvtReadingTests.txt"), "lstrParentFolder", parent,
                "mArrMainEventLogEntryList", new ArrayList(), "mhshFileStreamsObjectCollection", new Hashtable { { "FILER1", machine } } };
            // The array holds pairs of field name and value, each set by reflection on the
            // uninitialized reader.
            for (int i = 0; i < fields.Length; i += 2)
                typeof(JALTETRANetApp).GetField((string)fields[i], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, fields[i + 1]);
            MethodInfo process = typeof(JALTETRANetApp).GetMethod("ProcessIndividualEvt", BindingFlags.NonPublic | BindingFlags.Instance);

            // Two passes of three records each; with rotation failing, both passes must still
            // reach the old writer's file, 6 lines in all.
            for (int i = 0; i < 2; i++)
            {
                string path = WriteEvt(3);
                process.Invoke(reader, new object[] { new FileInfo(path) });
                File.Delete(path);
            }

            // Closed before counting so every buffered line is in the file.
            writer.Close();
            Assert.Equal(6, File.ReadAllLines(data).Length);
            Directory.Delete(parent, true);
        }
    }
}
