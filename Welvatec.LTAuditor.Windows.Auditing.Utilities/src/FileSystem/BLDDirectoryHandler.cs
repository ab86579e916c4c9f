using System.IO;

namespace Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem
{
    /// <summary>
    /// Folder helpers.
    /// </summary>
    public static class BLDDirectoryHandler
    {
        /// <summary>
        /// Deletes the folder with everything in it; a missing folder is left as it is.
        /// </summary>
        public static void DeleteFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        /// <summary>
        /// Creates the folder and any missing parent.
        /// </summary>
        public static void CreateFolder(string folderPath)
        {
            Directory.CreateDirectory(folderPath);
        }
    }
}
