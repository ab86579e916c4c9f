using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>A trace log of the service (NASTraceLog in &lt;install&gt;\TraceLogs) rotated by its timer while a thread writes it.</summary>
    public class TraceLogTests
    {
        [Fact]
        public void EveryLineWrittenWhileTheLogRotatesIsInTheLogOrItsArchives()
        {
            string name = "TraceLogTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(NASTraceLog).Assembly.Location)), "TraceLogs");
            NASTraceLog log = new NASTraceLog(name + ".txt");
            MethodInfo rotate = typeof(NASTraceLog).GetMethod("TraceLogTimer", BindingFlags.NonPublic | BindingFlags.Static);
            bool rotating = true;
            int written = 0;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    for (; rotating; written++)
                        log.WriteLine("line " + written);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            // The timer's pass over the trace logs of the process, at most once every hundredth of a second (the archive's
            // name holds the time to hundredths).
            for (int i = 0; i < 50 && thread.IsAlive; i++)
            {
                Thread.Sleep(15);
                rotate.Invoke(null, new object[] { null });
            }
            rotating = false;
            thread.Join();
            log.Close();

            string[] files = Directory.GetFiles(folder, name + "*");
            int lines = files.Sum(file => File.ReadAllLines(file).Length);
            foreach (string file in files)
                File.Delete(file);
            Assert.Null(error);
            Assert.Equal(written, lines);
        }
    }
}
