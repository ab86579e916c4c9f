using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class BLDFileHandler
    {
        /// <summary>
        /// Writes the zip file zipPath holding the given files and folders (folders with all they hold).
        /// With applyBaseDirectory the names are taken relative to baseDirectory and stored that way;
        /// includeBaseFolder puts the name of baseDirectory in front of every entry.
        /// </summary>
        public static void Zip(string zipPath, string baseDirectory, bool applyBaseDirectory, bool includeBaseFolder, string[] filesOrDirectories)
        {
            string strBase = applyBaseDirectory ? Path.GetFullPath(baseDirectory) : string.Empty;
            string strPrefix = includeBaseFolder ? Path.GetFileName(strBase.TrimEnd(Path.DirectorySeparatorChar)) + "/" : string.Empty;
            using (ZipOutputStream udoZip = new ZipOutputStream(File.Create(zipPath)))
            {
                foreach (string strItem in filesOrDirectories)
                {
                    string strPath = applyBaseDirectory ? Path.Combine(strBase, strItem) : strItem;
                    string[] arrFiles = Directory.Exists(strPath)
                        ? Directory.GetFiles(strPath, "*", SearchOption.AllDirectories)
                        : new string[] { strPath };
                    foreach (string strFile in arrFiles)
                    {
                        string strName = applyBaseDirectory ? Path.GetFullPath(strFile).Substring(strBase.Length).TrimStart(Path.DirectorySeparatorChar) : Path.GetFileName(strFile);
                        udoZip.PutNextEntry(new ZipEntry(strPrefix + strName.Replace(Path.DirectorySeparatorChar, '/')));
                        using (FileStream udoIn = File.OpenRead(strFile))
                        {
                            udoIn.CopyTo(udoZip);
                        }
                        udoZip.CloseEntry();
                    }
                }
            }
        }
    }
}
