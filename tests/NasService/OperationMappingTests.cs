/*
 * Checks how BaseEvtReader turns a watcher record into an operation name and numeric id, and which
 * stored filer type names parse to the types the service acts on. A small subclass exposes the
 * protected mapping methods and gives every abstract member an empty body, so it can be built
 * without starting a reader. Each theory case builds a record the way the file watcher does and
 * passes it through both mappings in turn.
 */
using System;
using System.IO;
using LannoVia;
using LorlaZa;
using WelneBex;
using Xunit;

namespace Security.Tests.NasService
{
    public class OperationMappingTests
    {
        /// <summary>The share watcher's view of BaseEvtReader's operation mapping (no events list: "CFSAudit").</summary>
        private class Reader : BaseEvtReader
        {
            public Reader() : base("CFSAudit") { }
            /// <summary>
            /// Exposes the protected GetOperation and GetOperationId; the overrides below do
            /// nothing and exist only because the base class requires them.
            /// </summary>
            public string Operation(TELLENORWatcherRecord record) { return GetOperation(record); }
            public int OperationId(string operation) { return GetOperationId(operation); }
            public override bool IsAlive { get { return true; } }
            public override void Start(object pobjStateData) { }
            public override void Stop() { }
            public override void StartAudit(object startAuditData) { }
            public override void CreateArchive() { }
            public override bool EventLogEntryProcessingInquirer(TELLENOREventLogEntry eventLogEntryToProcess) { return true; }
            public override void Resurrect() { }
        }

        /// <summary>A record as PELNETOFileWatcher makes it: the change parsed from the FileSystemWatcher's
        /// change type name, the details from the watcher's filter.</summary>
        [Theory]
        [InlineData(WatcherChangeTypes.Created, NASEnumChangeDetails.FileName, "NewFile", 256)]
        [InlineData(WatcherChangeTypes.Deleted, NASEnumChangeDetails.DirectoryName, "FolderDeletion", 261)]
        [InlineData(WatcherChangeTypes.Renamed, NASEnumChangeDetails.FileName, "Renaming", 258)]
        [InlineData(WatcherChangeTypes.Changed, NASEnumChangeDetails.LastWrite, "Modification", 259)]
        [InlineData(WatcherChangeTypes.Changed, NASEnumChangeDetails.Security, "SecurityFileOrSecurityFolder", 263)]
        [InlineData(WatcherChangeTypes.Changed, NASEnumChangeDetails.Attributes, "AttributeChange", 265)]
        public void TheWatchersRecordsMapToOperations(WatcherChangeTypes change, NASEnumChangeDetails details, string operation, int id)
        {
            TELLENORWatcherRecord record = new TELLENORWatcherRecord();
            // The change is converted by name, so Created becomes NASEnumChange.Created; the parse
            // throws if NASEnumChange has no member named like the watcher's change type.
            record.Change = (NASEnumChange)Enum.Parse(typeof(NASEnumChange), change.ToString());
            // The details choose among records with the same change: Changed with LastWrite gives
            // Modification, with Security gives SecurityFileOrSecurityFolder, and with Attributes
            // gives AttributeChange.
            record.ChangeDetails = details;
            Reader reader = new Reader();

            Assert.Equal(operation, reader.Operation(record));
            // The id is looked up from the operation name, not from the record, so both mappings
            // are checked as one chain: Created with FileName gives NewFile, and NewFile gives
            // 256.
            Assert.Equal(id, reader.OperationId(operation));
        }

        /// <summary>
        /// Enum.Parse finds the upper-cased text by member name, so these asserts pass only if
        /// members named NETAPP and CELLERA exist and hold the same values as cfseONTAP and
        /// BDCCelerra.
        /// </summary>
        [Fact]
        public void TheStoredFilerTypeNamesParseToTheTypesTheServiceStartsReadersFor()
        {
            // BLBDBInfoConfig.GetCommonSettingsFromDB parses the upper-cased name; NASFilerService compares with cfseONTAP.
            Assert.Equal(NASEnumCFSType.cfseONTAP, (NASEnumCFSType)Enum.Parse(typeof(NASEnumCFSType), "NetApp".ToUpper()));
            Assert.Equal(NASEnumCFSType.BDCCelerra, (NASEnumCFSType)Enum.Parse(typeof(NASEnumCFSType), "Cellera".ToUpper()));
        }
    }
}
