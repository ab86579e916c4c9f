using System.Xml.Serialization;

namespace BLPConfig
{
    /// <summary>
    /// The log sender's settings and position, as kept in SyslogSenderConfigDetails.xml (one element
    /// per property, written and read by PELNETOHelper).
    /// </summary>
    public class TELLENORLogSend
    {
        /// <summary>"L": forward the event log LogToRead; "F": forward the lines of the files in the folder LogToRead.</summary>
        public string FlagType;
        /// <summary>An event log name (L) or a folder path (F).</summary>
        public string LogToRead;
        /// <summary>The collector's address.</summary>
        public string ServerIP;
        /// <summary>The collector's port.</summary>
        public string ServerPort;
        /// <summary>"UDP" or "TCP".</summary>
        public string OutputType;
        /// <summary>Checkpoint time (UTC): L sends only entries generated after it; F: the time of the last scan of the folder.</summary>
        public string ReadFrom;
        /// <summary>Checkpoint record: L the record number of the last entry sent; F the number of the last line read from FileName.</summary>
        public string RecordIndex;
        /// <summary>Batch size: the checkpoint is saved after every NoOfRecords + 1 sends.</summary>
        public string NoOfRecords;
        /// <summary>F only: the name of the file in LogToRead that RecordIndex counts the lines of.</summary>
        public string FileName;
        /// <summary>The folder the settings were read from (set by ReadXMLFile, not saved).</summary>
        [XmlIgnore]
        public string ConfigFile;
    }
}
