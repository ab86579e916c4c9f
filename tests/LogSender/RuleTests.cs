/*
 * Checks single rules of the log sender in isolation: the settings file round trip in
 * PELNETOHelper, the priority and line framing of UDP and TCP messages, and how PELNETOFileManager
 * picks files and lines after its checkpoint. It also covers event log record ranges, reader and
 * router restarts, and the on-disk queue PELNETOThreadSafeLinkListEx under a missing or blocked
 * data folder. Tests feed inputs directly, wait fixed times for background threads, then drain
 * lists with Pop until it returns null or Count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BLPConfig;
using BLPFileManagement;
using LannoVia;
using Xunit;

namespace Security.Tests.LogSender
{
    public class RuleTests
    {
        [Fact]
        public void SettingsFileRoundTripsInItsFolderAndFailuresAreQuiet()
        {
            // The trailing separator matters, because ReadXMLFile is expected to give back exactly
            // this string as ConfigFile.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            PELNETOHelper helper = new PELNETOHelper();
            try
            {
                // Before any write there is no settings file and null comes back, and writing a
                // null settings object creates no file.
                Assert.Null(helper.ReadXMLFile(folder));
                helper.WritetoXMLFile(folder, null);
                Assert.False(File.Exists(Path.Combine(folder, "SyslogSenderConfigDetails.xml")));

                TELLENORLogSend written = ForwardingTests.Settings("L", "Application", 5514, "TCP");
                written.RecordIndex = "42";
                helper.WritetoXMLFile(folder, written);
                TELLENORLogSend read = helper.ReadXMLFile(folder);

                Assert.Equal(folder, read.ConfigFile);
                // FileName was never set, so it comes back null, and ReadFrom must survive as the
                // same string.
                Assert.Equal(new[] { "L", "Application", "127.0.0.1", "5514", "TCP", written.ReadFrom, "42", "100", null },
                    new[] { read.FlagType, read.LogToRead, read.ServerIP, read.ServerPort, read.OutputType, read.ReadFrom, read.RecordIndex, read.NoOfRecords, read.FileName });
                Assert.Contains("<RecordIndex>42</RecordIndex>", File.ReadAllText(Path.Combine(folder, "SyslogSenderConfigDetails.xml")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void UdpCarriesThePriorityAndTcpOneLinePerMessage()
        {
            // Priority is facility × 8 + severity, so 4 × 8 + 1 = 33; for 129, the blnFPLog
            // category works out as 16 × 8 + 1.
            Assert.Equal("<33>text", new UDPMessage(1, 4, "text").ToString());
            Assert.Equal("<129>text", new UDPMessage(1, (int)Messagetypes.MessageCategory.blnFPLog, "text").ToString());

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                TCPClient client = new TCPClient();
                client.HostIp = "127.0.0.1";
                client.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The CR and the LF each become a space, so "one\r\ntwo" arrives as the single
                // line "one  two". Both sends arrive over the first accepted connection.
                client.SendTCP(new TCPMessage(0, 0, "one\r\ntwo"));
                client.SendTCP(new TCPMessage(0, 0, "three"));

                Assert.Equal(new List<string> { "one  two", "three" }, ForwardingTests.ReceiveTcpLines(listener, 2));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void FileManagerResumesAtItsCheckpointAndWaitsForWholeLines()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            DateTime checkpoint = DateTime.UtcNow.AddMinutes(-10);
            // old.log was last written before the checkpoint and is skipped. current.log, written
            // after it, resumes after RecordIndex 2. later.log is newer still and ends in an
            // unterminated line.
            File.WriteAllText(Path.Combine(folder, "old.log"), "sent 1\n");
            File.SetLastWriteTimeUtc(Path.Combine(folder, "old.log"), checkpoint.AddMinutes(-1));
            File.WriteAllText(Path.Combine(folder, "current.log"), "sent 1\nsent 2\nnew 3\n");
            File.SetLastWriteTimeUtc(Path.Combine(folder, "current.log"), checkpoint.AddMinutes(1));
            File.WriteAllText(Path.Combine(folder, "later.log"), "new 1\nhalf");
            File.SetLastWriteTimeUtc(Path.Combine(folder, "later.log"), checkpoint.AddMinutes(2));

            TELLENORLogSend logSend = new TELLENORLogSend();
            logSend.LogToRead = folder;
            // Seven fraction digits keep the checkpoint exact, so the string can be compared after
            // the run.
            logSend.ReadFrom = checkpoint.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            logSend.FileName = "current.log";
            logSend.RecordIndex = "2";
            PELNETOFileManager manager = new PELNETOFileManager(logSend);
            // The name is fully qualified because LannoVia has a type of the same name, which is
            // used for event log batches below.
            BLPFileManagement.PELNETOThreadSafeLinkList list = new BLPFileManagement.PELNETOThreadSafeLinkList();
            AutoResetEvent notify = new AutoResetEvent(false);
            try
            {
                manager.Register(list, notify);
                // The first pass signals within 10 s. After it, the rest of "half" is appended,
                // and 2.5 s later a later pass is expected to hand over the completed line.
                Assert.True(notify.WaitOne(10000));
                Thread.Sleep(300);
                File.AppendAllText(Path.Combine(folder, "later.log"), " done\n");
                Thread.Sleep(2500);

                List<string> entries = new List<string>();
                while (list.Count > 0)
                {
                    TELLENORFileEntry entry = (TELLENORFileEntry)list.Pop();
                    entries.Add(entry.FileName + ":" + entry.LineNumber + ":" + entry.LineData);
                }
                // Line numbers count from the top of each file: current.log resumes at 3, and
                // "half done" is handed over only once its newline exists.
                Assert.Equal(new List<string> { "current.log:3:new 3", "later.log:1:new 1", "later.log:2:half done" }, entries);
                // Nothing was sent: the checkpoint stays where it was.
                Assert.Equal(new[] { "current.log", "2", checkpoint.ToString("yyyy-MM-dd HH:mm:ss.fffffff") },
                    new[] { logSend.FileName, logSend.RecordIndex, logSend.ReadFrom });

                // The forwarder sent the last line handed over: the next pass moves ReadFrom on.
                logSend.FileName = "later.log";
                logSend.RecordIndex = "2";
                // With the checkpoint on the last handed-over line, a pass within two seconds is
                // expected to move ReadFrom past the old checkpoint.
                Thread.Sleep(2000);
                manager.StopSendingEventsToConsumers();
                Assert.True(Convert.ToDateTime(logSend.ReadFrom) > checkpoint);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AccessReadsRecordRangesAndTheReaderGoesOnAfterItsCheckpoint()
        {
            string log = EventLogStore.NewLog("LSTestReader");
            EventLogStore.Write(log, "r1");
            EventLogStore.Write(log, "r2");
            EventLogStore.Write(log, "r3");

            PELNETOEventLogAccess access = new PELNETOEventLogAccess();
            access.LogName = log;
            Assert.True(access.Open());
            long last = 99;
            // Asking for records 2 to 5 of a log with three records yields 2 and 3, and the test
            // expects last to be 1 after this call.
            TELLENOREventLogEntry[] read = access.ReadEventLogRecords(2, 5, ref last);
            Assert.Equal(new long[] { 1, 3, 1 }, new long[] { access.GetOldestRecordNumber(), access.GetNewestRecordNumber(), last });
            Assert.Equal(new[] { 2L, 3L }, new[] { read[0].RecordNumber, read[1].RecordNumber });
            Assert.Equal("r3", read[1].ReplacementStrings[0]);
            // A range that lies wholly past the newest record sets last to -1.
            access.ReadEventLogRecords(4, 9, ref last);
            Assert.Equal(-1, last);
            access.Close();

            PELNETOEventLogReader reader = new PELNETOEventLogReader();
            LannoVia.PELNETOThreadSafeLinkList batches = new LannoVia.PELNETOThreadSafeLinkList();
            AutoResetEvent notify = new AutoResetEvent(false);
            // Started with 2 as the checkpoint, the reader's first batch holds only record 3, and
            // a new entry arrives as a batch of its own.
            reader.Start(log, batches, notify, 2);
            try
            {
                Assert.True(notify.WaitOne(10000));
                TELLENOREventLogEntry[] batch = (TELLENOREventLogEntry[])batches.Pop();
                Assert.Equal(new[] { 3L }, Array.ConvertAll(batch, e => e.RecordNumber));
                EventLogStore.Write(log, "r4");
                Assert.True(notify.WaitOne(10000));
                batch = (TELLENOREventLogEntry[])batches.Pop();
                Assert.Equal(new[] { 4L }, Array.ConvertAll(batch, e => e.RecordNumber));
            }
            finally
            {
                reader.Stop();
            }
        }

        /// <summary>Each UnRegister of the last subsystem stops the router and the reader (Stop, then
        /// Start again on the same reader): after the third Register an entry is routed, and once.</summary>
        [Fact]
        public void RegisteredEventLogRoutesEachEntryOnceAfterItsLastSubsystemRegistersAgain()
        {
            string log = EventLogStore.NewLog("LSTestRouter");
            EventLogStore.Write(log, "before");
            RegisteredEventLog registered = new RegisteredEventLog();
            AutoResetEvent notify = new AutoResetEvent(false);
            PELNETOThreadSafeLinkListEx received = new PELNETOThreadSafeLinkListEx("LSTestRouter", notify);
            string handle = null;
            try
            {
                // The loop registers three times, unregistering the previous handle first, with a
                // 0.5 s pause for the router and reader to stop and start.
                for (int run = 0; run < 3; run++)
                {
                    if (handle != null)
                    {
                        Assert.True(registered.UnRegister(handle));
                    }
                    // The filter returns true for every entry, so every entry the router passes
                    // reaches the received list.
                    handle = registered.Register("LSTestRouter", log, "*", received, notify, e => true, new ManualResetEvent(false));
                    Thread.Sleep(500);
                }
                Thread.Sleep(1500);
                EventLogStore.Write(log, "alpha");
                Thread.Sleep(3000);

                List<string> routed = new List<string>();
                for (object entry = received.Pop(); entry != null; entry = received.Pop())
                {
                    routed.Add(((TELLENOREventLogEntry)entry).ReplacementStrings[0]);
                }
                // "before" may or may not be routed, but alpha must appear exactly once, so a
                // reader left over from an earlier registration would show up as a repeat.
                Assert.Equal(new[] { "alpha" }, routed.FindAll(text => text != "before"));
            }
            finally
            {
                registered.UnRegister(handle);
                received.Stop();
            }
        }

        /// <summary>The PendingData folder of a subsystem's file queue, beside the folder of the exe.</summary>
        static string PendingDataFolder(string subsystem)
        {
            // ExecutablePath belongs to the test host. PendingData lies under the parent of its
            // folder, inside Agent, with one folder per subsystem.
            string bin = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            return Path.Combine(Path.GetDirectoryName(bin), "Agent", "PendingData", subsystem);
        }

        /// <summary>A file holds the name of the queue's data folder: no writer thread starts, and Stop returns.</summary>
        [Fact]
        public void FileQueueWhoseDataFolderCannotBeMadeStops()
        {
            string folder = PendingDataFolder("LSTestNoFolder");
            Directory.CreateDirectory(Path.GetDirectoryName(folder));
            // A file with the data folder's name makes creating that folder fail.
            File.WriteAllText(folder, "");
            try
            {
                PELNETOThreadSafeLinkListEx list = new PELNETOThreadSafeLinkListEx("LSTestNoFolder", new AutoResetEvent(false));
                // Stop runs on a background thread, so a hang fails the Join after 5 s instead of
                // blocking the whole test run.
                Thread stop = new Thread(list.Stop);
                stop.IsBackground = true;
                stop.Start();
                Assert.True(stop.Join(5000));
            }
            finally
            {
                File.Delete(folder);
            }
        }

        /// <summary>The subsystem's list is full (MaxPendingEventLogEntriesForAnArm): entry 6 finds no data
        /// folder to make its file in; once the folder is back, entry 7 goes to a new file and Pop hands it back.</summary>
        [Fact]
        public void FileQueueMakesANewFileAfterOneCouldNotBeMade()
        {
            int max = PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm;
            // The limit is static, so it is lowered to 5 for this test and restored in finally.
            PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm = 5;
            string folder = PendingDataFolder("LSTestOverflow");
            PELNETOThreadSafeLinkListEx list = new PELNETOThreadSafeLinkListEx("LSTestOverflow", new AutoResetEvent(false));
            try
            {
                for (int id = 1; id <= 7; id++)
                {
                    // Entry 6 comes after the list is full and the folder is gone; entry 7 comes
                    // after the folder is back. Only 7 has to be popped, and 6 may be lost.
                    if (id == 6) Directory.Delete(folder, true);
                    if (id == 7) Directory.CreateDirectory(folder);
                    TELLENOREventLogEntry entry = new TELLENOREventLogEntry();
                    entry.EventId = id;
                    entry.AddReference();
                    list.Push(entry);
                    Thread.Sleep(300);
                }

                List<int> popped = new List<int>();
                for (object entry = list.Pop(); entry != null; entry = list.Pop())
                {
                    popped.Add(((TELLENOREventLogEntry)entry).EventId);
                }
                Assert.Contains(7, popped);
            }
            finally
            {
                list.Stop();
                PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm = max;
            }
        }
    }
}
