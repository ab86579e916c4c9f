/*
 * Runs PrineRex.exe, a compiled marker service and the NAS service against the sc command and
 * Mono's file-based event log, each test inside its own temporary root. Run starts a process with
 * that root's registry and event log folders in its environment and reads all of its output. Sc
 * wraps Run, parses any FAILED code and checks it against the exit status. WaitRunning polls sc
 * query until the service is RUNNING and returns its PID. BuildService compiles the marker source
 * into Bin under the root, and the tests then read markers.txt or the event log files to see which
 * starts, stops and errors happened.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.CSharp;
using Xunit;

namespace Security.Tests.PrineRex
{
    /// <summary>PrineRex.exe restarting LTA_NAS_Service through the Service Control Manager stand-in (stubs/sc, on
    /// PATH through env.sh), the NAS service's own start and stop there, and the sc errors the service installer
    /// relies on. Each test has its own registry
    /// (SC_REGISTRY) and event log store in a temp folder; Dispose ends what a test left running.</summary>
    public class ServiceRestartTests : IDisposable
    {
        /// <summary>
        /// The service name shared by the marker source, the sc calls and PrineRex; event log
        /// entries are checked for it as their source.
        /// </summary>
        private const string Service = "LTA_NAS_Service";

        /// <summary>A ServiceBase service; it appends "OnStart|OnStop pid StartupPath" to markers.txt in its own folder. While
        /// a file "starting" is in that folder, its OnStart does not return.</summary>
        private const string ServiceSource = @"
using System.IO; using System.ServiceProcess; using System.Windows.Forms;
class MarkerService : ServiceBase
{
    MarkerService() { ServiceName = ""LTA_NAS_Service""; }
    static void Main() { ServiceBase.Run(new MarkerService()); }
    void Mark(string what) { File.AppendAllText(Path.Combine(Application.StartupPath, ""markers.txt""),
        what + "" "" + System.Diagnostics.Process.GetCurrentProcess().Id + "" "" + Application.StartupPath + ""\n""); }
    protected override void OnStart(string[] args) {
        while (File.Exists(Path.Combine(Application.StartupPath, ""starting""))) System.Threading.Thread.Sleep(100);
        Mark(""OnStart""); }
    protected override void OnStop() { Mark(""OnStop""); }
}";

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh random root
        /// holding its registry, event log store and Bin folder.
        /// </summary>
        private readonly string mstrRoot = Path.Combine(Path.GetTempPath(), "sc-" + Path.GetRandomFileName());

        private string Registry { get { return Path.Combine(mstrRoot, "SCM"); } }

        private static string PrineRexExe
        {
            // PrineRex.exe is found in the Bin folder next to the test assembly's folder; the NAS
            // service test copies that whole folder.
            get { return Path.Combine(Path.GetDirectoryName(typeof(ServiceRestartTests).Assembly.Location), "..", "Bin", "PrineRex.exe"); }
        }

        public ServiceRestartTests()
        {
            // The event log folder exists from the start, so a test can list it even when nothing
            // was logged.
            Directory.CreateDirectory(Path.Combine(mstrRoot, "EventLog"));
        }

        public void Dispose()
        {
            // mono-service removes its lock file (holding its pid) when it ends
            foreach (string lockFile in Directory.Exists(Registry) ? Directory.GetFiles(Registry, "*.lock") : new string[0])
            {
                // The lock file holds the pid; any failure, such as a process that has already
                // ended or an unreadable file, is ignored so cleanup goes on.
                try { Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill(); } catch (Exception) { }
            }
            try { Directory.Delete(mstrRoot, true); } catch (IOException) { }
        }

        private int Run(string file, string args, out string output, int timeoutMs = 30000)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["SC_REGISTRY"] = Registry;
            // The local: prefix makes Mono's EventLog write entries as files under this folder,
            // which the tests then read back.
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(mstrRoot, "EventLog");
            using (Process process = Process.Start(start))
            {
                // Output is read asynchronously before the wait, so a child that fills the pipe
                // cannot stall while this side waits for it to exit.
                Task<string> read = process.StandardOutput.ReadToEndAsync();
                // On timeout the child is killed and a TimeoutException names the command;
                // otherwise all output and the exit code are returned.
                if (!process.WaitForExit(timeoutMs))
                {
                    process.Kill();
                    throw new TimeoutException(file + " " + args);
                }
                output = read.Result;
                return process.ExitCode;
            }
        }

        /// <summary>Runs sc; returns 0 or the Win32 code of its "FAILED code:" line, which is also its exit status
        /// (the low 8 bits of it: Linux keeps no more).</summary>
        private int Sc(string args)
        {
            string output;
            int status = Run("sc", args, out output);
            Match failed = Regex.Match(output, @"FAILED (\d+):");
            int code = failed.Success ? int.Parse(failed.Groups[1].Value) : 0;
            // For example, code 1060 is hex 424, so the exit status must be 0x24, which is 36.
            Assert.Equal(code & 0xFF, status);
            return code;
        }

        /// <summary>Waits until sc query shows the service RUNNING (OnStart done); returns its PID.</summary>
        private int WaitRunning()
        {
            string output = "";
            for (int i = 0; i < 100; i++)
            {
                Run("sc", "query " + Service, out output);
                // Matches state 4 RUNNING followed anywhere later by the PID line; the loop tries
                // 100 times, 200 ms apart, for about twenty seconds.
                Match running = Regex.Match(output, @"STATE\s+:\s+4\s+RUNNING[\s\S]*PID\s+:\s+(\d+)");
                if (running.Success)
                {
                    return int.Parse(running.Groups[1].Value);
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("not running: " + output);
        }

        private string BuildService()
        {
            string bin = Path.Combine(mstrRoot, "Bin");
            Directory.CreateDirectory(bin);
            // Compiles against System, System.ServiceProcess and System.Windows.Forms into
            // MarkerService.exe inside Bin; Windows.Forms supplies the Application.StartupPath
            // that the marker source uses.
            CompilerParameters options = new CompilerParameters(
                new[] { "System.dll", "System.ServiceProcess.dll", "System.Windows.Forms.dll" }, Path.Combine(bin, "MarkerService.exe"));
            options.GenerateExecutable = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, ServiceSource);
            // On compile errors, the assert message carries the compiler's output lines.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Output.Cast<string>()));
            return options.OutputAssembly;
        }

        [Fact]
        public void PrineRexStopsTheServiceAndStartsItAgainAsANewProcess()
        {
            string exe = BuildService();
            string bin = Path.GetDirectoryName(exe);
            Assert.Equal(0, Sc("create " + Service + " binPath= \"" + exe.Replace('/', '\\') + "\" start= auto"));
            Assert.Equal(0, Sc("start " + Service));
            int first = WaitRunning();

            string output;
            // PrineRex gets a 60-second limit and must exit with zero.
            Assert.Equal(0, Run("mono", "\"" + PrineRexExe + "\"", out output, 60000));
            int second = WaitRunning();

            // Different PIDs show that the restart made a new process, and the marker lines show
            // the old one stopped before the new one started, both from Bin.
            Assert.NotEqual(first, second);
            Assert.Equal(new[] { "OnStart " + first + " " + bin, "OnStop " + first + " " + bin, "OnStart " + second + " " + bin },
                File.ReadAllLines(Path.Combine(bin, "markers.txt")));
            // No event log file at all: a successful restart logs nothing.
            Assert.Empty(Directory.GetFiles(Path.Combine(mstrRoot, "EventLog"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void PrineRexEndsWithItsErrorInTheEventLogWhenTheServiceDoesNotStop()
        {
            string exe = BuildService();
            // While this file exists, the marker's OnStart keeps looping, so the service stays in
            // its start and takes no stop request.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(exe), "starting"), "");
            Assert.Equal(0, Sc("create " + Service + " binPath= \"" + exe.Replace('/', '\\') + "\" start= auto"));
            // Still starting: it takes no stop request.
            Assert.Equal(0, Sc("start " + Service));

            string output;
            // A longer 90-second limit, because PrineRex waits for the stop to time out before it
            // logs; it still exits with zero.
            Assert.Equal(0, Run("mono", "\"" + PrineRexExe + "\"", out output, 90000));

            // Single requires exactly one log file: PrineRex's error entry, with the service as
            // source and a timeout message.
            string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(mstrRoot, "EventLog"), "*.log", SearchOption.AllDirectories).Single());
            Assert.Contains("Source: " + Service, entry);
            Assert.Contains("Time out has expired", entry);
        }

        /// <summary>The NAS service of out/Bin in an install of its own, whose DBConfig.cfg names a database server that does
        /// not answer.</summary>
        [Fact]
        public void TheNasServiceRunsWhileItWaitsForItsDatabaseAndStops()
        {
            string bin = Path.Combine(mstrRoot, "Bin");
            Directory.CreateDirectory(bin);
            // Copies every file of the built Bin, giving the service an install of its own with
            // Config next to Bin.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(PrineRexExe)))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            // A free port whose listener is stopped at once, so the database server named in
            // DBConfig.cfg gets no answer.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            Guid machineID = Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(mstrRoot, "Config"));
            // MachineID.xml holds a fresh GUID in braces; the same GUID is passed to EncryptFile
            // when DBConfig.cfg is written.
            File.WriteAllText(Path.Combine(mstrRoot, "Config", "MachineID.xml"),
                "<Configuration>\n<MachineID>\n<Guid>{" + machineID + "}</Guid>\n</MachineID>\n</Configuration>\n");
            XmlDocument config = new XmlDocument();
            // ServerName is host,port, pointing at the port that nothing listens on.
            config.LoadXml("<MSSQL><ServerName>127.0.0.1," + port + "</ServerName><Database>NASAudit</Database><ConnectionType>enmSQL</ConnectionType>"
                + "<UserName>sa</UserName><Password>unused</Password></MSSQL>");
            PELNETORijndaelProvider.EncryptFile(config, mstrRoot + "\\Config\\DBConfig.cfg", machineID);
            Assert.Equal(0, Sc("create " + Service + " binPath= \"" + Path.Combine(bin, "BLPNASFilerService.exe") + "\""));

            Assert.Equal(0, Sc("start " + Service));
            // The service reaches RUNNING even though its database is unreachable, and the stop
            // after it must still succeed with code zero.
            WaitRunning();
            Assert.Equal(0, Sc("stop " + Service));

            // The database error only has to appear in one of the event log files, not in a single
            // file.
            Assert.Contains(Directory.GetFiles(Path.Combine(mstrRoot, "EventLog"), "*.log", SearchOption.AllDirectories),
                file => File.ReadAllText(file).Contains("Error occurred in connecting to the database."));
        }

        [Fact]
        public void PrineRexWritesItsErrorToTheEventLogWhenTheServiceIsNotRegistered()
        {
            string output;
            // With no service created, PrineRex still exits with zero and leaves its error in the
            // event log.
            Assert.Equal(0, Run("mono", "\"" + PrineRexExe + "\"", out output));

            string entry = File.ReadAllText(Directory.GetFiles(Path.Combine(mstrRoot, "EventLog"), "*.log", SearchOption.AllDirectories).Single());
            Assert.Contains("Source: " + Service, entry);
            Assert.Contains("Cannot open " + Service + " service", entry);
        }

        [Fact]
        public void ScReportsTheWin32ErrorsTheInstallerReliesOn()
        {
            string create = "create " + Service + " binPath= \"" + BuildService() + "\"";
            // Before create, qc gives 1060 (service does not exist). Then create gives 0, a second
            // create 1073 (service exists), stop while stopped 1062 (not active), start 0, and a
            // second start 1056 (already running).
            Assert.Equal(1060, Sc("qc " + Service));
            Assert.Equal(0, Sc(create));
            Assert.Equal(1073, Sc(create));
            Assert.Equal(1062, Sc("stop " + Service));
            Assert.Equal(0, Sc("start " + Service));
            Assert.Equal(1056, Sc("start " + Service));
        }
    }
}
