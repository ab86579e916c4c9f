/*
 * Watches a filer's event-log folder for backup .evt files and turns the audit records in them
 * into pipe-delimited lines in a rolling data file for one machine. Start builds the trace log,
 * reads the folder-prune threshold, starts a folder watcher and a one-minute timer, prepares the
 * heartbeat and data files, loads the last processed time and then loops: each wake-up rescans the
 * folder in ReadNewEvtFiles. ReadNewEvtFiles passes every .evt file newer than the saved time to
 * ProcessIndividualEvt, moves each scanned file away and saves the newest write time. Records for
 * ids 560 and 563 are written through the writer stored per machine in
 * mhshFileStreamsObjectCollection. That writer is replaced when a record count or a one-minute
 * window runs out. Stop ends the timer, saves the time and raises mblnRequestToStop, which the
 * file and record loops check.
 */
using System;
using System.Reflection;
using System.IO;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.Xml;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using WelneBex;
using BrateVio;
using Welvatec.LTAuditor.NASFiler;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using LorlaZa;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.GZip;
using LannoVia;
using BLPNASFilerHelper;

namespace CynoNia
{
    /// <summary>
    /// Reader that passes "NETAPP" to the base constructor and overrides Start and Stop to drive
    /// the watch-and-read cycle; several fields it uses, such as mudoCFSSettings, mhshMachineIDList
    /// and the wait handles, are inherited.
    /// </summary>
    public class JALTETRANetApp : BaseEvtReader
    {
        /// <summary>
        /// Sortable stamp down to hundredths of a second, 16 digits in all; a time of 14:05:09.37
        /// ends the stamp with "14050937", so data file names sort by creation time.
        /// </summary>
        public const string DATETIMESTAMP = "yyyyMMddHHmmssff";
        /// <summary>
        /// Separator placed before every field of a line built by WriteToFile, so each line starts
        /// with it.
        /// </summary>
        public const string FIELDTERMINATOR = "|";

        /// <summary>
        /// Folder of the running assembly; the heartbeat and filer data folders are built under its
        /// parent, not under this folder.
        /// </summary>
        private string lstrPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Filled by the constructor with the parent of lstrPath; every HeartBeat and FilerData
        /// path starts here.
        /// </summary>
        private string lstrParentFolder = string.Empty;

        /// <summary>
        /// Raised only by Stop, and checked between files in ReadNewEvtFiles and between ranges in
        /// ProcessIndividualEvt, so a running scan ends early once it is set.
        /// </summary>
        private bool mblnRequestToStop;
        /// <summary>
        /// Supplies the prune threshold and the database insert, and is set to null by Stop.
        /// </summary>
        private BLBDBInfoConfig lDBConnInfo;
        /// <summary>
        /// Holds the records read from the file now being processed; it is cleared after each write
        /// pass and in the finally block of ProcessIndividualEvt, so nothing carries over from one
        /// file to the next.
        /// </summary>
        private ArrayList mArrMainEventLogEntryList;
        /// <summary>
        /// Set at the start of Start and used by nearly every method, so those methods expect Start
        /// to have run first.
        /// </summary>
        private NASTraceLog mudoTraceListener;
        /// <summary>
        /// Used once, to create an empty heartbeat file that is closed at once; later heartbeats
        /// only change that file's access time.
        /// </summary>
        private StreamWriter mswHeartBeatFileWriter;
        /// <summary>
        /// Same writer that CreateHeartBeatEvtLogFiles stores in the machine details; after a
        /// rollover only the copy in the details is replaced, so this field keeps the first writer.
        /// </summary>
        private StreamWriter mswFilerDataWriter;
        private NASMachineDetails ObjMachineDetails;
        /// <summary>
        /// Path of the newest data file, rewritten by each rollover in CreateNewFilerDataFile.
        /// </summary>
        private string strFilerDataFilePath = string.Empty;
        /// <summary>
        /// Maps the upper-cased machine name to its NASMachineDetails (writer, settings id, record
        /// counter); lookups upper-case the name before use.
        /// </summary>
        private Hashtable mhshFileStreamsObjectCollection = new Hashtable();

        /// <summary>
        /// Start of the current one-minute window; when IsTimeup sees it expired, the data file is
        /// rolled over and the window restarts.
        /// </summary>
        private DateTime mudoTimeToCompare = DateTime.Now;
        /// <summary>
        /// Count read from the database; folder pruning after each scan runs only when it is above
        /// zero.
        /// </summary>
        private int mevtFileThrsholdCount;
        /// <summary>
        /// Watched folder, set by AddEvtWatch; ReadNewEvtFiles lists its *.evt files and the prune
        /// step gets its full path.
        /// </summary>
        private DirectoryInfo mdiLog;
        /// <summary>
        /// Last file path written to the event log by ReportFileAccessFailureEvents; reset at the
        /// start of each file so that suppression of repeats does not cross files.
        /// </summary>
        private string strLastFileName = String.Empty;

        /// <summary>
        /// One-minute repeating timer that wakes the main loop even when no new file arrives.
        /// </summary>
        private System.Timers.Timer lobjTmr;

        public JALTETRANetApp() : base("NETAPP") 
        {
            // Cuts at the last directory separator, dropping the final folder: a location of
            // C:\App\bin gives C:\App.
            this.lstrParentFolder = this.lstrPath.Substring(0,this.lstrPath.LastIndexOf(Path.DirectorySeparatorChar,this.lstrPath.Length-1));
        }

        /// <summary>
        /// Runs the whole reader on the calling thread and returns only when the inherited stop
        /// flag is set or setup fails; the order of the steps below matters, since the loop needs
        /// the watcher, the per-machine writer and the saved time in place before its first scan.
        /// </summary>
        public override void Start(object pobjStateData)
        {
            try
            {
                
                //-------- Creates the log file and writes into it ------------------
                mudoTraceListener = new NASTraceLog(mudoCFSSettings.mstrMachineName + "_NetAppEVTLog.txt");
                // Registers the listener with the shared Trace listeners as well, so general Trace
                // output also reaches this log file.
                Trace.Listeners.Add(mudoTraceListener);
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : Event reader Thread Started");
                lDBConnInfo = new BLBDBInfoConfig();
                mArrMainEventLogEntryList = new ArrayList();
                // Resets the inherited record counter before any file is read.
                mudoCFSSettings.mintEvtRecordsCounter = 0;

                // Zero or less turns off pruning of old backup folders in ReadNewEvtFiles.
                mevtFileThrsholdCount = lDBConnInfo.GetEvtThreshold(mudoCFSSettings.mstrIPAddress);
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : File Threshold Count : " + mevtFileThrsholdCount);

                // Without a watcher nothing is set up further and no scan ever runs; the failure
                // is written to the Windows event log below.
                if (AddEvtWatch() == true)
                {
                    // The timer starts before the files exist; if file setup then fails it keeps
                    // running, but nothing waits on its signal.
                    AddTimerCheckForTimeUp();
                    // True only when a configured machine matched this reader's machine name,
                    // which also guarantees that the collection holds an entry for that name.
                    if (CreateHeartBeatEvtLogFiles() == true)
                    {
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : Start of ReadLastEvtTime function");        
                        // Must run before the first scan, or files already processed in an earlier
                        // run would count as new.
                        ReadLastEvtTime();
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : End of ReadLastEvtTime function");

                        // The exit flag here is the inherited one, not mblnRequestToStop; Stop
                        // raises only mblnRequestToStop, so this loop keeps waiting until the base
                        // class sets its own flag.
                        while (!mblnArmEngineHasBeenRequestedToStopped)
                        {                            
                            try
                            {
                                // Blocks until any handle in the inherited array is set, then
                                // rescans the whole folder whatever the cause of the wake-up.
                                WaitHandle.WaitAny(EventLogEntryAvailableOrStopRequested);
                                ReadNewEvtFiles();
                            }
                            catch (Exception ex)
                            {
                                // An error in one pass is logged and the loop waits again, so one
                                // bad scan does not end the reader.
                                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : Error: " + ex.Message);                                
                            }                            
                        }
                    }
                    else
                    {
                        // Without a per-machine writer no record could be written, so the reader
                        // returns without entering the loop.
                        EventLog.WriteEntry("JALTETRANetApp :: Start", "Error : Unable to create Heart beat / Filer Data folders and files for Filer : " + mudoCFSSettings.mstrIPAddress, EventLogEntryType.Error, 4071);
                    }
                }
                else
                {
                    EventLog.WriteEntry("JALTETRANetApp :: Start", "Error : Unable to monitor the eventlogs on the filer : " + mudoCFSSettings.mstrIPAddress, EventLogEntryType.Error, 4071);
                }
            }
            catch (Exception exp)
            {
                // A failure during setup lands here, and Start then returns.
                EventLog.WriteEntry("JALTETRANetApp :: Start", "Exception: " + exp.Message, EventLogEntryType.Error, 4071);
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start : Error: " + exp.Message);
            }
        }

        /// <summary>
        /// The timer goes first so no more time-up signals arrive, then the audit stops, then the
        /// last time is saved so a restart resumes from it; the stop flag is set last.
        /// </summary>
        public override void Stop()
        {
            try
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Stop : Service is Stopping.");

                RemoveTimerCheckForTimeUp();
                StopAudit();                
                // Saves whatever mdtLastEvtReadTime holds now, which includes files finished in
                // the current scan.
                WriteLastEvtTime();
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Stop : Writing Last EVT time completed..");
                lDBConnInfo = null;
                mArrMainEventLogEntryList = null;
                // Seen by ReadNewEvtFiles and ProcessIndividualEvt at their next check, which ends
                // the current scan early.
                mblnRequestToStop = true;
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Stop : Error - " + exp.Message);
            }
        }

        /// <summary>
        /// Creates the folders and files for the configured machine whose key matches this reader's
        /// machine name without regard to case, registers its writer in the collection, and returns
        /// true only when such a match was made.
        /// </summary>
        private bool CreateHeartBeatEvtLogFiles()
        {
            bool blnAssignedtoMachine = false;
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Event reader Thread Started");

            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Checking whether directory exists : " + lstrParentFolder + "\\HeartBeat");

            // A failure here is only logged; the subfolder creation below would then throw and end
            // the setup with false.
            if (!Directory.Exists(lstrParentFolder + "\\HeartBeat"))
            {
                try
                {
                    Directory.CreateDirectory(lstrParentFolder + "\\HeartBeat");
                }
                catch (Exception exp)
                {
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Error creating directory : " + lstrParentFolder + "\\HeartBeat  Error : " + exp.Message);
                }
            }
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Checking directory successfull.");

            try
            {
                // Walks every configured entry; a second key that differs only in case would make
                // Hashtable.Add throw, which the catch below logs, and the method returns whatever
                // was reached before.
                foreach (DictionaryEntry deMachineAttached in mhshMachineIDList)
                {
                    if (deMachineAttached.Key.ToString().ToUpper() == mudoCFSSettings.mstrMachineName.ToUpper())
                    {                        
                        // checks for the machine log directory

                        // chks for individual machine folder
                        if (!Directory.Exists(lstrParentFolder + "\\HeartBeat\\" + deMachineAttached.Key))
                        {
                            //creates dir
                            Directory.CreateDirectory(lstrParentFolder + "\\HeartBeat\\" + deMachineAttached.Key);
                        }

                        //ceates File
                        mswHeartBeatFileWriter = File.CreateText(lstrParentFolder + "\\HeartBeat\\" + deMachineAttached.Key + "\\EvtHeartBeat.dat");
                        // File.CreateText truncates an existing file, so each start leaves an
                        // empty heartbeat file whose access time is touched later as a sign of
                        // life.
                        mswHeartBeatFileWriter.Close();

                        // For key FILER1 this gives <parent>\FilerData\FILER1\EvtLog\Evt followed
                        // by the 16-digit stamp and .dat.
                        strFilerDataFilePath = lstrParentFolder + "\\FilerData\\" + deMachineAttached.Key + "\\EvtLog\\Evt" + ToDateTimeString(DateTime.Now) + ".dat";
                        // Tests the full file path as a directory, which does not exist, so the
                        // folder below is created on every pass; creating a folder that already
                        // exists does nothing.
                        if (!Directory.Exists(strFilerDataFilePath))
                        {
                            // Cuts the path at the last backslash to get the EvtLog folder of the
                            // data file.
                            Directory.CreateDirectory(strFilerDataFilePath.Substring(0, strFilerDataFilePath.LastIndexOf("\\")));
                        }

                        ObjMachineDetails = new NASMachineDetails();
                        // Opens in append mode, so a file with the same stamp would be extended
                        // rather than replaced.
                        mswFilerDataWriter = new StreamWriter(strFilerDataFilePath, true);
                        mswFilerDataWriter.AutoFlush = true;
                        ObjMachineDetails.mswFilerDataWriter = mswFilerDataWriter;
                        // The value stored with the machine key becomes the settings id written as
                        // the first field of each data line; a value that is not numeric throws
                        // and lands in the catch.
                        ObjMachineDetails.intIndividualSettingsId = Convert.ToInt32(deMachineAttached.Value);

                        // Upper-cased so lookups by an upper-cased machine name from the records
                        // or the settings find it.
                        mhshFileStreamsObjectCollection.Add(deMachineAttached.Key.ToString().ToUpper(), ObjMachineDetails);

                        blnAssignedtoMachine = true;
                    }

                }
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Error creating directory/files : Error : " + exp.Message);
            }

            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: CreateEvtLogFiles : Event reader Thread Exited");

            return blnAssignedtoMachine;
        }

        /// <summary>
        /// converts datetime to Alphanumeric string
        /// </summary>
        /// <param name="srcDateTime">DateTime</param>
        /// <returns>string</returns>
        public string ToDateTimeString(DateTime srcDateTime)
        {
            // At 14:05:09.37 the result ends in "14050937", after the year, month and day digits.
            return srcDateTime.ToString(DATETIMESTAMP);
        }

        /// <summary>
        /// Points a FileSystemWatcher at the filer's event-log folder and returns true once raising
        /// events is on.
        /// </summary>
        public bool AddEvtWatch()
        {
            bool pblnRetAddWatch = false;
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddWatch : Add watch method started.");

            FileSystemWatcher fsWatcher = null;
                       
            try
            {
                // to locate the evt log files to watch 
                if ((mudoCFSSettings.mstrEvtLogPath.Substring(1, 1)) == ":")
                {
                    mdiLog = new DirectoryInfo(mudoCFSSettings.mstrEvtLogPath);
                }
                else
                {
                    mdiLog = new DirectoryInfo("\\\\" + mudoCFSSettings.mstrIPAddress + mudoCFSSettings.mstrEvtLogPath);
                }

                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddWatch : Directory to Watch : " + mdiLog.FullName);

                // watch for the new file
                if (mdiLog != null)
                {
                    fsWatcher = new FileSystemWatcher(mdiLog.FullName);
                    // Watches file names only and reacts only to creation; the watcher has no name
                    // filter, so any new file in the folder wakes the reader.
                    fsWatcher.NotifyFilter = NotifyFilters.FileName;
                    // OnChanged only signals the main loop; the *.evt filter is applied when the
                    // folder is scanned.
                    fsWatcher.Created += new FileSystemEventHandler(this.OnChanged);
                    fsWatcher.EnableRaisingEvents = true;
                    pblnRetAddWatch = true;
                }
                else
                {
                    EventLog.WriteEntry("JALTETRANetApp :: AddWatch", "Unable to compute path to watch the eventlog. Please check the event log path. Path defined is \\\\" + mudoCFSSettings.mstrIPAddress + mudoCFSSettings.mstrEvtLogPath, EventLogEntryType.Error, 4071);
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddWatch : Unable to compute path to watch the eventlog. Please check the event log path. Path defined is \\\\" + mudoCFSSettings.mstrIPAddress + mudoCFSSettings.mstrEvtLogPath);
                }
            }
            catch (Exception exp)
            {
                EventLog.WriteEntry("JALTETRANetApp :: AddWatch", "Error while adding evt log watcher to path :" + mdiLog.FullName + " Exception:" + exp.Message,EventLogEntryType.Error, 4071);
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddWatch : Error - " + exp.Message);
            }
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddWatch : Add watch method exited.");
            return pblnRetAddWatch;
        }

        /// <summary>
        /// Sends the list with the settings type, device id and machine name; only SQL errors are
        /// caught here, and any other exception reaches the caller.
        /// </summary>
        private void WriteToDB(ArrayList pArrEventLogEntryList, int pintFileSystemID)
        {
            try
            {
                lDBConnInfo.InsertIntoDatabase(pArrEventLogEntryList, pintFileSystemID, mudoCFSSettings.menmType, mudoCFSSettings.mintDeviceId, mudoCFSSettings.mstrMachineName);
            }
            catch (System.Data.SqlClient.SqlException sqlExp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: WriteToDB : Error - " + sqlExp.Message);
            }
        }

        /// <summary>
        /// This delegate is invoked when a new file is copied to evt log path.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            mareNotifyAvailableEvents.Set();
        }
        
        /// <summary>
        ///This method gets the last accessed evt time from the file
        /// </summary>
        private void ReadLastEvtTime()
        {
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadLastEvtTime :Read Last Evt Time started");
            // At most 100 bytes are read, which is enough for the short text that WriteLastEvtTime
            // writes.
            byte[] lastEvtTime = new byte[100];
            try
            {
                FileStream fs;
                ASCIIEncoding encoding = new ASCIIEncoding();                
                // Uses Application.StartupPath, not the assembly folder in lstrPath, and the
                // machine name makes the file separate for each filer.
                string strPath = Application.StartupPath + @"\" + mudoCFSSettings.mstrMachineName + "_LastReadTime.dat";

                if (File.Exists(strPath) == true)
                {
                    FileInfo fi = new FileInfo(strPath);
                    fs = fi.OpenRead();
                    fs.Read(lastEvtTime, 0, 100);
                    // Parsed with the current culture, matching the culture-formatted text written
                    // by WriteLastEvtTime; a change of culture between runs can make this parse
                    // fail and fall to the catch.
                    mudoCFSSettings.mdtLastEvtReadTime = DateTime.Parse(encoding.GetString(lastEvtTime));
                    fs.Close();

                    EventLog.WriteEntry("JALTETRANetApp :: Start", "Last Eventlog processed time for the filer : " + mudoCFSSettings.mstrMachineName + "  is : " + mudoCFSSettings.mdtLastEvtReadTime, EventLogEntryType.Information, 4072);
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: Start Last evtlog processed time for the filer : " + mudoCFSSettings.mstrMachineName + "  is : " + mudoCFSSettings.mdtLastEvtReadTime);
                }
                else
                {
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadLastEVTTime : " + strPath + "  doesnot exists. Shall read from start date");
                }
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadLastEVTTime : Error - " + exp.Message);
                // Reached only on an error; a missing file does not set this value.
                mudoCFSSettings.mdtLastEvtReadTime = DateTime.Parse("2000/01/01 00:00:00");
            }
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadLastEvtTime :Read Last Evt Time exited");
        }

        /// <summary>
        /// This method writes the the mudoCFSSettings.mdtLastEvtReadTime value into the file
        /// </summary>
        private void WriteLastEvtTime()
        {
            string strPath = Application.StartupPath + @"\" + mudoCFSSettings.mstrMachineName + "_LastReadTime.dat";           

            FileInfo UpdateEvtTime = new FileInfo(strPath);
            FileStream fs = null;
            
            try
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                if (UpdateEvtTime.Exists)
                {
                    // The old file is deleted first, so a failure between here and the write
                    // leaves no time file, and the next start keeps whatever time it already
                    // holds.
                    UpdateEvtTime.Delete();
                }
                
                fs = UpdateEvtTime.Create();
                string strTime;
                strTime = mudoCFSSettings.mdtLastEvtReadTime.ToString();
                // For ASCII text the byte count equals strTime.Length, so the whole string is
                // written.
                fs.Write(encoding.GetBytes(strTime), 0, strTime.Length);                
                fs.Close();
            }               
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: WriteLastEVTTime : Error - " + exp.Message);

            }
            finally
            {
                if (fs != null)
                {
                    // Closing a stream that was already closed in the try block does nothing more,
                    // so this close covers only the error path.
                    fs.Close();
                }
                fs = null;
                UpdateEvtTime = null;
            }              
        }

        /// <summary>
        /// This method reads the new evt files from the evt log folder
        /// </summary>
        private void ReadNewEvtFiles()
        {
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : Entered the method");

            NASMachineDetails objMachineEvt = null;

            // Running maximum for this pass; it starts at the saved time and only grows.
            DateTime dtLastEvtReadTime = mudoCFSSettings.mdtLastEvtReadTime;

            try
            {                                
                //read all Evt log files from the evt log folder             
                foreach (FileInfo fiEvt in mdiLog.GetFiles("*.evt"))
                {
                    // Leaves the remaining files in place, unmoved, for the next run.
                    if(mblnRequestToStop == true)
                    {
                        break;
                    }

                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : Comparing the file with the last evt file read time. ");
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : Last Evt Read Time : " + mudoCFSSettings.mdtLastEvtReadTime);
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : File Last Write Time : " + fiEvt.LastWriteTime);
                    //checks for new file
                    if (DateTime.Compare(mudoCFSSettings.mdtLastEvtReadTime, fiEvt.LastWriteTime) < 0)
                    {
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : File " + fiEvt.FullName + " is a new file and shall be processed.");
                        if (DateTime.Compare(dtLastEvtReadTime, fiEvt.LastWriteTime) < 0)
                        {
                            dtLastEvtReadTime = fiEvt.LastWriteTime;
                        }

                        // process the individual evt
                        try
                        {
                            // A failure inside one file is logged here so that the remaining files
                            // are still processed and moved.
                            ProcessIndividualEvt(fiEvt);
                        }
                        catch( Exception exp)
                        {                                    
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Error occured while processing the file " + fiEvt.FullName + "  Error :" + exp.Message);
                        }

                    }                    
                    else
                    {
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : File " + fiEvt.FullName + " is a old file and shall not be processed.");
                    }

                   // Every listed file is moved, whether it was processed, skipped as old or
                   // failed, so an old or failed file is not offered again on a later scan.
                   try
                    {
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : trying to move the file to backup folder.  File : " + fiEvt.FullName);
                        JALTETRAFileHandler.MoveOldEvtFiles(fiEvt);
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : File moved successfully.");
                    }
                    catch (Exception exp)
                    {
                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Error occured while moving the file : " + fiEvt.FullName + "  Error :" + exp.Message);
                    }                    
                }
            }
            catch(Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Error - " + exp.Message);
            }

            try
            {
                // remove the old backup folders beyond the threshold
                if (mevtFileThrsholdCount > 0 && mblnRequestToStop == false)
                {
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Removing the old folders from the NASBackup folder.");
                    JALTETRAFileHandler.RemoveOldEvtFolders(mdiLog.FullName, mevtFileThrsholdCount);
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Now moving the current event file to the NASBackup folder.");
                }
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEVT : Error - " + exp.Message);
            }



            // Lets the data file roll over on timer wake-ups too, even when no record was written
            // in this pass; this lookup expects an entry for this reader's own machine name.
            if (IsTimeup(mudoTimeToCompare) == true)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : If TimeUp .. getting item from mhshFileStreamsObjectCollection.");
                objMachineEvt = (NASMachineDetails)mhshFileStreamsObjectCollection[mudoCFSSettings.mstrMachineName.ToUpper()];
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Time up .. releasing and creating file.");
                objMachineEvt.mswFilerDataWriter = CreateNewFilerDataFile(objMachineEvt.mswFilerDataWriter, mudoCFSSettings.mstrMachineName);
                objMachineEvt.Cntr = 0;
                mudoTimeToCompare = DateTime.Now;
            }

            // The local maximum never falls below the saved time, so this holds on every pass and
            // the time file is rewritten after each scan.
            if (DateTime.Compare(mudoCFSSettings.mdtLastEvtReadTime, dtLastEvtReadTime) <= 0)
            {
                mudoCFSSettings.mdtLastEvtReadTime = dtLastEvtReadTime;
                WriteLastEvtTime();
            }
                        
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReadNewEvt : Exited the method");
        }

        /// <summary>
        /// Writes the gathered list to the event log when file access is configured for this filer,
        /// then to the database, and empties it; an error before the clear leaves the list as it
        /// was.
        /// </summary>
        private void FlushEVTRecords()
        {
            try
            {
                if (IsAccessRequired() == true)
                {
                    ReportFileAccessFailureEvents(mArrMainEventLogEntryList);
                }                
                WriteToDB(mArrMainEventLogEntryList, mudoCFSSettings.mintFilerSystemId);
                mArrMainEventLogEntryList.Clear();
            }
            catch(Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: FlushEVTRecords : Error - " + exp.Message);
            }
        }

        /// <summary>
        /// reads the NASFilter config file and checks whether jaltetra needs to monitor file access on this file
        /// </summary>
        /// <returns></returns>
        private bool IsAccessRequired()
        {
            string strConfigFile = string.Empty;
            XmlDocument xmldoc = null;

            // The returned folder path is joined to "config" with no separator added.
            strConfigFile = FileOperations.Get_LTA_SMF_Path() + "config";

            try
            {
                strConfigFile = strConfigFile + "\\NASFilters.xml";

                if (File.Exists(strConfigFile) == true)
                {
                    xmldoc = FileOperations.ReadFile(strConfigFile, false); 
                }
                else
                {
                    return false;
                }

                // Walks only the direct children of the root; a child that is not an element, or
                // one that lacks a Path attribute, throws and ends the check with false.
                for (XmlElement xmlel = (XmlElement)xmldoc.DocumentElement.FirstChild; xmlel != null; xmlel = (XmlElement)xmlel.NextSibling)
                {
                    XmlNamedNodeMap xnnmElementAttribute = xmlel.Attributes;

                    string strCurrentFile = xnnmElementAttribute.GetNamedItem("Path").Value;

                    // A plain substring test, so a Path that only contains the address inside a
                    // longer name also matches.
                    if (strCurrentFile.Contains(mudoCFSSettings.mstrIPAddress) || strCurrentFile.Contains(mudoCFSSettings.mstrMachineName))
                    {
                        //File access check
                        if (xmlel.InnerXml.Contains("AllOperations=\"1\"") || xmlel.InnerXml.Contains("13005") || xmlel.InnerXml.Contains("13009"))
                        {
                            return true;
                        }
                    }
                }


                return false;
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "NetAppEvtReader :: IsAccessRequired : Error in the method.Error:" + exp.Message);
                return false;
            }
            finally
            {
                xmldoc = null;
            }

        }
        
        /// <summary>
        /// This method process the individual evt file
        /// </summary>
        /// <param name="fiEvt">FileInfo</param>
        private void ProcessIndividualEvt(FileInfo fiEvt)
        {
            long lngOldestRecNumber;
            long lngNewestRecNumber;
            long lngStartRecNumber = 0;
            long lngReadRecordsToRecNo = 0;
            long lngTotalRecordsRead = 0;            
            // Restarts the repeat check of ReportFileAccessFailureEvents for the new file.
            strLastFileName = string.Empty;

            TELLENOREventLogEntry[] udoTELLENOREvtLogEntry;

            // reads evtlogfile
            PELNETOEventLogAccess udoEvtAccess = new PELNETOEventLogAccess();
            // "." names the local computer, so the backup is opened from this machine rather than
            // from the filer.
            udoEvtAccess.MachineName = ".";

            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Reading from the file: " + fiEvt.FullName);

            // The result is only logged; the reads below run either way, and any exception they
            // raise is caught at the end.
            bool pblnmBackUpOpened = udoEvtAccess.OpenBackup(fiEvt.FullName);

            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : udoEvtAccess.OpenBackup: " + pblnmBackUpOpened.ToString());

            try
            {
                lngOldestRecNumber = udoEvtAccess.GetOldestRecordNumber();
                lngNewestRecNumber = udoEvtAccess.GetNewestRecordNumber();

                // variable intilisation
                lngStartRecNumber = lngOldestRecNumber;

                // read 100 records at a time
                if (lngStartRecNumber + 99 <= lngNewestRecNumber)
                {
                    lngReadRecordsToRecNo = lngStartRecNumber + 99;
                }
                else
                {
                    lngReadRecordsToRecNo = lngNewestRecNumber;
                }

                int intInsertCount = 0;

                // The count comes back through the ref argument, and the loop below keeps going
                // only while it is zero or more.
                udoTELLENOREvtLogEntry = udoEvtAccess.ReadEventLogRecords(lngStartRecNumber, lngReadRecordsToRecNo, ref lngTotalRecordsRead);

                // reads the evt records and add them to the list.
                while (lngTotalRecordsRead >= 0)
                {
                    if (mblnRequestToStop == true)
                    {
                        break;
                    }

                    // An empty range adds nothing, but the range still advances below.
                    if (udoTELLENOREvtLogEntry.Length > 0)
                    {
                        // Entries gather across ranges until the list reaches the threshold
                        // checked next.
                        mArrMainEventLogEntryList.AddRange(udoTELLENOREvtLogEntry);

                        // Batches are gathered in the list until it holds
                        // NAS_THRESHOLD_FOR_EVT_RECORDS entries; then the whole list is written
                        // and emptied.
                        if (mArrMainEventLogEntryList.Count >= NASAppSettings.NAS_THRESHOLD_FOR_EVT_RECORDS)
                        {
                            NASMachineDetails objMachineEvt = null;

                            // Walks the whole list, including entries from earlier ranges that
                            // stayed below the threshold.
                            foreach (TELLENOREventLogEntry ludoTELLENOREventLogEntry in mArrMainEventLogEntryList)
                            {
                                // The id must be one of the comma-separated ids.
                                string lstrEvents = "560,563";                                

                                // Matches the id's text exactly, so 560 and 563 pass and every
                                // other id is skipped.
                                if (Array.IndexOf(lstrEvents.Split(','), ludoTELLENOREventLogEntry.EventId.ToString().Trim()) >= 0)
                                {
                                    objMachineEvt = null;
                                    // Only the machine registered in CreateHeartBeatEvtLogFiles
                                    // has an entry, so records naming any other machine miss here.
                                    objMachineEvt = (NASMachineDetails)mhshFileStreamsObjectCollection[ludoTELLENOREventLogEntry.MachineName.ToUpper()];

                                    if (objMachineEvt == null)
                                    {
                                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Machine Name : " + ludoTELLENOREventLogEntry.MachineName + "  relevant entry is not found in the FileStreamsObjectCollection.");
                                        // Returning abandons the rest of the list and of the file;
                                        // the finally block still clears the list and closes the
                                        // backup, and the caller moves the file as usual.
                                        return;
                                    }

                                    // An empty result (fewer than 15 strings) or a null one (an
                                    // error) writes no line, but the record still counts toward
                                    // the rollover below.
                                    string lstrData = WriteToFile(ludoTELLENOREventLogEntry, objMachineEvt.intIndividualSettingsId);
                                    if ((lstrData != null) && (lstrData != ""))
                                    {
                                        objMachineEvt.mswFilerDataWriter.WriteLine(lstrData);
                                        intInsertCount = intInsertCount + 1;
                                    }



                                    objMachineEvt.mswFilerDataWriter.Flush();
                                    // Cntr counts matching records for this machine and drives
                                    // rollover; intInsertCount counts only lines actually written
                                    // and is used just for logging.
                                    objMachineEvt.Cntr = objMachineEvt.Cntr + 1;

                                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : record written to file.");

                                    // With a threshold of 500 the 500th matching record closes the
                                    // file and a new stamped file takes its place.
                                    if (objMachineEvt.Cntr >= NASAppSettings.NAS_THRESHOLD_FOR_EVT_RECORDS)
                                    {
                                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : No of records written to file : " + intInsertCount.ToString());

                                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : creating file.");
                                        // The entry's own machine name goes into the new path, so
                                        // its spelling decides the folder used.
                                        objMachineEvt.mswFilerDataWriter = CreateNewFilerDataFile(objMachineEvt.mswFilerDataWriter, ludoTELLENOREventLogEntry.MachineName);
                                        objMachineEvt.Cntr = 0;
                                        intInsertCount = 0;
                                    }
                                }
                            }

                            // Checked once per batch write as well, so a slow stream of records
                            // still rolls over about once a minute.
                            if (IsTimeup(mudoTimeToCompare) == true)
                            {
                                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : No of records written to file : " + intInsertCount.ToString());
                                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : If TimeUp .. getting item from mhshFileStreamsObjectCollection.");
                                // The time-up rollover always uses this reader's own machine name,
                                // whichever machines the records named.
                                objMachineEvt = (NASMachineDetails)mhshFileStreamsObjectCollection[mudoCFSSettings.mstrMachineName.ToUpper()];
                                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Time up .. releasing and creating file.");
                                objMachineEvt.mswFilerDataWriter = CreateNewFilerDataFile(objMachineEvt.mswFilerDataWriter, mudoCFSSettings.mstrMachineName);
                                objMachineEvt.Cntr = 0;
                                intInsertCount = 0;
                                mudoTimeToCompare = DateTime.Now;
                            }
                            //update the heart beat
                            File.SetLastAccessTime(lstrParentFolder + "\\HeartBeat\\" + mudoCFSSettings.mstrMachineName + "\\EvtHeartBeat.dat", DateTime.Now);
                            // Cleared only after the records were written, so the next batch
                            // starts empty.
                            mArrMainEventLogEntryList.Clear();
                        }

                    }
                    // this is to set the boundary value
                    if (lngReadRecordsToRecNo < lngNewestRecNumber)
                    {
                        lngStartRecNumber = lngReadRecordsToRecNo + 1;

                        if (lngStartRecNumber + 99 <= lngNewestRecNumber)
                        {
                            lngReadRecordsToRecNo = lngStartRecNumber + 99;
                        }
                        else
                        {
                            lngReadRecordsToRecNo = lngNewestRecNumber;
                        }

                        // Read here at the bottom so the next turn of the loop gathers this range
                        // first.
                        udoTELLENOREvtLogEntry = udoEvtAccess.ReadEventLogRecords(lngStartRecNumber, lngReadRecordsToRecNo, ref lngTotalRecordsRead);
                    }
                    else
                    {
                        // This is the last range of the file. The matching records gathered so far
                        // are written without the list-size check used above, and then the loop
                        // ends without sleeping.
                        NASMachineDetails objMachineEvt = null;

                        foreach (TELLENOREventLogEntry ludoTELLENOREventLogEntry in mArrMainEventLogEntryList)
                        {                            
                            string lstrEvents = "560,563";
                                    
                                    if (Array.IndexOf(lstrEvents.Split(','), ludoTELLENOREventLogEntry.EventId.ToString().Trim()) >= 0)
                                    {
                                        objMachineEvt = null;
                                        objMachineEvt = (NASMachineDetails)mhshFileStreamsObjectCollection[ludoTELLENOREventLogEntry.MachineName.ToUpper()];

                                        if (objMachineEvt == null)
                                        {
                                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Machine Name : " + ludoTELLENOREventLogEntry.MachineName + "  relevant entry is not found in the FileStreamsObjectCollection.");
                                            return;
                                        }

                                        string lstrData = WriteToFile(ludoTELLENOREventLogEntry, objMachineEvt.intIndividualSettingsId);
                                        if ((lstrData != null) && (lstrData != ""))
                                        {
                                            objMachineEvt.mswFilerDataWriter.WriteLine(lstrData);
                                            intInsertCount = intInsertCount + 1;
                                        }

                                        objMachineEvt.mswFilerDataWriter.Flush();
                                        objMachineEvt.Cntr = objMachineEvt.Cntr + 1;

                                        mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : record written to file.");

                                        if (objMachineEvt.Cntr >= NASAppSettings.NAS_THRESHOLD_FOR_EVT_RECORDS)
                                        {
                                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : No of records written to file : " + intInsertCount.ToString());

                                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : creating file.");
                                            objMachineEvt.mswFilerDataWriter = CreateNewFilerDataFile(objMachineEvt.mswFilerDataWriter, ludoTELLENOREventLogEntry.MachineName);
                                            objMachineEvt.Cntr = 0;
                                            intInsertCount = 0;
                                        }
                                    }
                         }

                        if (IsTimeup(mudoTimeToCompare) == true)
                        {
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : No of records written to file : " + intInsertCount.ToString());
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : If TimeUp .. getting item from mhshFileStreamsObjectCollection.");
                            objMachineEvt = (NASMachineDetails)mhshFileStreamsObjectCollection[mudoCFSSettings.mstrMachineName.ToUpper()];
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Time up .. releasing and creating file.");
                            objMachineEvt.mswFilerDataWriter = CreateNewFilerDataFile(objMachineEvt.mswFilerDataWriter, mudoCFSSettings.mstrMachineName);
                            objMachineEvt.Cntr = 0;
                            intInsertCount = 0;
                            mudoTimeToCompare = DateTime.Now; 
                        }

                        //update the heart beat
                        File.SetLastAccessTime(lstrParentFolder + "\\HeartBeat\\" + mudoCFSSettings.mstrMachineName + "\\EvtHeartBeat.dat", DateTime.Now);
                       
                        // Leaves the loop straight away, so there is no sleep after the final
                        // range.
                        break;
                    }
                    // The configured value is in seconds: 2 gives a 2000 ms pause between ranges,
                    // and 0 gives none.
                    Thread.Sleep(mudoCFSSettings.mintEventReaderDelay * 1000);
                }
            }
            catch (Exception exp)
            {                
                // Logs the stack trace too; the partly read file is still moved by the caller.
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ProcessIndividualEvt : Error -  " + exp.Message + "      " + exp.StackTrace);
            }
            finally
            {
                // Entries of this file not written by now are dropped with the file.
                mArrMainEventLogEntryList.Clear();
                udoTELLENOREvtLogEntry = null;
                // Closes the backup log whether the reads ended normally, by return or by
                // exception.
                udoEvtAccess.Close();
                udoEvtAccess = null;
            }
        }
               
        /// <summary>
        /// this method converst an evt record to a formatted string
        /// </summary>
        /// <param name="ludoTELLENOREventLogEntry">TELLENOREventLogEntry</param>
        /// <param name="lintIndividualMachineId">int</param>
        /// <returns>string</returns>
        private string WriteToFile(TELLENOREventLogEntry ludoTELLENOREventLogEntry, int lintIndividualMachineId)
        {
            StringBuilder sbData = new StringBuilder("");
            string strResult = string.Empty;

            try
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "NetAppEvtReader :: WriteToFile : replacement string length =" + ludoTELLENOREventLogEntry.ReplacementStrings.Length.ToString());
                // Records with fewer than 15 replacement strings give an empty string, which the
                // caller skips without writing a line.
                if (ludoTELLENOREventLogEntry.ReplacementStrings.Length >= 15)
                {
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(lintIndividualMachineId.ToString());
                    sbData.Append(FIELDTERMINATOR);
                    // HH gives the 24-hour hour and tt adds the AM/PM mark as well, so 2:05:09 pm
                    // reads 14:05:09 PM.
                    sbData.Append(ludoTELLENOREventLogEntry.TimeGenerated.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss tt"));
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.EventId);
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.ReplacementStrings[2].ToString());
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.ReplacementStrings[7].ToString());
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.ReplacementStrings[10].ToString());
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.MachineName.ToString());
                    sbData.Append(FIELDTERMINATOR);
                    // A null SID or a null replacement string makes the ToString or Trim call
                    // throw; the catch then returns null and the caller writes no line.
                    sbData.Append(ludoTELLENOREventLogEntry.UserSid.ToString());
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.ReplacementStrings[8].ToString());
                    sbData.Append(FIELDTERMINATOR);
                    sbData.Append(ludoTELLENOREventLogEntry.EntryType);
                    sbData.Append(FIELDTERMINATOR);
                    if (ludoTELLENOREventLogEntry.ReplacementStrings[14].Trim() != "")
                    {
                        // Carriage returns and line feeds are removed and tabs become spaces, so
                        // the record stays on a single line of the data file.
                        sbData.Append(ludoTELLENOREventLogEntry.ReplacementStrings[14].Replace("\r", "").Replace("\n", "").Replace("\t", " "));
                    }
                    else
                    {
                        sbData.Append(FIELDTERMINATOR);
                    }                                       
                }

                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "NetAppEvtReader :: WriteToFile : result returned.");
                strResult = sbData.ToString();
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "NetAppEvtReader :: WriteToFile : Error=" + exp.ToString());
                // The caller checks for null as well as empty, so a failed record gives no line.
                strResult = null;
            }
            return strResult;
        }
        
        /// <summary>
        /// to check whether 60 seconds is up
        /// </summary>
        /// <param name="pudoTime">Datetime</param>
        /// <returns>boolean</returns>
        private bool IsTimeup(System.DateTime pudoTime)
        {
            bool pblnTimeup = false;

            //Setup a TimeSpan to calculate the difference between times
            TimeSpan ts = System.DateTime.Now.Subtract(pudoTime);           
             
            //If the difference is greater than 60 seconds            
            if (ts.TotalSeconds > 59)
            {                
                return true;
            }

            return pblnTimeup;
        }
                
        /// <summary>
        /// This method creates a new filer data file
        /// </summary>
        /// <param name="pswStreamWriter">StreamWriter object</param>
        /// <param name="pstrMachineName">string</param>
        /// <returns>StreamWriter</returns>
        private StreamWriter CreateNewFilerDataFile(StreamWriter pswStreamWriter, string pstrMachineName)
        {
            string lstrFilePath = string.Empty;
            try
            {
                // The new writer opens before the old one is closed. A failure to open it returns the
                // old writer, still open, so callers write on into the current file.
                // Uses the machine name as passed, without upper-casing, and needs the EvtLog
                // folder to exist already.
                this.strFilerDataFilePath = lstrParentFolder + "\\FilerData\\" + pstrMachineName + "\\EvtLog\\Evt" + ToDateTimeString(DateTime.Now) + ".dat";
                StreamWriter lswNewStreamWriter = new StreamWriter(this.strFilerDataFilePath, true);
                lswNewStreamWriter.AutoFlush = true;
                // The old writer is closed only after the new one is ready, so a caller never
                // holds a closed writer.
                pswStreamWriter.Close();
                pswStreamWriter.Dispose();
                return lswNewStreamWriter;
            }
            catch (Exception)
            {
                return pswStreamWriter;
            }
        }
        
        /// <summary>
        /// Writes one Windows event per row of the first table to the "NASAUDITING" source,
        /// skipping a row that matches the one before on the compared columns, and puts the row's
        /// server name into the file paths in place of the name they carry.
        /// </summary>
        private void WriteToEventLog(DataSet dsMatchedEvent)
        {
            DataTable dtAuditEntry = dsMatchedEvent.Tables[0];
            // Instance id 257 and category 1 are the starting values; the id and entry type are
            // set again for each row.
            EventInstance evtinstance = new EventInstance(257, 1, System.Diagnostics.EventLogEntryType.Information);
            EventLog udoEvtLog = new EventLog();
            DataRow drDataRowToCompare = null;
            StringBuilder sbEventText = new StringBuilder();

            // to replace server name with ipaddress in eventlog message
            string lstrOrginalFileName = string.Empty;
            string lstrNewFileName = string.Empty;            
            string lstrServerName = string.Empty;
            string lstrOldServerName = string.Empty;


            try
            {
                udoEvtLog.Source = "NASAUDITING";
                foreach (DataRow drAuditRecord in dtAuditEntry.Rows)
                {
                    // Only the last written row is compared, so only back-to-back duplicates are
                    // dropped.
                    if (drDataRowToCompare == null || CheckPreviousRow(drDataRowToCompare, drAuditRecord) != 0)
                    {
                        drDataRowToCompare = drAuditRecord;

                        evtinstance.InstanceId = long.Parse(drAuditRecord.ItemArray[1].ToString());
                        //check for take ownership event
                        if (evtinstance.InstanceId == 263 && ContainsSubstring(drAuditRecord.ItemArray[13].ToString(), "%%1540"))
                        {
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: WriteToEventLog : This is take ownership event");
                            evtinstance.InstanceId = 265;
                        }

                        // Any entry type other than SuccessAudit, in any case, is logged as
                        // FailureAudit.
                        if (drAuditRecord.ItemArray[10].ToString().ToLower() == "SuccessAudit".ToLower())
                        {
                            evtinstance.EntryType = EventLogEntryType.SuccessAudit;
                        }
                        else
                        {
                            evtinstance.EntryType = EventLogEntryType.FailureAudit;
                        }

                        // replace server name with ipaddress in eventlog message
                        try
                        {
                            //replace the server name in the file name
                            lstrOrginalFileName = drAuditRecord.ItemArray[7].ToString();
                            lstrServerName = drAuditRecord.ItemArray[6].ToString();
                            // For \\oldhost\share\a.txt the split gives "", "", "oldhost",
                            // "share", "a.txt", so element 2 is the server name; Replace then
                            // swaps every occurrence of it in the path for the value of column 6.
                            lstrOldServerName = lstrOrginalFileName.Split('\\')[2];
                            lstrOrginalFileName = lstrOrginalFileName.Replace(lstrOldServerName, lstrServerName);

                            //replace server name in the new file name
                            lstrNewFileName = drAuditRecord.ItemArray[3].ToString();
                            // "-" stands for no new file name and is kept as it is.
                            if (lstrNewFileName != "-")
                            {
                                lstrOldServerName = lstrNewFileName.Split('\\')[2];
                                lstrNewFileName = lstrNewFileName.Replace(lstrOldServerName, lstrServerName);
                            }
                        }
                        catch (Exception exp)
                        {
                            // A path with fewer than two backslashes throws on the index; the raw
                            // column values are used instead.
                            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: WriteToEventLog : Error while replacing ipaddress - " + exp.Message);
                            lstrOrginalFileName = drAuditRecord.ItemArray[7].ToString() ;
                            lstrNewFileName = drAuditRecord.ItemArray[3].ToString() ;
                        }

                        // Slot 0 is kept for the formatted text built below; slots 1 to 8 carry
                        // the fields.
                        object[] replacementStrings = new object[9];
                        replacementStrings[1] = drAuditRecord.ItemArray[0].ToString();
                        replacementStrings[2] = lstrOrginalFileName;
                        replacementStrings[3] = lstrNewFileName;
                        replacementStrings[4] = drAuditRecord.ItemArray[4].ToString();
                        replacementStrings[5] = drAuditRecord.ItemArray[5].ToString();
                        replacementStrings[6] = drAuditRecord.ItemArray[6].ToString();
                        replacementStrings[7] = drAuditRecord.ItemArray[8].ToString();
                        replacementStrings[8] = drAuditRecord.ItemArray[9].ToString();

                        sbEventText.AppendLine();
                        sbEventText.AppendLine("NetApps Data: " + GetOperationName(evtinstance.InstanceId));
                        sbEventText.AppendLine();
                        // The time text from column 0 is parsed with the current culture and then
                        // converted to local time.
                        sbEventText.AppendLine("    Generated Time:         " + Convert.ToDateTime(replacementStrings[1]).ToLocalTime());
                        sbEventText.AppendLine("    File Name:          " + replacementStrings[2]);
                        sbEventText.AppendLine("    New File Name:          " + replacementStrings[3]);
                        sbEventText.AppendLine("    User Name:          " + replacementStrings[4]);
                        sbEventText.AppendLine("    Node Address:          " + replacementStrings[5]);
                        sbEventText.AppendLine("    Server Name:          " + replacementStrings[6]);
                        sbEventText.AppendLine("    User SID:          " + replacementStrings[7]);
                        sbEventText.AppendLine("    Domain Name:          " + replacementStrings[8]);

                        replacementStrings[0] = sbEventText.ToString();

                        // Emptied so the next row's text does not include this one.
                        sbEventText.Remove(0, sbEventText.Length);
                        udoEvtLog.WriteEvent(evtinstance, replacementStrings);
                    }
                }
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: WriteToEventLog : Error - " + exp.Message);
            }
            finally
            {
                drDataRowToCompare = null;
                dtAuditEntry = null;
                sbEventText = null;
                udoEvtLog.Dispose();
                udoEvtLog = null;
                evtinstance = null;
            }
        }

        /// <summary>
        /// Returns 0 when columns 0, 1, 2, 4, 5 and 6 are equal as strings, and 1 otherwise; column
        /// 3 and those above 6 are ignored.
        /// </summary>
        private int CheckPreviousRow(System.Data.DataRow drPrevious, System.Data.DataRow drData)
        {
            int lintStatus = 1;

            if ((drPrevious.ItemArray[0].ToString().CompareTo(drData.ItemArray[0].ToString()) == 0) &&
                (drPrevious.ItemArray[1].ToString().CompareTo(drData.ItemArray[1].ToString()) == 0) &&
                (drPrevious.ItemArray[2].ToString().CompareTo(drData.ItemArray[2].ToString()) == 0) &&
                (drPrevious.ItemArray[4].ToString().CompareTo(drData.ItemArray[4].ToString()) == 0) &&
                (drPrevious.ItemArray[5].ToString().CompareTo(drData.ItemArray[5].ToString()) == 0) &&
                (drPrevious.ItemArray[6].ToString().CompareTo(drData.ItemArray[6].ToString()) == 0))
            {
                return 0;
            }            
            
            return lintStatus;
        }
        
        /// <summary>
        /// This method reports the file access events to the event log
        /// </summary>
        /// <param name="arlEventLogEntryList">ArrayList</param>
        private void ReportFileAccessFailureEvents(ArrayList arlEventLogEntryList)
        {
            EventInstance evtinstance = new EventInstance(257, 1, System.Diagnostics.EventLogEntryType.Information);
            EventLog udoEvtLog = new EventLog();
            StringBuilder sbEventText = new StringBuilder();
            string strFilePath = string.Empty;

            try
            {
                udoEvtLog.Source = "NASAUDITING";
                foreach (TELLENOREventLogEntry ludoTELLENOREventLogEntry in arlEventLogEntryList)
                {
                    if (ludoTELLENOREventLogEntry.EventId == 560)
                    {
                        // strLastFileName carries across calls within a file, so the same path
                        // repeated across list writes is reported once while it repeats.
                        if (!ludoTELLENOREventLogEntry.ReplacementStrings[2].Equals(strLastFileName))
                        {
                            if (ludoTELLENOREventLogEntry.ReplacementStrings[2].EndsWith("\\*") == true)
                            {
                                // Changes the stored record itself, removing the trailing "\*"
                                // from its path.
                                ludoTELLENOREventLogEntry.ReplacementStrings[2] = ludoTELLENOREventLogEntry.ReplacementStrings[2].Replace("\\*", "");
                            }
                            strFilePath = ludoTELLENOREventLogEntry.ReplacementStrings[2];
                            // For machine FILER1 and a path \vol\vol0\data\a.txt, with a share
                            // entry data mapped to /vol/vol0/data, the result is
                            // \\FILER1\data\a.txt.
                            strFilePath = "\\\\" + ludoTELLENOREventLogEntry.MachineName.ToString() + "\\" + ConvertToUncPath(strFilePath).Replace("/", "\\");
                            // Calls the directory test of mudoCFSSettings with forward slashes,
                            // not the IsDirectory of this class, and looks up the operation id by
                            // the enum member's name.
                            evtinstance.InstanceId = (mudoCFSSettings.IsDirectory(ludoTELLENOREventLogEntry.ReplacementStrings[2].Replace("\\", "/")) == true ? GetOperationId(Enum.GetName(typeof(NASEnumOperation), NASEnumOperation.Directory)) : GetOperationId(Enum.GetName(typeof(NASEnumOperation), NASEnumOperation.File)));

                            if (ludoTELLENOREventLogEntry.EntryType.ToString().ToLower() == "successaudit")
                            {
                                evtinstance.EntryType = EventLogEntryType.SuccessAudit;
                            }
                            else
                            {
                                evtinstance.EntryType = EventLogEntryType.FailureAudit;
                            }

                            object[] replacementStrings = new object[9];
                            // Stored in UTC text; the later Convert.ToDateTime gives an
                            // unspecified kind, which ToLocalTime treats as UTC, so the text shows
                            // local time.
                            replacementStrings[1] = ludoTELLENOREventLogEntry.TimeGenerated.ToUniversalTime().ToString();
                            replacementStrings[2] = strFilePath;
                            // Access records have no new file name, so "-" fills the slot.
                            replacementStrings[3] = "-";
                            replacementStrings[4] = ludoTELLENOREventLogEntry.ReplacementStrings[7].ToString();
                            replacementStrings[5] = ludoTELLENOREventLogEntry.ReplacementStrings[10].ToString();
                            replacementStrings[6] = ludoTELLENOREventLogEntry.MachineName;
                            replacementStrings[7] = ludoTELLENOREventLogEntry.UserSid.ToString();
                            replacementStrings[8] = ludoTELLENOREventLogEntry.ReplacementStrings[8].ToString();

                            sbEventText.AppendLine();
                            sbEventText.AppendLine("NetApps Data: " + GetOperationName(evtinstance.InstanceId));
                            sbEventText.AppendLine();
                            sbEventText.AppendLine("    Generated Time:         " + Convert.ToDateTime(replacementStrings[1]).ToLocalTime());
                            sbEventText.AppendLine("    File Name:          " + replacementStrings[2]);
                            sbEventText.AppendLine("    New File Name:          " + replacementStrings[3]);
                            sbEventText.AppendLine("    User Name:          " + replacementStrings[4]);
                            sbEventText.AppendLine("    Node Address:          " + replacementStrings[5]);
                            sbEventText.AppendLine("    Server Name:          " + replacementStrings[6]);
                            sbEventText.AppendLine("    User SID:          " + replacementStrings[7]);
                            sbEventText.AppendLine("    Domain Name:          " + replacementStrings[8]);

                            replacementStrings[0] = sbEventText.ToString();

                            sbEventText.Remove(0, sbEventText.Length);

                            // Remembers the stripped path for the repeat check of later records.
                            strLastFileName = ludoTELLENOREventLogEntry.ReplacementStrings[2];
                            udoEvtLog.WriteEvent(evtinstance, replacementStrings);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ReportFileAccessFailureEvents : Error - " + exp.Message);
            }
        }

        /// <summary>
        /// Returns true only when the path names an existing directory; any exception is logged and
        /// gives false.
        /// </summary>
        protected bool IsDirectory(string strFilePath)
        {
            try
            {
                if (Directory.Exists(strFilePath) == true)
                {
                    return true;
                }

                return false;
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: IsDirectory : Error - " + exp.Message);
                return false;
            }          
        }
        
        /// <summary>
        /// Uses string.IndexOf(string), which compares with the current culture.
        /// </summary>
        protected bool ContainsSubstring(string strString, string strSubString)
        {           
            if (strString.IndexOf(strSubString) != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
                
        /// <summary>
        /// Turns a filer path into share form: backslashes become forward slashes, and the first
        /// share entry whose name does not end in "$" and whose path occurs in the input has that
        /// path replaced by the share name; only that one entry is applied.
        /// </summary>
        private string ConvertToUncPath(string pstrPhysicalPath)
        {
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ConvertToUncPath : Enter the method");
            // An empty path comes back as it is, before any share lookup.
            if (pstrPhysicalPath == string.Empty) return pstrPhysicalPath;
            try
            {
                pstrPhysicalPath = pstrPhysicalPath.Replace("\\", "/");
                foreach (KeyValuePair<string, string> de in mudoCFSSettings.mNASSharedPathDictionary)
                {
                    // Share names ending in "$" are skipped, and the dictionary's enumeration
                    // order picks among entries that all match.
                    if ((de.Key.Trim().EndsWith("$") == false) && (pstrPhysicalPath.IndexOf(de.Value) != -1))
                    {
                        pstrPhysicalPath = pstrPhysicalPath.Replace(de.Value, de.Key);
                        break;
                    }
                }
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ConvertToUncPath : Converted physical path pstrPhysicalPath" + pstrPhysicalPath);
            }
            catch (Exception exp)
            {
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ConvertToUncPath : Error in method:Error:" + exp.Message);
            }
            mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: ConvertToUncPath : Exit from the method");
            return pstrPhysicalPath;
        }

        #region Overridden members

        /// <summary>
        /// Does nothing for this reader.
        /// </summary>
        public override void CreateArchive()
        {            
            
        }

        /// <summary>
        /// Accepts every entry offered.
        /// </summary>
        public override  bool EventLogEntryProcessingInquirer(TELLENOREventLogEntry eventLogEntryToProcess)
        {
            return true;
        }

        /// <summary>
        /// Always reports alive.
        /// </summary>
        public override  bool IsAlive
        {
            get { return true; }
        }

        /// <summary>
        /// Does nothing for this reader.
        /// </summary>
        public override  void Resurrect()
        {
           
        }

        /// <summary>
        /// Does nothing here; the reader starts through Start.
        /// </summary>
        public override  void StartAudit(object startAuditData)
        {
        }

        #endregion

        /// <summary>
        /// To add a timer to check for the time up
        /// </summary>
        private void AddTimerCheckForTimeUp()
        {
            try
            {               
                // Sixty seconds, matching the window that IsTimeup checks.
                lobjTmr = new System.Timers.Timer(1000 * 60);
                lobjTmr.Elapsed += new System.Timers.ElapsedEventHandler(TimeUpSignal);
                lobjTmr.Enabled = true;
                lobjTmr.Start();
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddTimerCheckForTimeUp : Started the timer to check need for timeup.");
            }
            catch (Exception exp)
            {
                EventLog.WriteEntry("NASFilerService :: AddWatcherCheck", "Unable to start Timer to Check For TimeUp. Error :" + exp.Message, EventLogEntryType.Error, 4072);
                mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: AddTimerCheckForTimeUp : Unable to start the timer to check need for timeup. Error :" + exp.Message);
            }
        }

        /// <summary>
        /// this method signals the event reader to process the data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventargs"></param>
        private void TimeUpSignal(Object sender, EventArgs eventargs)
        {
            // Raised on a thread-pool thread by the timer; it only sets the event.
            mareNotifyTimeUp.Set();
        }

        /// <summary>
        /// Removes the Timer
        /// </summary>
        private void RemoveTimerCheckForTimeUp()
        {
            if (lobjTmr != null)
            {
                try
                {
                    // Removing a new delegate for the same method and target detaches the one
                    // added, since delegates compare by method and target.
                    lobjTmr.Elapsed -= new System.Timers.ElapsedEventHandler(TimeUpSignal);
                    lobjTmr.Enabled = false;
                    lobjTmr.Stop();
                    lobjTmr.Dispose();
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: RemoveTimerCheckForTimeUp  Successfully removed Timer Check For TimeUp.");
                }
                catch (Exception exp)
                {
                    EventLog.WriteEntry("JALTETRANetApp :: RemoveTimerCheckForTimeUp", "Unable to remove Timer Check For TimeUp. Error :" + exp.Message, EventLogEntryType.Error, 4072);
                    mudoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_EVT, "JALTETRANetApp :: RemoveTimerCheckForTimeUp Unable to remove Timer Check For TimeUp. Error :" + exp.Message);
                }
            }
        }

    }



}
