/*
 * Drives the log sender end to end against a collector on the loopback address: folder mode
 * through PELNETOFileManager and BLBFP, event-log mode through PELNETOEventLogManager and BLBSP,
 * and the service launcher reached by reflection. Each test builds a TELLENORLogSend with
 * Settings, starts the audit, writes files or event log entries, and reads what arrives from a
 * UdpClient or, through ReceiveTcpLines, from a TcpListener. Retry tests begin with a listener
 * from CollectorNotYetListening and start it only after a send has had time to fail. Each test
 * stops what it started in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BLPConfig;
using BLPFileManagement;
using BLPFP;
using BLPSP;
using LannoVia;
using Xunit;

namespace Security.Tests.LogSender
{
    /// <summary>
    /// The two modes of the log sender, wired as PELNETOLaunchSubsys wires them, sending to a
    /// collector on 127.0.0.1 in the test.
    /// </summary>
    public class ForwardingTests
    {
        /// <summary>
        /// These settings are shared by the tests. The port becomes the string ServerPort, and
        /// ReadFrom is one second before now, formatted by DateTime.ToString in the current
        /// culture, so lines or entries made during the test come after it.
        /// </summary>
        internal static TELLENORLogSend Settings(string flagType, string logToRead, int port, string outputType)
        {
            TELLENORLogSend logSend = new TELLENORLogSend();
            logSend.FlagType = flagType;
            logSend.LogToRead = logToRead;
            logSend.ServerIP = "127.0.0.1";
            logSend.ServerPort = port.ToString();
            logSend.OutputType = outputType;
            logSend.ReadFrom = DateTime.UtcNow.AddSeconds(-1).ToString();
            logSend.NoOfRecords = "100";
            return logSend;
        }

        /// <summary>Reads lines from the first TCP connection until count lines came or 20 s passed.</summary>
        internal static List<string> ReceiveTcpLines(TcpListener listener, int count)
        {
            List<string> lines = new List<string>();
            Stopwatch watch = Stopwatch.StartNew();
            // Pending is polled every 50 ms so that the 20 s limit fails the test through an
            // assertion rather than blocking inside AcceptTcpClient.
            while (!listener.Pending())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "nothing connected");
                Thread.Sleep(50);
            }
            // Only the first connection is accepted, so all count lines have to arrive over that
            // one connection.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                // With this timeout a silent sender makes ReadLine throw instead of hanging. If
                // the sender closes the connection, ReadLine returns null and nulls fill the
                // remaining slots, so the asserts on line text fail.
                client.ReceiveTimeout = 20000;
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                while (lines.Count < count)
                {
                    lines.Add(reader.ReadLine());
                }
            }
            return lines;
        }

        /// <summary>A listener on a port where nothing listens yet: sends to it fail until it is started.</summary>
        private static TcpListener CollectorNotYetListening()
        {
            // Binding port 0 lets the system choose a free port, and stopping the probe frees that
            // port again. The returned listener is not started, so connections to the port are
            // refused until the test calls Start.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new TcpListener(IPAddress.Loopback, port);
        }

        [Fact]
        public void FolderModeSendsEachLineOfANewFileOnceOverTcp()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // "F" selects folder mode on the new, empty folder. The audit starts before app.log
            // exists, so the file is new to it.
            TELLENORLogSend logSend = Settings("F", folder, ((IPEndPoint)listener.LocalEndpoint).Port, "TCP");
            PELNETOFileManager manager = new PELNETOFileManager(logSend);
            BLBFP fp = new BLBFP();
            try
            {
                fp.StartAudit(manager, logSend);
                File.WriteAllText(Path.Combine(folder, "app.log"), "first line\nsecond line\n");

                List<string> lines = ReceiveTcpLines(listener, 2);

                // Each line is expected to end with a space, the machine name, "File" and the line
                // text.
                Assert.EndsWith(" " + Environment.MachineName + " File first line", lines[0]);
                Assert.EndsWith(" File second line", lines[1]);
                // RecordIndex and FileName change after a line is sent, so this waits up to 100 ×
                // 50 ms = 5 s for the second line to be counted before checking them.
                for (int i = 0; i < 100 && logSend.RecordIndex != "2"; i++) Thread.Sleep(50);
                Assert.Equal("app.log", logSend.FileName);
                Assert.Equal("2", logSend.RecordIndex);
            }
            finally
            {
                // The audit stops first, then the manager, then the listener; the folder is
                // deleted last, after everything reading it has stopped.
                fp.StopAudit();
                manager.StopSendingEventsToConsumers();
                listener.Stop();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FolderModeSendsALineThatFailedToSendBeforeTheNextLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            TcpListener listener = CollectorNotYetListening();
            TELLENORLogSend logSend = Settings("F", folder, ((IPEndPoint)listener.LocalEndpoint).Port, "TCP");
            PELNETOFileManager manager = new PELNETOFileManager(logSend);
            BLBFP fp = new BLBFP();
            try
            {
                fp.StartAudit(manager, logSend);
                File.WriteAllText(Path.Combine(folder, "app.log"), "first line\n");
                // Three seconds with no listener give the sender time to try the first line and
                // fail. The second line is appended only after Start, so in-order arrival shows
                // the failed line was kept and sent first.
                Thread.Sleep(3000);
                listener.Start();
                File.AppendAllText(Path.Combine(folder, "app.log"), "second line\n");

                List<string> lines = ReceiveTcpLines(listener, 2);

                Assert.EndsWith(" File first line", lines[0]);
                Assert.EndsWith(" File second line", lines[1]);
            }
            finally
            {
                fp.StopAudit();
                manager.StopSendingEventsToConsumers();
                listener.Stop();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A stop while lines are still queued (NoOfRecords 0: one line a second), its position saved
        /// first as PELNETOLaunchSubsys.Stop does, then a start from the saved file: every line arrives.</summary>
        [Fact]
        public void FolderModeSendsTheLinesStillQueuedAtAStopAfterTheNextStart()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The settings folder sits beside the watched folder, not inside it, and ends with a
            // directory separator.
            string config = folder + "-config" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(config);
            PELNETOHelper helper = new PELNETOHelper();
            using (UdpClient collector = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                collector.Client.ReceiveTimeout = 20000;
                TELLENORLogSend logSend = Settings("F", folder, ((IPEndPoint)collector.Client.LocalEndPoint).Port, "UDP");
                // "0" slows sending to one line a second, per the summary, so lines are still
                // queued when run 0 stops after two have arrived.
                logSend.NoOfRecords = "0";
                logSend.ConfigFile = config;
                List<string> received = new List<string>();
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    // Run 0 writes five lines and stops once two have arrived. Run 1 starts from
                    // the settings read back from the file and runs until l5 arrives.
                    for (int run = 0; run < 2; run++)
                    {
                        PELNETOFileManager manager = new PELNETOFileManager(logSend);
                        BLBFP fp = new BLBFP();
                        fp.StartAudit(manager, logSend);
                        if (run == 0)
                        {
                            File.WriteAllText(Path.Combine(folder, "new.log"), "l1\nl2\nl3\nl4\nl5\n");
                        }
                        while (run == 0 ? received.Count < 2 : !received.Contains("l5"))
                        {
                            string text = Encoding.UTF8.GetString(collector.Receive(ref from));
                            // The text after the last " File " (6 characters) is the line itself;
                            // for example, "... File l3" gives "l3".
                            received.Add(text.Substring(text.LastIndexOf(" File ") + 6));
                        }
                        // The position is saved while the audit still runs. Then the audit and
                        // manager stop, and ReadXMLFile gives run 1 a fresh TELLENORLogSend built
                        // from what was saved.
                        helper.WritetoXMLFile(config, logSend);
                        fp.StopAudit();
                        manager.StopSendingEventsToConsumers();
                        logSend = helper.ReadXMLFile(config);
                    }

                    // Distinct lets a line sent again after the restart pass, but a lost line
                    // still fails the test.
                    Assert.Equal(new[] { "l1", "l2", "l3", "l4", "l5" }, received.Distinct());
                }
                finally
                {
                    Directory.Delete(folder, true);
                    Directory.Delete(config, true);
                }
            }
        }

        /// <summary>The service's launcher in folder mode reloads its settings as its file watcher calls it
        /// (on a change past the 5 s after the last load): a file read half written changes nothing, and
        /// new folder-mode settings start folder mode on the new folder.</summary>
        [Fact]
        public void SettingsReloadSkipsAHalfWrittenFileAndStartsFolderMode()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string config = Path.Combine(root, "Config");
            Directory.CreateDirectory(config);
            Directory.CreateDirectory(Path.Combine(root, "a"));
            Directory.CreateDirectory(Path.Combine(root, "b"));
            // PELNETOLaunchSubsys is looked up by name in the assembly of LogSender, and
            // CreateInstance with true accepts a non-public constructor.
            Type type = typeof(Welvatec.LTAuditor.LogSender.LogSender).Assembly.GetType("Welvatec.LTAuditor.LogSender.PELNETOLaunchSubsys");
            object launcher = Activator.CreateInstance(type, true);
            MethodInfo reload = type.GetMethod("ReadConfigSettings", BindingFlags.NonPublic | BindingFlags.Instance);
            // These are the arguments for ReadConfigSettings as a watcher event: no sender, and a
            // Changed event for the settings file in the Config folder.
            object[] changed = { null, new FileSystemEventArgs(WatcherChangeTypes.Changed, config, "SyslogSenderConfigDetails.xml") };
            PELNETOHelper helper = new PELNETOHelper();
            using (UdpClient collector = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                collector.Client.ReceiveTimeout = 20000;
                int port = ((IPEndPoint)collector.Client.LocalEndPoint).Port;
                try
                {
                    helper.WritetoXMLFile(config, Settings("F", Path.Combine(root, "a"), port, "UDP"));
                    // Bin is a sibling of the Config folder under root. Start runs with the
                    // settings just written, which name folder a.
                    type.GetProperty("AsmPath").SetValue(launcher, Path.Combine(root, "Bin"));
                    type.GetMethod("Start").Invoke(launcher, null);
                    // 5.5 s is past the 5 s after the last load, so the first change below is not
                    // dropped for coming too soon.
                    Thread.Sleep(5500);

                    // This writes a truncated document, as if read halfway through a write; the
                    // reload is expected to change nothing.
                    File.WriteAllText(Path.Combine(config, "SyslogSenderConfigDetails.xml"), "<?xml version=\"1.0\"?><TELLENORLogSend><FlagType>F");
                    reload.Invoke(launcher, changed);
                    helper.WritetoXMLFile(config, Settings("F", Path.Combine(root, "b"), port, "UDP"));
                    reload.Invoke(launcher, changed);
                    // Only a line from folder b can prove that the second reload moved folder mode
                    // there.
                    File.WriteAllText(Path.Combine(root, "b", "app.log"), "in b\n");

                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.EndsWith(" File in b", Encoding.UTF8.GetString(collector.Receive(ref from)));
                }
                finally
                {
                    type.GetMethod("Stop").Invoke(launcher, null);
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void EventLogModeSendsEachNewEntryOnceOverUdp()
        {
            string log = EventLogStore.NewLog("LSTestSP");
            // The reader starts at the newest entry of the log; ReadFrom (whole seconds) keeps this one back.
            EventLogStore.Write(log, "before");
            // This is computed right after "before" is written, one second ahead, so that entry
            // falls before ReadFrom at whole-second precision.
            string readFrom = DateTime.UtcNow.AddSeconds(1).ToString();
            using (UdpClient collector = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                collector.Client.ReceiveTimeout = 20000;
                TELLENORLogSend logSend = Settings("L", log, ((IPEndPoint)collector.Client.LocalEndPoint).Port, "UDP");
                PELNETOEventLogManager manager = new PELNETOEventLogManager();
                BLBSP sp = new BLBSP();
                try
                {
                    logSend.ReadFrom = readFrom;
                    sp.StartAudit(manager, logSend);
                    // Two seconds let the audit start and let the clock pass readFrom before the
                    // entries that must be sent are written.
                    Thread.Sleep(2000);
                    EventLogStore.Write(log, "alpha");
                    EventLogStore.Write(log, "beta");

                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    string first = Encoding.UTF8.GetString(collector.Receive(ref from));
                    string second = Encoding.UTF8.GetString(collector.Receive(ref from));

                    // facility 4 (auth) * 8 + severity 1 (alert); then RS[0], machine, event id, the strings
                    Assert.Equal("<33>alpha " + Environment.MachineName + " 100 alpha", first);
                    Assert.Equal("<33>beta " + Environment.MachineName + " 100 beta", second);
                    // A shorter wait for a third datagram: the receive timeout raising
                    // SocketException shows that neither "before" nor a repeat was sent.
                    collector.Client.ReceiveTimeout = 2500;
                    Assert.Throws<SocketException>(() => collector.Receive(ref from));
                }
                finally
                {
                    sp.StopAudit();
                }
            }
        }

        [Fact]
        public void EventLogModeSendsAnEntryThatFailedToSendBeforeTheNextEntry()
        {
            string log = EventLogStore.NewLog("LSRetry");
            // The reader starts at the newest entry of the log; ReadFrom keeps this one back.
            EventLogStore.Write(log, "before");
            TcpListener listener = CollectorNotYetListening();
            TELLENORLogSend logSend = Settings("L", log, ((IPEndPoint)listener.LocalEndpoint).Port, "TCP");
            logSend.ReadFrom = DateTime.UtcNow.AddSeconds(1).ToString();
            PELNETOEventLogManager manager = new PELNETOEventLogManager();
            BLBSP sp = new BLBSP();
            try
            {
                sp.StartAudit(manager, logSend);
                Thread.Sleep(2000);
                EventLogStore.Write(log, "alpha");
                // The collector starts listening only after alpha has had three seconds to fail.
                Thread.Sleep(3000);
                listener.Start();
                EventLogStore.Write(log, "beta");

                // Over TCP the expected lines carry no <33> priority, unlike in the UDP test, and
                // both arrive over one connection in the order written.
                Assert.Equal(new List<string> { "alpha " + Environment.MachineName + " 100 alpha", "beta " + Environment.MachineName + " 100 beta" },
                    ReceiveTcpLines(listener, 2));
            }
            finally
            {
                sp.StopAudit();
                listener.Stop();
            }
        }
    }

    /// <summary>Logs of Mono's local event log store (MONO_EVENTLOG_TYPE) for the tests.</summary>
    internal static class EventLogStore
    {
        /// <summary>An empty log of the given name, with the source name + "Src".</summary>
        public static string NewLog(string log)
        {
            // An existing log is deleted so each run starts with no entries left from an earlier
            // run.
            if (EventLog.Exists(log))
            {
                EventLog.Delete(log);
            }
            EventLog.CreateEventSource(log + "Src", log);
            return log;
        }

        public static void Write(string log, string text)
        {
            // Event id 100 is the " 100 " seen in the expected lines, and the text becomes the
            // entry's first replacement string.
            EventLog.WriteEntry(log + "Src", text, EventLogEntryType.Information, 100);
        }
    }
}
