/*
 * Checks NASSettings against a filer process that the class fixture starts once for all the tests
 * here, and checks how FileOperations.ReadFile treats broken XML. The fixture picks a free port
 * and records one share through a one-off run of the filer program. It then starts the program
 * serving, waits until it accepts connections, and puts the port in the test process's environment
 * so the settings' calls reach it. The tests log in with the user and password the fixture gave
 * the filer, or with a wrong password, and read the share dictionary that ConvertPath fills.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BLPNASFilerHelper;
using NetApp.Manage;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>Starts the NetApp filer stand-in (out/Bin/NetAppFiler.exe serve) on a free port with its own share list.</summary>
    public sealed class FilerFixture : IDisposable
    {
        public readonly int Port;
        private readonly Process mFiler;
        /// <summary>
        /// Each fixture gets its own randomly named data folder, so the share list starts empty and
        /// no two runs share one; Dispose deletes it with everything in it.
        /// </summary>
        private readonly string mDataFolder = Path.Combine(Path.GetTempPath(), "nasfiler-" + Guid.NewGuid().ToString("N"));

        public FilerFixture()
        {
            // Binding port zero lets the system pick an unused port; the listener is stopped at
            // once so the filer process can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(FilerFixture).Assembly.Location), "..", "Bin", "NetAppFiler.exe");
            // The share command must finish before serve starts, so the served share list already
            // holds Vol_Data with its mount point.
            Run(exe, "share Vol_Data /vol/vol0/data").WaitForExit();
            mFiler = Run(exe, "serve");
            // Tries up to 100 connects, sleeping 100 ms after each refused one (about ten seconds
            // at most), and stops at the first connect that succeeds.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", Port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // NaServer sends the filer's port 80 to the stand-in's port.
            Environment.SetEnvironmentVariable("NETAPP_FILER_PORT", Port.ToString());
        }

        private Process Run(string exe, string args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            // Every child gets the same port, data folder and login, so the share run and the
            // serve run use one share list, and the serve run accepts the user and password that
            // Filer passes.
            start.EnvironmentVariables["NETAPP_FILER_PORT"] = Port.ToString();
            start.EnvironmentVariables["NETAPP_FILER_DATA"] = mDataFolder;
            start.EnvironmentVariables["NETAPP_FILER_USER"] = "root";
            start.EnvironmentVariables["NETAPP_FILER_PASSWORD"] = "filer-secret";
            return Process.Start(start);
        }

        public void Dispose()
        {
            try { mFiler.Kill(); mFiler.WaitForExit(5000); } catch (InvalidOperationException) { }
            Directory.Delete(mDataFolder, true);
        }
    }

    public class NASSettingsTests : IClassFixture<FilerFixture>
    {
        /// <summary>
        /// Builds settings for a filer on the local host with the given password; only the password
        /// set in Run gets past the fixture's filer.
        /// </summary>
        private static NASSettings Filer(string password)
        {
            NASSettings settings = new NASSettings();
            settings.mstrIPAddress = "127.0.0.1";
            settings.mintMajorVersion = 1;
            settings.mintMinorVersion = 7;
            settings.mstrUserName = "root";
            settings.mstrPassword = password;
            return settings;
        }

        public NASSettingsTests(FilerFixture filer)
        {
        }

        [Fact]
        public void ConvertPathFillsTheSharesWithTheFilersMountPoints()
        {
            NASSettings settings = Filer("filer-secret");
            // The stale entry is added before the call; the count of two below shows that
            // ConvertPath replaces the dictionary's contents rather than adding to them.
            settings.mNASSharedPathDictionary.Add("stale", "/vol/old");

            settings.ConvertPath();

            Assert.Equal(2, settings.mNASSharedPathDictionary.Count);
            Assert.Equal("/vol/vol0/etc", settings.mNASSharedPathDictionary["etc$"]);
            // CFSAudit looks the share of a UNC path up lower-cased.
            Assert.Equal("/vol/vol0/data", settings.mNASSharedPathDictionary["vol_data"]);
        }

        [Fact]
        public void ConvertPathThrowsWhenTheFilerRefusesTheLogin()
        {
            // The service then falls back to the shared paths kept in the database.
            Assert.Throws<NaException>(() => Filer("wrong").ConvertPath());
        }

        [Fact]
        public void ReadFileGivesNullForAFileThatIsNotXml()
        {
            string path = Path.GetTempFileName();
            // The text stops inside an attribute, so it is not well-formed; ReadFile must give
            // null for it instead of throwing.
            File.WriteAllText(path, "<Filters><Share Path=");
            Assert.Null(FileOperations.ReadFile(path, false));
            File.Delete(path);
        }
    }
}
