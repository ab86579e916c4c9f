/*
 * Loads the .dat files found under a FilerData folder into a database, then writes each device's
 * matched database records to the Windows event log and clears that device's old records. Start
 * drives everything: IsInsertedintoDB runs first, and then each device in the list is queried,
 * logged and cleaned in turn. The device Hashtable is the shared state: each key is text searched
 * for in a file's path, and each value is the device ID used for loading, querying and deleting.
 * Stop only raises a flag, which is checked between files and between devices, so the current item
 * always finishes.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using BrateVio;
using Welvatec.LTAuditor.NetAppFiler.Service.NetAppFilerService;


using LorlaZa;


using System.Data.SqlTypes;
using System.Xml.Schema;
namespace Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService
{
    public class CFSHelper:BaseEvtReader
    {
        /// <summary>
        /// Folder holding the running assembly; the FilerData folder is placed beside it, not
        /// inside it.
        /// </summary>
        string lstrPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string lstrParentFolder = string.Empty;
        BrateVio.BLBDBInfoConfig lDBConnInfo = new BLBDBInfoConfig();
        /// <summary>
        /// Keys are compared, case-insensitively, against data-file paths; values must convert to
        /// Int32 because each is used as a device ID.
        /// </summary>
        Hashtable mhshdevicelist;
        /// <summary>
        /// Only Stop sets this and nothing clears it, so after Stop any later call to Start returns
        /// without work.
        /// </summary>
        bool mblnRequestToStop;
        public CFSHelper(Hashtable parldevicelist)
            : base("CFSHelper")
        {
            mhshdevicelist = parldevicelist;
            // Cuts the last folder from the assembly path and appends FilerData, e.g. "C:\App\bin"
            // gives "C:\App\FilerData"; the Suspect folder is derived from this value.
            lstrParentFolder = lstrPath.Substring(0, lstrPath.LastIndexOf(Path.DirectorySeparatorChar, lstrPath.Length - 1)) + "\\FilerData";
        }

        /// <summary>
        /// The base-class entry point does nothing; the work is done by the parameterless Start.
        /// </summary>
        public override void Start(object pobjStateData)
        {
        }

        public void Start()
        {
            if (!mblnRequestToStop)
            {
                // All pending files are loaded before any device is queried, so freshly loaded
                // rows can be matched in the same run.
                IsInsertedintoDB();
            }
            if (!mblnRequestToStop)
            {
                foreach (DictionaryEntry dcReaderVal in mhshdevicelist)
                {
                    try
                    {
                        // A failed query or event-log write is swallowed here, so one device's
                        // failure does not stop the others.
                        DataSet dsMatch=lDBConnInfo.GetMatchRecordsFromDB(Convert.ToInt32(dcReaderVal.Value));

                        if (dsMatch!=null && dsMatch.Tables[0].Rows.Count>0)
                        {
                            WriteToEventLog(dsMatch);
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                    // Sits outside the try, so old records are deleted even when matching or
                    // logging failed; an exception from this call leaves Start.
                    lDBConnInfo.DeleteOldRecordsFromDatabase(Convert.ToInt32(dcReaderVal.Value));
                    if (mblnRequestToStop)
                    {
                        break;
                    }
                }
            }
        }

        public override void Stop()
        {
            mblnRequestToStop = true;
        }

        /// <summary>
        /// Always returns true; a failed load shows only as a copy in the Suspect folder.
        /// </summary>
        public bool IsInsertedintoDB()
        {
            bool Status = false;
            int intdeviceID;
            ArrayList lstrFiles = GetFilesToBeInserted(lstrParentFolder);
            FileInfo lFileInfo;
            foreach (string strDataFile in lstrFiles)
            {
                lFileInfo = new FileInfo(strDataFile);
                // Empty files are deleted without being loaded, and this happens before the stop
                // check.
                if (lFileInfo.Length <= 0)
                {
                    File.Delete(strDataFile);
                    continue;
                }
                if (mblnRequestToStop)
                {
                    break;
                }
                // Gives 0 when no device key occurs in the path, and the file is still loaded with
                // that ID.
                intdeviceID = GetDeviceID(strDataFile);
                Status = false;
                // The loader is chosen by case-sensitive text in the full path, folders included;
                // a path with neither marker leaves Status false, so the file goes to Suspect.
                if (strDataFile.Contains("EvtLog"))
                {
                    Status = lDBConnInfo.BulkInsertEvtData(strDataFile, intdeviceID);
                }
                else if (strDataFile.Contains("WatcherData"))
                {
                    Status = lDBConnInfo.BulkInsertFilerData(strDataFile, intdeviceID);
                }
                if (!Status)//Copy file to Suspect Folder
                {
                    // The file is copied before the delete below, so a failed load leaves a copy
                    // in Suspect. A file of that name already there is replaced, so the loop goes
                    // on and the original is deleted.
                    CopyToSuspectFolder(strDataFile, intdeviceID);
                }
                File.Delete(strDataFile);
            }
            return true;
        }
        private void CopyToSuspectFolder(string pstrDatafilePath, int pintDeviceID)
        {
            FileInfo lFile = new FileInfo(pstrDatafilePath);
            // Every "FilerData" in the path becomes "Suspect" and a folder per device is added,
            // e.g. device 7 gives "C:\App\Suspect\7".
            string lstrFolderpath = lstrParentFolder.Replace("FilerData", "Suspect") + "\\" + pintDeviceID;
            if (!Directory.Exists(lstrFolderpath))
            {
                Directory.CreateDirectory(lstrFolderpath);
            }
            // Keeps the file's name and overwrites an existing copy, so only the latest failed
            // file of that name is kept.
            File.Copy(pstrDatafilePath, lstrFolderpath + "\\" + lFile.Name, true);
        }

        /// <summary>
        /// Returns the value of the first key found in the path, or 0 when the list is null or
        /// nothing matches; if more than one key occurs in a path, the one found first depends on
        /// the Hashtable's enumeration order.
        /// </summary>
        int GetDeviceID(string pstrFileName)
        {
            int intDeviceID = 0;
            if (mhshdevicelist != null)
            {
                foreach (DictionaryEntry dctReaderVal in mhshdevicelist)
                {
                    if (pstrFileName.ToUpper().Contains(dctReaderVal.Key.ToString().ToUpper()))
                    {
                        intDeviceID = Convert.ToInt32(dctReaderVal.Value);
                        break;
                    }
                }
            }
            return intDeviceID;
        }

        ArrayList GetFilesToBeInserted(string pstrFilepath)
        {
            // Searches FilerData and all its subfolders.
            string[] Files = Directory.GetFiles(pstrFilepath, "*.dat", SearchOption.AllDirectories);
            ArrayList fileList = new ArrayList();
            FileInfo fInfo;
            foreach (string str in Files)
            {
                fInfo = new FileInfo(str);
                // A file still held open elsewhere is skipped now and picked up on a later run.
                if (!IsFileLocked(fInfo))
                {
                    fileList.Add(str);
                }
            }
            return fileList;
        }

        bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // An exclusive read-write open fails with IOException when another process holds
                // the file; other exception types are not caught here and propagate.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                return true;
            }
            finally
            {
                // The stream is closed right away so the later bulk insert can open the file.
                if (stream != null)
                    stream.Close();
            }
            //file is not locked
            return false;
        }

        /// <summary>
        /// Rows are read by column position: 0 generated time, 1 event ID, 3 second path, 4 user, 5
        /// node address, 6 server, 7 file path, 8 SID, 9 domain, 10 audit type. An exception in any
        /// row ends the loop, so the remaining rows of that data set are not written.
        /// </summary>
        void WriteToEventLog(DataSet dsMatchedEvent)
        {
            DataTable dtMatchedEvents = dsMatchedEvent.Tables[0];

            // One instance is reused for every row; its ID and entry type are overwritten before
            // each write.
            EventInstance lEventInstance = new EventInstance(257L, 1, EventLogEntryType.Information);
            EventLog myLog = new EventLog();
            DataRow drPrevious = null;
            StringBuilder myStringBuilder = new StringBuilder();
            string[] lstrEventData;
            string lstrFilename = string.Empty;
            string lstrserverName = string.Empty;
            string lstrservice = string.Empty;
            string lstrSource = string.Empty;
            try
            {
                myLog.Source = "NASAUDITING";

                foreach (DataRow drData in dtMatchedEvents.Rows)
                {
                    // Each row is compared only with the last row that was written, so duplicates
                    // are collapsed only when they arrive next to each other.
                    if (drPrevious == null || CheckPreviousRow(drPrevious, drData) != 0)
                    {
                        drPrevious = drData;
                        lEventInstance.InstanceId = long.Parse(drData.ItemArray[1].ToString());
                        // Case-insensitive; any other value, empty included, is logged as a
                        // failure audit.
                        if (drData.ItemArray[10].ToString().ToLower() == "SuccessAudit".ToLower())
                        {
                            lEventInstance.EntryType = EventLogEntryType.SuccessAudit;
                        }
                        else
                        {
                            lEventInstance.EntryType = EventLogEntryType.FailureAudit;
                        }

                        try
                        {
                            lstrFilename = drData.ItemArray[7].ToString();
                            lstrserverName = drData.ItemArray[6].ToString();
                            // Replaces the host part of a UNC path with the server name, e.g.
                            // "\\host\share\f.txt" split on '\' gives "host" at index 2, so the
                            // path becomes "\\SRV\share\f.txt"; Replace changes every occurrence
                            // of that text in the path.
                            lstrservice = lstrFilename.Split('\\')[2];
                            lstrFilename = lstrFilename.Replace(lstrservice, lstrserverName);
                            lstrSource = drData.ItemArray[3].ToString();
                            // "-" marks a record with no second path, as the watcher writes for
                            // everything but renames.
                            if (lstrSource != "-")
                            {
                                lstrservice = lstrSource.Split('\\')[2];
                                lstrSource = lstrSource.Replace(lstrservice, lstrserverName);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A path with fewer than three parts throws above; both paths then
                            // fall back to their raw values, even if the first was already
                            // rewritten.
                            lstrFilename = drData.ItemArray[7].ToString();
                            lstrSource = drData.ItemArray[3].ToString();
                        }

                        // Slot 0 is filled with the formatted message once the other slots are
                        // set.
                        lstrEventData = new string[10];
                        lstrEventData[1] = drData.ItemArray[0].ToString();
                        lstrEventData[2] = lstrFilename;
                        lstrEventData[3] = lstrSource;
                        lstrEventData[4] = drData.ItemArray[4].ToString();
                        lstrEventData[5] = drData.ItemArray[5].ToString();
                        lstrEventData[6] = drData.ItemArray[6].ToString();
                        lstrEventData[7] = drData.ItemArray[8].ToString();
                        lstrEventData[8] = drData.ItemArray[9].ToString();
                        lstrEventData[9] = Convert.ToDateTime(drData.ItemArray[0]).ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss tt");
                        myStringBuilder.AppendLine();
                        myStringBuilder.AppendLine("NAS Data: " + GetOperationName(lEventInstance.InstanceId));
                        myStringBuilder.AppendLine();
                        myStringBuilder.AppendLine("    Generated Time:         " + Convert.ToDateTime(lstrEventData[1]).ToLocalTime());
                        myStringBuilder.AppendLine("    File Name:          " + lstrEventData[2]);
                        myStringBuilder.AppendLine("    New File Name:          " + lstrEventData[3]);
                        myStringBuilder.AppendLine("    User Name:          " + lstrEventData[4]);
                        myStringBuilder.AppendLine("    Node Address:          " + lstrEventData[5]);
                        myStringBuilder.AppendLine("    Server Name:          " + lstrEventData[6]);
                        myStringBuilder.AppendLine("    User SID:          " + lstrEventData[7]);
                        myStringBuilder.AppendLine("    Domain Name:          " + lstrEventData[8]);

                        lstrEventData[0] = myStringBuilder.ToString();
                        // Clears the builder so the next row's message starts empty.
                        myStringBuilder.Remove(0, myStringBuilder.Length);
                        // File and folder deletions are written only when the node address is not
                        // "-"; every other operation is always written.
                        if ((lEventInstance.InstanceId != (long)WelneBex.NASEnumOperation.FileDeletion && lEventInstance.InstanceId != (long)WelneBex.NASEnumOperation.FolderDeletion) || lstrEventData[5] != "-")
                        {
                            myLog.WriteEvent(lEventInstance, lstrEventData);
                        }

                    }

                }
            }
            catch (Exception ex)
            {

            }
            finally
            {
                drPrevious = null;
                dtMatchedEvents = null;
                myStringBuilder = null;
                myLog.Dispose();
                myLog = null;
                lEventInstance = null;
            }
        }

        /// <summary>
        /// Returns 0 when columns 0, 1, 2, 4, 5 and 6 match as strings; paths, SID, domain and
        /// audit type are ignored, so two rows that differ only in file name count as the same.
        /// </summary>
        int CheckPreviousRow(DataRow drPrevious, DataRow drData)
        {
            int intStatus = 1;
            if (drPrevious.ItemArray[0].ToString().CompareTo(drData.ItemArray[0].ToString()) == 0
                && drPrevious.ItemArray[1].ToString().CompareTo(drData.ItemArray[1].ToString()) == 0
                && drPrevious.ItemArray[2].ToString().CompareTo(drData.ItemArray[2].ToString()) == 0
                && drPrevious.ItemArray[4].ToString().CompareTo(drData.ItemArray[4].ToString()) == 0
                && drPrevious.ItemArray[5].ToString().CompareTo(drData.ItemArray[5].ToString()) == 0
                && drPrevious.ItemArray[6].ToString().CompareTo(drData.ItemArray[6].ToString()) == 0)
            {
                return 0;
            }
            return intStatus;
        }

        public override void CreateArchive()
        {
        }

        /// <summary>
        /// Accepts every entry.
        /// </summary>
        public override bool EventLogEntryProcessingInquirer(LannoVia.TELLENOREventLogEntry eventLogEntryToProcess)
        {
            return true;
        }

        public override bool IsAlive
        {
            // Always reports alive.
            get { return true; }
        }

        public override void Resurrect()
        {
        }

        public override void StartAudit(object startAuditData)
        {
        }

        void AuditThread()
        {
        }
    }
}
