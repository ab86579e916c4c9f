/*
 * Drives PELNETOFileWatcher on real folders and collects the TELLENORWatcherRecord objects it
 * pushes into a PELNETOThreadSafeLinkList. One test creates, renames and deletes a file in a
 * subfolder of a fresh share folder and polls the list until three records arrive. The other
 * points the watcher at a single file and checks that a write to it adds nothing. Records are
 * drained with Pop while Count is above zero, and the watcher is disposed before its folders or
 * files are removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LannoVia;
using LorlaZa;
using Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService;
using WelneBex;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>PELNETOFileWatcher on a share's UNC path, as CFSAudit starts it for a path of NASFilters.xml.</summary>
    public class ShareWatcherTests
    {
        [Fact]
        public void AFileCreatedRenamedAndDeletedInTheShareGivesRecordsUnderItsUncPath()
        {
            // A random suffix of eight hex digits keeps each run's share folder apart; the same
            // string is the watched path and the prefix of every expected record path.
            string share = @"\\127.0.0.1\nastest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(share + @"\dir");
            PELNETOThreadSafeLinkList records = new PELNETOThreadSafeLinkList();
            // The file name watcher with CFSAudit's flags: created, deleted, renamed.
            PELNETOFileWatcher watcher = new PELNETOFileWatcher(true, NotifyFilters.FileName, share, records, 2,
                (int)(NASEnumWatchFlag.IsCreated | NASEnumWatchFlag.IsDeleted | NASEnumWatchFlag.IsRenamed));
            List<string> seen = new List<string>();
            try
            {
                File.WriteAllText(share + @"\dir\a.txt", "a");
                // A rename as a client makes it (Mono's File.Move links and unlinks).
                Process.Start("mv", Path.GetFullPath(share + @"\dir\a.txt") + " " + Path.GetFullPath(share + @"\dir\b.txt")).WaitForExit();
                File.Delete(share + @"\dir\b.txt");
                // Polls up to 100 times, 50 ms apart (about five seconds), and stops as soon as
                // three records have been collected.
                for (int i = 0; i < 100 && seen.Count < 3; i++)
                {
                    Thread.Sleep(50);
                    while (records.Count > 0)
                    {
                        TELLENORWatcherRecord record = (TELLENORWatcherRecord)records.Pop();
                        // Each record becomes change, full path and new name: created and deleted
                        // records carry a dash as the new name, while the rename carries the old
                        // full path and the new one.
                        seen.Add(record.Change + " " + record.FullPath + " " + record.NewFileName);
                    }
                }
            }
            finally
            {
                // Disposed in finally so the watcher stops before its folder is deleted, even when
                // a file step throws.
                watcher.Dispose();
                Directory.Delete(share, true);
            }

            // Records can arrive in any order, so they are sorted before the comparison; sorting
            // by their first word gives Created, Deleted, Renamed.
            Assert.Equal(new[] {
                "Created " + share + @"\dir\a.txt -",
                "Deleted " + share + @"\dir\b.txt -",
                "Renamed " + share + @"\dir\a.txt " + share + @"\dir\b.txt" }, seen.OrderBy(line => line));
        }

        [Fact]
        public void AFilesPathGetsNoWatcherAsAMissingPathDoes()
        {
            string file = Path.GetTempFileName();
            PELNETOThreadSafeLinkList records = new PELNETOThreadSafeLinkList();
            // The path names a file, not a folder; even with last-write changes and the modified
            // flag asked for, the write below must leave the list empty.
            PELNETOFileWatcher watcher = new PELNETOFileWatcher(true, NotifyFilters.LastWrite, file, records, 2, (int)NASEnumWatchFlag.IsModified);
            File.AppendAllText(file, "a");
            // Gives any event 200 ms to arrive before the watcher is disposed and the list is
            // counted.
            Thread.Sleep(200);
            watcher.Dispose();
            File.Delete(file);

            Assert.Equal(0, records.Count);
        }
    }
}
