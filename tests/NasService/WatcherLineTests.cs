/*
 * Checks the text line that CFSAudit.WriteToDB builds for a created-file record, and how it picks
 * the filer that a UNC path belongs to. Line puts two filers in the service's static settings list
 * and creates a CFSAudit without running its constructor. It then fills the fields WriteToDB
 * reads, directly or through reflection, and invokes the private method on one record. The tests
 * vary the host in the audit's id-to-host map and the host part of the path, then compare the
 * whole line or its start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using BLPNASFilerHelper;
using LorlaZa;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService;
using WelneBex;
using Xunit;

namespace Security.Tests.NasService
{
    /// <summary>The share watcher's data line (CFSAudit.WriteToDB) for a record PELNETOFileWatcher makes.</summary>
    public class WatcherLineTests
    {
        /// <summary>
        /// Every call overwrites NASFilerService.arrCFSSettings, a static list shared by the
        /// service, so each test sees only the two filers set here.
        /// </summary>
        private static string Line(string host, string fullPath)
        {
            NASSettings filer = new NASSettings();
            filer.mintFilerSystemId = 1;
            filer.mstrIPAddress = "127.0.0.1";
            filer.mstrMachineName = "FILER1";
            filer.menmType = NASEnumCFSType.NETAPP;
            // Maps the share name to its volume path for filer 1; the expected lines show the
            // share part of the UNC path replaced by this mount point, with slashes turned to
            // backslashes.
            filer.mNASSharedPathDictionary.Add("data", "/vol/vol0/data");
            NASSettings other = new NASSettings();
            other.mintFilerSystemId = 2;
            other.mstrIPAddress = "127.0.0.11";
            other.mstrMachineName = "FILER2";
            NASFilerService.arrCFSSettings = new ArrayList { filer, other };
            // The watcher without its constructor, which opens the data and heartbeat files of a running watcher.
            CFSAudit audit = (CFSAudit)FormatterServices.GetUninitializedObject(typeof(CFSAudit));
            audit.mudoCFSSettings = filer;
            // Filer 2's entry comes first, so a lookup that accepted an address merely containing
            // the host would reach it before filer 1.
            audit.mCFSIDPathDictionary = new Dictionary<int, string> { { 2, "127.0.0.11" }, { 1, host } };
            typeof(CFSAudit).GetField("udoAuditTraceLog", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(audit, new NASTraceLog("WatcherLineTests.txt"));
            TELLENORWatcherRecord record = new TELLENORWatcherRecord();
            record.Change = (NASEnumChange)Enum.Parse(typeof(NASEnumChange), WatcherChangeTypes.Created.ToString());
            record.ChangeDetails = NASEnumChangeDetails.FileName;
            // A fixed UTC time keeps the line's time field the same on every run.
            record.DateTime = new DateTime(2026, 12, 13, 10, 30, 0, DateTimeKind.Utc);
            record.FullPath = fullPath;
            // A dash as the new name, as the watcher gives for records that are not renames.
            record.NewFileName = "-";
            return (string)typeof(CFSAudit).GetMethod("WriteToDB", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(audit, new object[] { record });
        }

        [Fact]
        public void AFileCreatedInAShareGivesItsPathOnTheFilersVolume()
        {
            // Bar-separated fields after an empty first one: filer id, time, operation name,
            // operation id, path on the volume, new name, then the UNC path as given.
            Assert.Equal(@"|1|12/13/2026 10:30:00 AM|NewFile|256|\vol\vol0\data\dir\report.txt|-|\\127.0.0.1\data\dir\report.txt",
                Line("127.0.0.1", @"\\127.0.0.1\data\dir\report.txt"));
        }

        [Fact]
        public void TheFilerIsTheOneWhoseAddressIsTheHostNotOneThatContainsIt()
        {
            // 127.0.0.11 contains 127.0.0.1: only filer 1 gives its id.
            Assert.StartsWith("|1|12/13/2026", Line("127.0.0.1", @"\\127.0.0.1\data\report.txt"));
        }

        /// <summary>
        /// The path's host is the filer's machine name while the id map holds its address, yet the
        /// line still carries filer 1's id and volume path, and the name stays in the last field.
        /// </summary>
        [Fact]
        public void AShareNamedByTheFilersNameWhereItsEntryHoldsItsAddressGivesTheFilersLine()
        {
            // NASFilters.xml names the filer's shares by address and by name: the id's one entry holds the address.
            Assert.Equal(@"|1|12/13/2026 10:30:00 AM|NewFile|256|\vol\vol0\data\report.txt|-|\\FILER1\data\report.txt",
                Line("127.0.0.1", @"\\FILER1\data\report.txt"));
        }
    }
}
