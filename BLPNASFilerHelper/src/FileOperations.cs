using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace BLPNASFilerHelper
{
    public class FileOperations
    {
        /// <summary>
        /// The install root (the parent of the folder holding the service's assemblies), ending in
        /// a separator, so that callers append "config" for the configuration folder.
        /// </summary>
        public static string Get_LTA_SMF_Path()
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Loads an XML file. On failure it gives null, or throws when pblnThrowOnError is set.
        /// </summary>
        public static XmlDocument ReadFile(string pstrFilePath, bool pblnThrowOnError)
        {
            try
            {
                XmlDocument objDocument = new XmlDocument();
                objDocument.Load(pstrFilePath);
                return objDocument;
            }
            catch (Exception)
            {
                if (pblnThrowOnError)
                {
                    throw;
                }
                return null;
            }
        }
    }
}
