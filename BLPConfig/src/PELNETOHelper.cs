using System.IO;
using System.Xml.Serialization;

namespace BLPConfig
{
    /// <summary>
    /// Reads and writes SyslogSenderConfigDetails.xml in a given folder.
    /// </summary>
    public class PELNETOHelper
    {
        public const string CONFIG_FILE_NAME = "SyslogSenderConfigDetails.xml";

        private static readonly XmlSerializer mudoSerializer = new XmlSerializer(typeof(TELLENORLogSend));
        private static readonly object mobjLock = new object();

        /// <summary>
        /// Reads the settings from the file in the folder pstrConfigFolder and remembers that folder
        /// in ConfigFile. Returns null when the file cannot be read.
        /// </summary>
        public TELLENORLogSend ReadXMLFile(string pstrConfigFolder)
        {
            try
            {
                lock (mobjLock)
                {
                    using (StreamReader udoReader = new StreamReader(Path.Combine(pstrConfigFolder, CONFIG_FILE_NAME)))
                    {
                        TELLENORLogSend udoLogSend = (TELLENORLogSend)mudoSerializer.Deserialize(udoReader);
                        udoLogSend.ConfigFile = pstrConfigFolder;
                        return udoLogSend;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the settings into the file in the folder pstrConfigFolder. Nothing is written for
        /// null settings, and a failure is not thrown.
        /// </summary>
        public void WritetoXMLFile(string pstrConfigFolder, TELLENORLogSend pudoLogSend)
        {
            if (pudoLogSend == null)
            {
                return;
            }
            try
            {
                lock (mobjLock)
                {
                    using (StreamWriter udoWriter = new StreamWriter(Path.Combine(pstrConfigFolder, CONFIG_FILE_NAME), false))
                    {
                        mudoSerializer.Serialize(udoWriter, pudoLogSend);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
