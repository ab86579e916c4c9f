using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using  System.Windows.Forms;
using System.Threading;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;

namespace CynoNia
{
    /// <summary>
    /// Class Name     : JALTETRAFileHandler
    /// Description    : This class helps to perform different file operations in the application.
    /// </summary>
    public class JALTETRAFileHandler : PELNETODisposableObject
    {
        public JALTETRAFileHandler()
        {
        }

        /// <summary>
        /// Compresess the Input source file to ZIP
        /// </summary>
        /// <param name="inputFilePath">file path of the source file</param>
        /// <param name="outputFilePath">file path of the output file</param>
        /// <param name="password">password to be set for the out put file(Zip)</param>
        public static void ZipFile(string inputFilePath, string outputFilePath, string password)
        {
            //Store Base Path length to calculate folderstructure
            int BasePathLength = Directory.GetParent(inputFilePath).ToString().Length;

            //Base Path length incremented to avoid addition of first \  e.g C:\Test as Base Path for Test.txt
            BasePathLength++;
            FileStream objFileStream = null;
            byte[] buffer;
            string strOutPutFilePath = outputFilePath;
            ZipOutputStream OutPutStream = null;
            ZipEntry objZipEntry = null;
          
            try
            {
                // File.Create replaces any existing file of this name and throws if the target
                // folder is missing.
                OutPutStream  = new ZipOutputStream(File.Create(strOutPutFilePath));

                //Set password if any
                if (password != null && password != string.Empty)
                {
                    OutPutStream.Password = password;
                }
                
                // 9 is the highest deflate level: smallest output, slowest compression.
                OutPutStream.SetLevel(9);

                string file = inputFilePath;   
                // The entry name is the path after its parent folder. For example, C:\Logs\a.evt
                // has parent C:\Logs (7 chars), so 8 chars are skipped and the entry is a.evt.
                objZipEntry = new ZipEntry(file.Remove(0, BasePathLength));
                OutPutStream.PutNextEntry(objZipEntry);

                if (!file.EndsWith("/"))  // if a file ends with '/' its a directory and has no data
                {
                    objFileStream = File.OpenRead(file);
                    buffer = new byte[objFileStream.Length];
                    objFileStream.Read(buffer, 0, buffer.Length);
                     OutPutStream.Write(buffer, 0, buffer.Length);
                }

                // Finish writes the zip central directory, which the archive needs to be readable.
                OutPutStream.Finish();
                OutPutStream.Close();
                OutPutStream.Dispose();

                if (objFileStream != null)
                {
                    objFileStream.Close();
                    objFileStream.Dispose();
                }
            }
            catch (Exception objException)
            {
                // Rethrow the exception to caller for handling
                throw objException;
            }
            finally
            {
                // Closed here as well, so a failure above leaves neither file open; closing a
                // closed stream again does nothing.
                if (objFileStream != null)
                {
                    objFileStream.Close();
                }
                if (OutPutStream != null)
                {
                    OutPutStream.Close();
                }
            }

        }

        /// <summary>
        /// Removes the old EVT folders.
        /// </summary>
        /// <param name="pstrlogpath">Path of the backup  folder.</param>
        /// <param name="evtFileThrsholdCount">Age in days after which backup files are deleted.</param>
        public static void RemoveOldEvtFolders(string pstrlogpath, int evtFileThrsholdCount)
        {
            try
            {

                // Created when absent so GetDirectories does not throw on the first run.
                if (!Directory.Exists(pstrlogpath + @"\NASBackup"))
                {
                    Directory.CreateDirectory(pstrlogpath + @"\NASBackup");
                }
                string[] dirs = Directory.GetDirectories(pstrlogpath + @"\NASBackup");
                int yyyyMMdd = 0;
                foreach (string dir in dirs)
                {
                    // Every subfolder name must parse as an Int32, as the yyyyMMdd names from
                    // MoveOldEvtFiles do. Any other name throws and stops the sweep of later
                    // folders.
                    yyyyMMdd = Convert.ToInt32(dir.Substring(dir.LastIndexOf(Path.DirectorySeparatorChar) + 1));

                    string[] backupFiles = Directory.GetFiles(pstrlogpath + @"\NASBackup\" + yyyyMMdd);
                    if (backupFiles.Length > 0)
                    {
                        foreach (string file in backupFiles)
                        {
                            FileInfo backupFile = new FileInfo(file);
                            // A file is deleted once its local creation time plus the threshold is
                            // before now. For example, 1 deletes files older than a day, and
                            // zero or less deletes every file.
                            if (backupFile.CreationTime.AddDays(evtFileThrsholdCount) < DateTime.Now)
                            {
                                System.IO.File.Delete(file);
                            }

                        }

                    }
                    else
                    {
                        // Only folders already empty when listed are removed, so a folder emptied
                        // above goes on the next call.
                        System.IO.Directory.Delete(pstrlogpath + @"\NASBackup\" + yyyyMMdd);
                    }
                }
                
            }
            // Catch all the exceptions here
            catch (Exception objException)
            {
                
                // Rethrow the exception to caller for handling
                throw objException;
            }

        }
        /// <summary>
        /// Moving The Old EVT Files To Backup Folder
        /// </summary>
        /// <param name="fiEvt">File Info.</param>
        public static void MoveOldEvtFiles(System.IO.FileInfo fiEvt)
        {
            try
            {
                // The backup folder is this file's own folder plus NASBackup and its local
                // creation date. RemoveOldEvtFolders finds it only when given this same folder.
                if (!System.IO.Directory.Exists(fiEvt.DirectoryName + @"\NASBackup" + @"\" + fiEvt.CreationTime.ToString("yyyyMMdd")))
                {
                    System.IO.Directory.CreateDirectory(fiEvt.DirectoryName + @"\NASBackup" + @"\" + fiEvt.CreationTime.ToString("yyyyMMdd"));
                }
                if (System.IO.File.Exists(fiEvt.DirectoryName + @"\" + fiEvt.Name))
                {
                    // File.Move throws if the backup folder already holds a file of this name.
                    System.IO.File.Move(fiEvt.DirectoryName + @"\" + fiEvt.Name, fiEvt.DirectoryName + @"\NASBackup" + @"\" + fiEvt.CreationTime.ToString("yyyyMMdd") + @"\" + fiEvt.Name);
                }
            }
            // Catch all the exceptions here
            catch (Exception objException)
            {
                // Rethrow the exception to caller for handling
                throw objException;
            }
        }

        /// <summary>
        /// Zip The old event log Files To Backup Folder
        /// </summary>
        /// <param name="arrEvtLogs">File Info.</param>
        public static void ZipOldEvtFiles(ArrayList arrEvtLogs)
        {
            try
            {
                // Zip all old EVT files into the native event logs folder
                foreach (FileInfo fiEvtArchive in arrEvtLogs)
                {
                    if (System.IO.File.Exists(fiEvtArchive.DirectoryName + @"\" + fiEvtArchive.Name))
                    {
                        string actaualEvtArchiveFile = fiEvtArchive.DirectoryName + @"\" + fiEvtArchive.Name;
                        string outputfileName = @"Security Management Framework\Agent\Native Event Logs";
                        string parentDirPath = "";
                        // StartupPath needs at least two backslashes, or LastIndexOf returns -1
                        // and Remove throws.
                        parentDirPath = Application.StartupPath.Remove(Application.StartupPath.LastIndexOf(Path.DirectorySeparatorChar));  // Remove   \Agent from        C:\Program Files\Security Management Framework\Agent
                        outputfileName = parentDirPath.Remove(parentDirPath.LastIndexOf(Path.DirectorySeparatorChar)) + @"\" + outputfileName;        // C:\Program Files + \Security Management Framework\Agent\Native Event Logs

                        // The name is UTC time to hundredths of a second, 16 digits, so it is
                        // unique only across distinct hundredths.
                        outputfileName = outputfileName + @"\NAS" + DateTime.UtcNow.ToString("yyyyMMddHHmmssff") + ".zip";

                        ZipFile(actaualEvtArchiveFile, outputfileName, "");
                        // Waiting 100 ms moves the clock past the current hundredth of a second,
                        // so the next zip gets a new name instead of overwriting this one.
                        Thread.Sleep(100);
                    }
                }
            }
            // Catch all the exceptions here
            catch (Exception objException)
            {

                // Rethrow the exception to caller for handling
                throw objException;
            }
        }

    }
}
