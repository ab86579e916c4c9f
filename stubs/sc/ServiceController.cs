// Stand-in for System.ServiceProcess.ServiceController (stubs/sc), compiled into PrineRex on non-Windows builds
// only: Mono's class reaches no service manager there. It drives the Service Control Manager stand-in, the `sc`
// command beside this file (on PATH through env.sh), and has only the members PrineRex calls. On Windows the
// framework's class is used unchanged. The status values are the framework's ServiceControllerStatus, whose numbers
// are the STATE numbers that sc prints.
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>One service of the sc stand-in, read and controlled through the sc command.</summary>
    internal class ServiceController
    {
        private readonly string mstrServiceName;

        /// <summary>Output of the last "sc query", null until Status or CanStop reads it again.</summary>
        private string mstrQuery;

        public ServiceController(string name)
        {
            mstrServiceName = name;
        }

        /// <summary>Forgets the status read so far; the next Status or CanStop asks sc again.</summary>
        public void Refresh()
        {
            mstrQuery = null;
        }

        public ServiceControllerStatus Status
        {
            get { return (ServiceControllerStatus)int.Parse(Regex.Match(Query(), @"STATE\s+:\s+(\d+)").Groups[1].Value); }
        }

        /// <summary>True when sc lists the service as STOPPABLE (it does while it runs).</summary>
        public bool CanStop
        {
            get { return Query().Contains("(STOPPABLE"); }
        }

        public void Start()
        {
            Sc("start", "Cannot start service {0} on computer '.'.");
        }

        /// <summary>Stops the service; sc returns once the service's process has ended.</summary>
        public void Stop()
        {
            Sc("stop", "Cannot stop {0} service on computer '.'.");
        }

        /// <summary>Polls sc until the service is in the given status; throws the framework's TimeoutException once the
        /// timeout has passed.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime start = DateTime.Now;
            Refresh();
            while (Status != desiredStatus)
            {
                if (DateTime.Now - start > timeout)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
                Refresh();
            }
        }

        private string Query()
        {
            if (mstrQuery == null)
            {
                mstrQuery = Sc("query", "Cannot open {0} service on computer '.'.");
            }
            return mstrQuery;
        }

        /// <summary>Runs "sc verb name" and returns its output; a failure throws as the framework does, with the
        /// Win32 error sc reported ("[SC] ... FAILED code:" and its text) as the inner exception.</summary>
        private string Sc(string pstrVerb, string pstrFailure)
        {
            ProcessStartInfo lobjStart = new ProcessStartInfo("sc", pstrVerb + " \"" + mstrServiceName + "\"");
            lobjStart.UseShellExecute = false;
            lobjStart.RedirectStandardOutput = true;
            using (Process lobjSc = Process.Start(lobjStart))
            {
                string lstrOutput = lobjSc.StandardOutput.ReadToEnd();
                lobjSc.WaitForExit();
                if (lobjSc.ExitCode == 0)
                {
                    return lstrOutput;
                }
                Match lobjFailed = Regex.Match(lstrOutput, @"FAILED (\d+):\s*(.*)");
                Win32Exception lobjError = lobjFailed.Success
                    ? new Win32Exception(int.Parse(lobjFailed.Groups[1].Value), lobjFailed.Groups[2].Value.Trim())
                    : new Win32Exception(lobjSc.ExitCode, lstrOutput.Trim());
                throw new InvalidOperationException(string.Format(pstrFailure, mstrServiceName), lobjError);
            }
        }
    }
}
