/*
 * Watches the NAS shares listed in NASFilters.xml for this filer and writes each file change as a
 * pipe-delimited line to rolling .dat files under FilerData\<machine>\WatcherData. Start reads the
 * filter file and creates PELNETOFileWatcher objects that all feed one shared event list. It then
 * starts a two-hour timer and loops every 100 ms, draining that list through GetWatcherEvent.
 * GetWatcherEvent skips repeats, formats lines with WriteToDB and ConvertToPhysicalPath, and rolls
 * to a new file by record count or after about a minute. Rollovers made while draining touch the
 * heartbeat file, and the timer rebuilds the watchers when the heartbeat is more than two hours
 * old.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.Threading;
using System.Configuration;
using System.Collections;

using System.Xml;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Data.SqlClient;
using System.Security.Principal;

using BrateVio;
using WelneBex;
using LannoVia;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using LorlaZa;

namespace Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService
{
    public class CFSAudit : BaseEvtReader
    {
        /// <summary>
        /// Separates the fields of each line WriteToDB builds; every field, the first included, is
        /// preceded by it, so each data line starts with a pipe.
        /// </summary>
        public const string FIELDTERMINATOR = "|";
        /// <summary>
        /// Format for data file names: four-digit year, then month, day, hour, minute, second and
        /// hundredths of a second, sixteen digits in all. Two writers opened within the same
        /// hundredth get one name and, being opened in append mode, share that file.
        /// </summary>
        public const string DATETIMESTAMP = "yyyyMMddHHmmssff";

        /// <summary>
        /// Shared event queue: every PELNETOFileWatcher created in ReadFilterAndAddWatcher is
        /// handed this list, and GetWatcherEvent pops from it on the thread running Start.
        /// </summary>
        private PELNETOThreadSafeLinkList mudoFileSystemWatcherEventsList = new PELNETOThreadSafeLinkList();
        /// <summary>
        /// Set only by Stop; the loop in Start checks it between drains, so the loop ends after at
        /// most one more pass.
        /// </summary>
        private bool mblnRequestToStop;
        /// <summary>
        /// Holds the include-subfolder flag of the filter element being processed and the list of
        /// watchers made by the last ReadFilterAndAddWatcher call, which DeleteWatchingPaths
        /// disposes.
        /// </summary>
        private TELLENORWatcherThreadRecord mWatcherThreadRecord;
        /// <summary>
        /// Scratch value written by ReadFilterAndAddWatcher as local time minus remote time, and by
        /// WriteToDB when it reads a stored difference back.
        /// </summary>
        private TimeSpan mdtsDifferenceInTime;

        private NASTraceLog udoAuditTraceLog = null;
        /// <summary>
        /// Records drained since the last rollover, repeats included. Being static, it is shared by
        /// every CFSAudit in the process, so one instance's rollover or Stop resets the count for
        /// all of them.
        /// </summary>
        private static int iFilerRecordCount = 0;
        /// <summary>
        /// Writer for the current data file; each rollover replaces it with a new writer instead of
        /// reopening it.
        /// </summary>
        private StreamWriter mswFilerDataWriter = null;

        /// <summary>
        /// Directory holding the executing assembly; its parent, lstrParentFolder, is the root of
        /// the FilerData and HeartBeat folders.
        /// </summary>
        string lstrPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Parent folder of lstrPath; set in the constructor and recomputed on each heartbeat
        /// check.
        /// </summary>
        string lstrParentFolder = string.Empty;
        /// <summary>
        /// Heartbeat check timer, created by AddWatcherCheck and disposed by RemoveWatcherCheck.
        /// </summary>
        private System.Timers.Timer lobjTmr;

        /// <summary>
        /// Path of the data file currently open, rebuilt on each rollover.
        /// </summary>
        private string strFilerDataFilePath = string.Empty;
        private BLBDBInfoConfig lDBConnInfo = new BLBDBInfoConfig();
        private DateTime mdtPrvevntTime = DateTime.Now;
        /// <summary>
        /// Maps a filer system id to the IP address or machine name string that was found in a
        /// watched path. ReadFilterAndAddWatcher fills it; WriteToDB picks the id whose value
        /// equals the host of an event path.
        /// </summary>
        public Dictionary<int, string> mCFSIDPathDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Keyed by the lower-case host from a filter path; each value is a TimeSpan of local time
        /// minus that host's time, fetched once per host and used by WriteToDB to shift VFILER
        /// event times.
        /// </summary>
        private PELNETOFixedLengthHashObjectDictionary mudoMatchTimeDifference = new PELNETOFixedLengthHashObjectDictionary(100);
        private System.Collections.ArrayList mudoFilestoBulkInsert = new System.Collections.ArrayList();

        private string mudoMachinename = "";
        /// <summary>
        /// Time of the last rollover; IsTimeup measures from it, and GetWatcherEvent resets it each
        /// time it rolls the file.
        /// </summary>
        private DateTime mudoTimeToCompare = DateTime.Now;
        /// <summary>
        /// Folder holding NASFilters.xml, set in Start and reused by RestartWatcher.
        /// </summary>
        string lstrNFAFilterPath = string.Empty;

        /// <summary>
        /// Only opens the first data file and resets the heartbeat file; reading filters and
        /// watching start in Start. Each failure is logged and construction goes on, so the writer
        /// can be left null.
        /// </summary>
        public CFSAudit(string mstrMachineName, int pintDeviceId): base("CFSAudit")
        {
            mudoMachinename = mstrMachineName;
            mblnRequestToStop = false;
            mWatcherThreadRecord = new TELLENORWatcherThreadRecord();
            mWatcherThreadRecord.IsIncludeSubfolder = true;

            // The trace listener is registered process-wide here and removed as the last step of
            // Stop.
            udoAuditTraceLog = new NASTraceLog("WatcherAuditLog_" + mstrMachineName + ".txt");
            Trace.Listeners.Add(udoAuditTraceLog);

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initialize : Enter  the Method.");

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Enter Initialize Watcher Data File.");
            try
            {
                // Cuts lstrPath at its last separator, giving its parent: an assembly folder of
                // C:\Svc\bin gives C:\Svc.
                lstrParentFolder = lstrPath.Substring(0, lstrPath.LastIndexOf(Path.DirectorySeparatorChar, lstrPath.Length - 1));
                // The file is Wat plus the sixteen-digit stamp from ToDateTimeString, inside
                // FilerData\<machine>\WatcherData.
                strFilerDataFilePath = lstrParentFolder + "\\FilerData\\" + mstrMachineName + "\\WatcherData\\Wat" + ToDateTimeString(DateTime.Now) + ".dat";

                // The test is on the full file path, which is not an existing directory, so the
                // folder creation runs every time; CreateDirectory does nothing when the folder
                // already exists.
                if (!Directory.Exists(strFilerDataFilePath))
                {
                    Directory.CreateDirectory(strFilerDataFilePath.Substring(0, strFilerDataFilePath.LastIndexOf("\\")));
                }
                // Opened in append mode. AutoFlush is set only on this first writer, which is why
                // GetWatcherEvent also flushes after each record.
                mswFilerDataWriter = new StreamWriter(strFilerDataFilePath, true);
                mswFilerDataWriter.AutoFlush = true;
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Error occured Initializing Watcher Data File. Error : " + e.Message);
            }
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Exit Initialize Watcher Data File.");

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Enter Initialize HeartBeat File.");

            try
            {

                if (!Directory.Exists(lstrParentFolder + "\\HeartBeat\\" + mstrMachineName))
                {
                    Directory.CreateDirectory(lstrParentFolder + "\\HeartBeat\\" + mstrMachineName);
                }
                // The heartbeat file is deleted and recreated empty on each construction, so its
                // access time starts from now and the two-hour check in
                // CheckWatcherDataAndRestartWatcher measures from it.
                string filepath = lstrParentFolder + "\\HeartBeat\\" + mstrMachineName + "\\WatHeartBeat.dat";
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                    Thread.Sleep(1000);
                }
                // File.Create returns an open stream; closing it at once lets GetWatcherEvent set
                // the file's access time later.
                File.Create(filepath).Close();

                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Successfully Initialized HeartBeat File.");
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Error occured while Initialize HeartBeat File. Error : " + e.Message);
            }

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initilize : Exit Initialize HeartBeat File.");
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Initialize : Exit  the Method.");
        }

        #region "start watch"
        /// <summary>
        /// Does nothing; the watching is done by the parameterless Start.
        /// </summary>
        public override void Start(object pobjStateData)
        {
        }

        /// <summary>
        /// Blocks the calling thread until Stop is called: it adds the watchers, starts the
        /// heartbeat timer and then drains the event queue every 100 ms.
        /// </summary>
        public void Start()
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Enter  the Method.");

            // RestartWatcher reads this same field, so before Start has run it is still empty.
            lstrNFAFilterPath  = BLPNASFilerHelper.FileOperations.Get_LTA_SMF_Path() + "config";


            try
            {
                //add watcher
                ReadFilterAndAddWatcher(lstrNFAFilterPath );
                // Started after ReadFilterAndAddWatcher returns; its first check comes two hours
                // later.
                AddWatcherCheck();

                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Successfully added NAS watcher.");

                // Each pass drains everything queued so far and then sleeps 100 ms; the stop flag
                // is only read between passes.
                while (!mblnRequestToStop)
                {
                    GetWatcherEvent();
                    Thread.Sleep(100);
                }

                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Exit the method.");
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Error while watching to " + lstrNFAFilterPath + "\\NASFilters.xml Exception: " + e.Message);
            }
        }

        #region "Watcher check timer"
        /// <summary>
        /// Creates the heartbeat check timer. A failure goes both to the Windows event log and to
        /// the trace log, and watching goes on without the check.
        /// </summary>
        private void AddWatcherCheck()
        {
            try
            {
                // System.Timers.Timer takes milliseconds, so 7,200,000 is two hours. Elapsed
                // handlers run on a thread-pool thread, not on the thread looping in Start.
                lobjTmr = new System.Timers.Timer(7200000);

                // Setting Enabled already starts the timer, and Start sets Enabled to true again,
                // so the two lines have the same effect.
                lobjTmr.Elapsed += new ElapsedEventHandler(CheckWatcherDataAndRestartWatcher);
                lobjTmr.Enabled = true;
                lobjTmr.Start();

                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Started the timer to check need for watcher restart bases on watcher heartbeat files.");
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("NASFilerService :: AddWatcherCheck", "Unable to start NetworkCheck. Error :" + e.Message, EventLogEntryType.Error, 4071);
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Start : Unable to start the timer to check need for watcher restart bases on watcher heartbeat files. Error :" + e.Message);
            }
        }
        private void RemoveWatcherCheck()
        {
            if (lobjTmr != null)
            {
                try
                {
                    // A new delegate for the same method on this same instance matches the one
                    // added in AddWatcherCheck, since delegates compare by target and method.
                    lobjTmr.Elapsed -= new ElapsedEventHandler(CheckWatcherDataAndRestartWatcher);
                    lobjTmr.Enabled = false;
                    lobjTmr.Stop();
                    lobjTmr.Dispose();
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: RemoveWatcherCheck  Successfully removed WatcherCheck.");
                }
                catch (Exception e)
                {
                    EventLog.WriteEntry("NASFilerService :: RemoveNetworkCheck", "Unable to remove NetworkCheck. Error :" + e.Message, EventLogEntryType.Error, 4071);
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: RemoveWatcherCheck Unable to remove WatcherCheck. Error :" + e.Message);
                }
            }
        }

        /// <summary>
        /// Runs on each timer tick. The heartbeat's access time only moves when GetWatcherEvent
        /// rolls the file while draining records, so two hours with no file events are enough to
        /// trigger a restart.
        /// </summary>
        private void CheckWatcherDataAndRestartWatcher(object sender, EventArgs eventargs)
        {
            try
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CheckWatcherDataAndRestartWatcher : Checking Watcher Heart Beat file's last access time.");
                bool blnStartWatcher = false;

                // Recomputes the same parent folder as the constructor from the unchanged
                // lstrPath.
                lstrParentFolder = lstrPath.Substring(0, lstrPath.LastIndexOf(Path.DirectorySeparatorChar, lstrPath.Length - 1));

                FileInfo fiWatcherData = new FileInfo(lstrParentFolder + "\\HeartBeat\\" + mudoMachinename + "\\WatHeartBeat.dat");
                // Example: a check at 14:00 restarts the watchers when the last access time is
                // before 12:00. For a missing file FileInfo reports a very old time, so that also
                // restarts them.
                if (fiWatcherData.LastAccessTime < DateTime.Now.AddMinutes(-120))
                {
                    blnStartWatcher = true;
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CheckWatcherDataAndRestartWatcher : Watcher Heart Beat file's last access time is less than now - 2 hours. So restart the watcher.");
                    EventLog.WriteEntry("NASFilerService :: AddWatcher", "File watcher added for machine :" + mudoMachinename, EventLogEntryType.Information, 9000);
                }
                
                
                if (blnStartWatcher)
                {
                    RestartWatcher();
                }
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CheckWatcherDataAndRestartWatcher : Error in the method: Error:" + e.Message);
            }
        }

        /// <summary>
        /// Disposes the current watchers and rebuilds them from the filter file. The event queue,
        /// the data writer and the stored time differences are kept, so time differences are not
        /// fetched again for hosts already seen.
        /// </summary>
        public void RestartWatcher()
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: RestartWatcher : Enter the method RestartWatcher.");
            try
            {
                // Disposal comes first, so the old watchers stop adding to the queue before new
                // ones are made for the same paths.
                DeleteWatchingPaths();

                ReadFilterAndAddWatcher(lstrNFAFilterPath);

                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: RestartWatcher : Starting the exe 'PrineRex.exe' which will restart the service.");
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: RestartWatcher : Error in the method:Error:" + e.Message);
            }
        }

        private void AddConfigWatch()
        {
        }
        #endregion "Watcher check timer"

        #endregion "start watch"

        #region "Stop watch"
        /// <summary>
        /// Order matters: setting the flag first ends the Start loop after its current pass, and
        /// removing the timer next means no restart can run afterwards.
        /// </summary>
        public override void Stop()
        {
            mblnRequestToStop = true;

            ///Remove watcher check timer
            RemoveWatcherCheck();

            // Opens a fresh file and closes the current one; the new writer is still open when
            // Stop returns.
            CreateNewFilerDataFile();
            // Resets the shared static count for every instance, not just this one.
            iFilerRecordCount = 0;

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: Stop : stop the NetApp audit thread.");

            ///Delete the watching paths
            DeleteWatchingPaths();

            // Last step, so every earlier step in Stop can still write to the trace log.
            Trace.Listeners.Remove(udoAuditTraceLog);
        }
        #endregion "Stop watch"

        #region "Private methods"
        /// <summary>
        /// Reads NASFilters.xml from the given folder and, for each element whose Path host names
        /// this watcher's filer, creates PELNETOFileWatcher objects on that path. A missing file
        /// returns at once. Other errors are logged, and an exception outside the inner try blocks
        /// ends the walk over the remaining elements.
        /// </summary>
        private void ReadFilterAndAddWatcher(string pstrNFAFilterPath)
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Enter the Method.");
            
            XmlDocument objDoc = null;
            XmlElement objElement = null;

            ArrayList lobjWatcherObjects = new ArrayList();
            DateTime ludoDateTime;
            string[] sharePaths;
            string strSharePath = "";           
            // Per-filter counts handed to PELNETOFileWatcher. Only filters with a count above zero get
            // a watcher. With the values set below, that means directory name, file name, security
            // and last write, but not creation time.
            int CTC = 0;
            int DNC = 0;
            int FNC = 0;
            int SEC = 0;
            int WRC = 0;

            try
            {
                // The argument is the config folder; the file name is added here.
                pstrNFAFilterPath = pstrNFAFilterPath + "\\NASFilters.xml";
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Trying to read the NASFilter.xml");

                try 
                {
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Trying to read the NASFilter.xml from path : " + pstrNFAFilterPath);
                    if (File.Exists(pstrNFAFilterPath))
                    {
                        objDoc = BLPNASFilerHelper.FileOperations.ReadFile(pstrNFAFilterPath, false);
                        if (objDoc != null)
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Successfully to read the NASFilter.xml from path : " + pstrNFAFilterPath);
                            // Elements are the root's children, walked from the first one through
                            // NextSibling. If ReadFile returns null, objElement stays null and no
                            // watcher is added.
                            objElement = (XmlElement)objDoc.DocumentElement.FirstChild;
                        }
                        else
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Unable to read the NASFilter.xml from path : " + pstrNFAFilterPath);
                        }
                    }
                    else
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : File NASFilter.xml doesnot exists in path : " + pstrNFAFilterPath);
                        // Returning here still runs the finally block, but not the exit log line
                        // after it.
                        return;
                    }
                    

                }
                catch (Exception e)
                {
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Error occured trying to read the NASFilter.xml. Error : " + e.Message);
                }



                while (objElement != null)
                {
                    #region "Add audit watch"
                    XmlNamedNodeMap objXMLAttrs = objElement.Attributes;

                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Trying to read the SharePath from NASFilter.xml");

                    try
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Trying to read the Path from NASFilter.xml.");
                        // NAS_NFAFILTER_CONFIG_PATH is a shared setting overwritten for each
                        // element, and the rest of this pass watches that path. If reading Path
                        // throws, it and strSharePath keep the previous element's values.
                        NASAppSettings.NAS_NFAFILTER_CONFIG_PATH = objXMLAttrs.GetNamedItem("Path").Value;
                        sharePaths = NASAppSettings.NAS_NFAFILTER_CONFIG_PATH.Split('\\');
                        // Index 2 is the host of a UNC path: \\filer1\vol\dir splits into empty,
                        // empty, filer1, vol and dir, so strSharePath is filer1.
                        strSharePath = sharePaths[2].ToLower();

                    }
                    catch (Exception e)
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Error trying to read the strSharePath from NASFilter.xml. Error :" + e.Message);
                    }

                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Share Path : " + strSharePath + "  IP Address : " + mudoCFSSettings.mstrIPAddress + "  Machine Name : " + mudoCFSSettings.mstrMachineName);


                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Share Path with  IPAddress & Machine Name");
                    // The host must equal this filer's IP address, or its machine name ignoring
                    // case; other elements are logged and skipped.
                    if (strSharePath == mudoCFSSettings.mstrIPAddress || strSharePath.ToUpper() == mudoCFSSettings.mstrMachineName.ToUpper())
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : SharePath is valid.");
                        // Fetched only once per host, so later elements and later restarts reuse
                        // the stored difference. If the fetch throws, nothing is stored and
                        // WriteToDB leaves that host's times unchanged.
                        if (!mudoMatchTimeDifference.Contains(strSharePath))
                        {
                            try
                            {
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Trying to get the remote machine time.");
                                ludoDateTime = BLPNASFilerHelper.GetRemotemachinetime.GetNetRemoteTOD(strSharePath);
                                // Local minus remote: with the local clock at 10:03 and the remote
                                // one at 10:00, the difference is plus three minutes.
                                mdtsDifferenceInTime = DateTime.Now - ludoDateTime;
                                mudoMatchTimeDifference.Add(strSharePath, mdtsDifferenceInTime);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Successfully got the remote machine time. Time Diffrerence (in minutes) is : " + mdtsDifferenceInTime.TotalMinutes.ToString());
                            }
                            catch (Exception e)
                            {
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Error Trying to get the remote machine time. Error : " + e.Message);
                            }
                        }

                        // A positive configured size is passed on as it is.
                        int ludoInternalBufferSize = 0;
                        if (PELNETOEventLogManager.FSAFileWatcherInternalBufferSize > 0)
                        {
                            ludoInternalBufferSize = PELNETOEventLogManager.FSAFileWatcherInternalBufferSize;
                        }
                        else
                        {
                            // Used when the configured size is zero or negative. The value is
                            // passed through to PELNETOFileWatcher unchanged.
                            ludoInternalBufferSize = 2;
                        }

                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Internal buffer size is  : " + ludoInternalBufferSize.ToString());

                        // Exactly "1" turns subfolders on and any other value turns them off. A
                        // missing attribute gives a null node, and the resulting exception ends
                        // the whole element walk.
                        if (objXMLAttrs.GetNamedItem("IncludeSubDirectories").Value == "1")
                        {
                            mWatcherThreadRecord.IsIncludeSubfolder = true;
                        }
                        else
                        {
                            mWatcherThreadRecord.IsIncludeSubfolder = false;
                        }

                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher :IncludeSubfolder : " + mWatcherThreadRecord.IsIncludeSubfolder.ToString());
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Checking whether directory : " + NASAppSettings.NAS_NFAFILTER_CONFIG_PATH + " exists ");
                         // Watchers are made only when the path is reachable as a directory from
                         // this machine.
                         if (Directory.Exists(NASAppSettings.NAS_NFAFILTER_CONFIG_PATH))
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Directory exists ");
                            CTC = 0;
                            DNC = (int)(NASEnumWatchFlag.IsCreated | NASEnumWatchFlag.IsDeleted | NASEnumWatchFlag.IsRenamed);
                            FNC = (int)(NASEnumWatchFlag.IsCreated | NASEnumWatchFlag.IsDeleted | NASEnumWatchFlag.IsRenamed);
                            SEC = (int)NASEnumWatchFlag.IsModified;
                            WRC = (int)NASEnumWatchFlag.IsModified;

                            if (CTC > 0)
                            {
                                // Each watcher gets one NotifyFilters value with its own flag
                                // mask, and every one pushes into the same event queue.
                                PELNETOFileWatcher lobjWatcherData = new PELNETOFileWatcher(mWatcherThreadRecord.IsIncludeSubfolder, NotifyFilters.CreationTime, NASAppSettings.NAS_NFAFILTER_CONFIG_PATH, mudoFileSystemWatcherEventsList, ludoInternalBufferSize, CTC);
                                lobjWatcherObjects.Add(lobjWatcherData);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Added watcher for Creation Time ");
                       }

                            if (DNC > 0)
                            {
                                PELNETOFileWatcher lobjWatcherData = new PELNETOFileWatcher(mWatcherThreadRecord.IsIncludeSubfolder, NotifyFilters.DirectoryName, NASAppSettings.NAS_NFAFILTER_CONFIG_PATH, mudoFileSystemWatcherEventsList, ludoInternalBufferSize, DNC);
                                lobjWatcherObjects.Add(lobjWatcherData);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Added watcher for Directory Name ");
                      }

                            if (FNC > 0)
                            {
                                PELNETOFileWatcher lobjWatcherData = new PELNETOFileWatcher(mWatcherThreadRecord.IsIncludeSubfolder, NotifyFilters.FileName, NASAppSettings.NAS_NFAFILTER_CONFIG_PATH, mudoFileSystemWatcherEventsList, ludoInternalBufferSize, FNC);
                                lobjWatcherObjects.Add(lobjWatcherData);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Added watcher for File Name ");
                        }
                            
                            if (SEC > 0)
                            {
                                PELNETOFileWatcher lobjWatcherData = new PELNETOFileWatcher(mWatcherThreadRecord.IsIncludeSubfolder, NotifyFilters.Security, NASAppSettings.NAS_NFAFILTER_CONFIG_PATH, mudoFileSystemWatcherEventsList, ludoInternalBufferSize, SEC);
                                lobjWatcherObjects.Add(lobjWatcherData);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Added watcher for Security ");
                        }
                            
                            if (WRC > 0)
                            {
                                PELNETOFileWatcher lobjWatcherData = new PELNETOFileWatcher(mWatcherThreadRecord.IsIncludeSubfolder, NotifyFilters.LastWrite, NASAppSettings.NAS_NFAFILTER_CONFIG_PATH, mudoFileSystemWatcherEventsList, ludoInternalBufferSize, WRC);
                                lobjWatcherObjects.Add(lobjWatcherData);
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Added watcher for Last Write ");
                            }

                            
                            // Assigned after each matching element while the list keeps growing
                            // through the call, so the record ends up holding every watcher made
                            // in it.
                            mWatcherThreadRecord.WatcherObjects = lobjWatcherObjects;
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Successfully added the watcher for path: " + NASAppSettings.NAS_NFAFILTER_CONFIG_PATH);

                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Checking data in CFSIDPathDictionary");
                            bool foundIpAddress = false;

                            // Finds the first configured filer whose IP address, or else machine
                            // name, occurs anywhere in the path, ignoring case and surrounding
                            // spaces, and records its id with that string.
                            foreach (BLPNASFilerHelper.NASSettings ludoSettings in NASFilerService.arrCFSSettings)
                            {
                                if (NASAppSettings.NAS_NFAFILTER_CONFIG_PATH.ToUpper().IndexOf(ludoSettings.mstrIPAddress.ToUpper().Trim()) >= 0)
                                {
                                    // When the id is already present, the loop goes on to the next
                                    // settings entry instead of stopping.
                                    if (!mCFSIDPathDictionary.ContainsKey(ludoSettings.mintFilerSystemId))
                                    {
                                        mCFSIDPathDictionary.Add(ludoSettings.mintFilerSystemId, ludoSettings.mstrIPAddress);
                                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : FilerSystemId: " + ludoSettings.mintFilerSystemId + " IPAddress " + ludoSettings.mstrIPAddress);
                                        foundIpAddress = true;
                                        break;
                                    }
                                }
                                else if (NASAppSettings.NAS_NFAFILTER_CONFIG_PATH.ToUpper().IndexOf(ludoSettings.mstrMachineName.ToUpper().Trim()) >= 0)
                                {
                                    if (!mCFSIDPathDictionary.ContainsKey(ludoSettings.mintFilerSystemId))
                                    {
                                        mCFSIDPathDictionary.Add(ludoSettings.mintFilerSystemId, ludoSettings.mstrMachineName);
                                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : FilerSystemId: " + ludoSettings.mintFilerSystemId + " MachineName " + ludoSettings.mstrMachineName);
                                        foundIpAddress = true;
                                        break;
                                    }
                                }
                            }
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Completed Checking data in CFSIDPathDictionary");

                            // This also reports not found when the matching id was recorded
                            // earlier, such as for a second element on the same filer or after a
                            // restart.
                            if (!foundIpAddress)
                            {
                                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : machinename and IpAddress not found in path : " + NASAppSettings.NAS_NFAFILTER_CONFIG_PATH);
                            }
}
                         else
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Failed to add the watcher for path: " + NASAppSettings.NAS_NFAFILTER_CONFIG_PATH);
                        }

                    }
                    else
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher :SharePath is invalid. Path value :" + strSharePath);
                    }

                    //goto to next node in xml file.
                    objElement = (XmlElement)objElement.NextSibling;
                    #endregion
                }

            }
            catch (Exception e)
            {
                // An exception reaching here skips every element not yet handled and is written to
                // the Windows event log as well as the trace log.
                EventLog.WriteEntry("CFSAudit :: ReadFilterAndAddWatcher", "Error while adding audit watcher Exception: " + e.Message, EventLogEntryType.Error, 4071);
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Error in the method. Error: " + e.Message);

            }
            finally
            {
                objDoc = null;
            }
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ReadFilterAndAddWatcher : Exit from the method.");
        }



        /// <summary>
        /// get the watched records. Synchronized with CreateNewFilerDataFile, so Stop's rollover
        /// waits until the records being drained are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void GetWatcherEvent()
        {
            // Holds the previous record only within this call, so the first record of each drain
            // is never treated as a repeat.
            TELLENORWatcherRecord lastWatcherRecord = null;

            try
            {
                // Keeps popping until the queue is empty, including records the watchers add while
                // the drain is running.
                while (mudoFileSystemWatcherEventsList.Count > 0 )
                {
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Watcher event list count: " + mudoFileSystemWatcherEventsList.Count);

                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Read from system watcher ");
                    TELLENORWatcherRecord objWatcherRecord = (TELLENORWatcherRecord)mudoFileSystemWatcherEventsList.Pop();

                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Check with previous record ");
                    // A record matching the one just before it by change, details, path and whole
                    // second is not written.
                    if (!SameAsPreviousRecord(lastWatcherRecord, objWatcherRecord))
                    {
                        // If WriteToDB returns null, WriteLine writes an empty line.
                        mswFilerDataWriter.WriteLine(WriteToDB(objWatcherRecord));
                    }

                    // Needed because writers opened by CreateNewFilerDataFile do not have
                    // AutoFlush set.
                    mswFilerDataWriter.Flush();
                    // Skipped repeats count too, so the threshold is in records drained, not lines
                    // written.
                    iFilerRecordCount++;

                    // Rolls over when the count reaches the threshold or more than 59 seconds have
                    // passed since the last rollover. Example: with a threshold of 500, the 500th
                    // record drained rolls the file.
                    if (iFilerRecordCount >= NASAppSettings.NAS_THRESHOLD_FOR_WATCHER_PROCESS || IsTimeup(mudoTimeToCompare))
                    {
                        try
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Creating a new dat file.");
                            // CreateNewFilerDataFile locks this same instance, and the lock is
                            // reentrant, so this nested call does not block.
                            CreateNewFilerDataFile();
						}
                        catch (Exception e)
						{
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Error occured while creating a new dat file. Error : " + e.Message);
						}

						// Reset even when the rollover failed, so a failed rollover is tried again
						// only after another threshold of records or another minute.
						iFilerRecordCount = 0;
                        mudoTimeToCompare = System.DateTime.Now;

                        try
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Updating Watcher HeartBeat file.");
                            // Touching the access time is the heartbeat that
                            // CheckWatcherDataAndRestartWatcher reads; only rollovers inside this
                            // loop do it.
                            System.IO.File.SetLastAccessTime(lstrParentFolder + "\\HeartBeat\\" + mudoMachinename + "\\WatHeartBeat.dat", System.DateTime.Now);
                        }
                        catch (Exception e)
                        {
                            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Error occured while updating Watcher HeartBeat file.  Error : " + e.Message);
                        }
                    }

                    lastWatcherRecord = objWatcherRecord;
                }
                // Idle rollover: with nothing queued, a file older than a minute is still rotated,
                // so files keep rotating while no events arrive. This path does not touch the
                // heartbeat.
                if (mudoFileSystemWatcherEventsList.Count <= 0 && IsTimeup(mudoTimeToCompare))
                {
                    try
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent IsTimeup() : Creating a new dat file.");
                    CreateNewFilerDataFile();
                }
                catch (Exception e)
                {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent IsTimeup() : Error occured while creating a new dat file. Error :" + e.Message);
                }

				iFilerRecordCount = 0;
                mudoTimeToCompare = System.DateTime.Now;

                
                }
            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: GetWatcherEvent : Error in the method. Error: " + e.Message);
            }
        }

        /// <summary>
        /// Compares elapsed TotalSeconds with 59, so exactly 59.0 seconds gives false and 59.5
        /// gives true. A pudoTime in the future gives a negative span and false.
        /// </summary>
        private bool IsTimeup(DateTime pudoTime)
        {
            bool lblnTimeUp = false;
            TimeSpan ldtsElapsed = System.DateTime.Now.Subtract(pudoTime);
            if (ldtsElapsed.TotalSeconds > 59)
            {
                return true;
            }
            return lblnTimeUp;
        }

        /// <summary>
        /// Opens a new stamped data file in the same WatcherData folder and closes the previous
        /// writer. It is called from GetWatcherEvent on rollover and from Stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CreateNewFilerDataFile()
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CreateNewFilerDataFile : Enter the method.");
            string str = string.Empty;
            AppSettingsReader asr = new AppSettingsReader();

            try
            {
                // The new writer opens before the old one is closed. If opening fails, the old
                // writer stays open and later records go on into the current file.
                StreamWriter lswOldFilerDataWriter = mswFilerDataWriter;
                // Relies on lstrParentFolder, set in the constructor and again on each heartbeat
                // check.
                strFilerDataFilePath = lstrParentFolder + "\\FilerData\\" + mudoMachinename + "\\WatcherData\\Wat" + ToDateTimeString(DateTime.Now) + ".dat";

                // If the constructor left the writer null, the new writer is already in place when
                // closing the null old one throws, so the rollover still leaves a working writer
                // and only logs the error.
                mswFilerDataWriter = new StreamWriter(strFilerDataFilePath, true);
                lswOldFilerDataWriter.Close();
                lswOldFilerDataWriter.Dispose();

            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CreateNewFilerDataFile : Error in the method. Error: " + e.Message);
            }
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: CreateNewFilerDataFile : Exit the method.");
        }

        /// <summary>
        /// build the data line for the watched record.
        /// </summary>
        /// <param name="ludoWatcherRecord"></param>
        private string WriteToDB(TELLENORWatcherRecord ludoWatcherRecord)
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Enter into the method.");
            // The operation name comes from the base class and feeds both the operation field and,
            // through GetOperationId, the operation id field.
            string operation = base.GetOperation(ludoWatcherRecord);
            
            StringBuilder objString = new StringBuilder("");
            BLPNASFilerHelper.NASSettings objCFSSettings = null;
            string[] sharePaths;
            string machineName = string.Empty;
            int CFSId = 0;

            try
            {
                string pstrFullPath = ludoWatcherRecord.FullPath;
                // The host is index 2 of the UNC path, as in ReadFilterAndAddWatcher. A path with
                // fewer than three parts throws here, and the exception passes up to
                // GetWatcherEvent, which logs it and ends that drain.
                sharePaths = pstrFullPath.Split('\\');
                machineName = sharePaths[2].ToLower();

                // Values are the strings recorded by ReadFilterAndAddWatcher, compared ignoring
                // case; an entry whose key is 0 counts below as no match.
                foreach (KeyValuePair<int, string> kvp in mCFSIDPathDictionary)
                {
                    // The filer whose IP address or machine name is the host gives the one id.
                    if (kvp.Value.ToLower() == machineName.ToLower().Trim())
                    {
                        objString.Append(FIELDTERMINATOR);
                        objString.Append(kvp.Key);
                        CFSId = kvp.Key;
                        break;
                    }
                }

                if (CFSId == 0)
                {
                    // A host that no entry names, such as the filer's name where its entry holds its
                    // address, is still this watcher's filer: only its shares are watched here.
                    objString.Append(FIELDTERMINATOR);
                    objString.Append(mudoCFSSettings.mintFilerSystemId);
                    CFSId = mudoCFSSettings.mintFilerSystemId;
                }

                // Gets the full settings for the chosen id, for the filer type check and the share
                // map used below.
                foreach (BLPNASFilerHelper.NASSettings ludoSettings in NASFilerService.arrCFSSettings)
                {
                    if (ludoSettings.mintFilerSystemId == CFSId)
                    {
                        objCFSSettings = ludoSettings;
                        break;
                    }
                }

                objString.Append(FIELDTERMINATOR);
                // Only VFILER filers whose host has a stored difference get their time shifted.
                if (objCFSSettings.menmType == NASEnumCFSType.VFILER && mudoMatchTimeDifference.Contains(machineName))
                {
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Calculating time difference for DateTime : " + ludoWatcherRecord.DateTime);
                    mdtsDifferenceInTime = (TimeSpan)mudoMatchTimeDifference[machineName];
                    // Subtracting local minus remote moves the time onto the remote clock: with a
                    // three-minute difference, 10:03:30 becomes 10:00:30. This changes the record
                    // itself, which GetWatcherEvent then keeps as the previous record, so the next
                    // repeat check compares against the shifted time.
                    ludoWatcherRecord.DateTime = ludoWatcherRecord.DateTime.Add(-mdtsDifferenceInTime);
                    udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Calculated new DateTime : " + ludoWatcherRecord.DateTime);
                }
                // The format has 24-hour HH together with the tt designator, so an afternoon time
                // reads like 14:05:09 PM. ToUniversalTime converts according to the value's Kind.
                objString.Append(ludoWatcherRecord.DateTime.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss tt"));

                objString.Append(FIELDTERMINATOR);
                objString.Append(operation);

                objString.Append(FIELDTERMINATOR);
                objString.Append(base.GetOperationId(operation).ToString());

                objString.Append(FIELDTERMINATOR);
                // For VOLUME filers this is the UNC path unchanged; otherwise the share part is
                // mapped by ConvertToPhysicalPath.
                objString.Append(ConvertToPhysicalPath(ludoWatcherRecord.FullPath, objCFSSettings));

                objString.Append(FIELDTERMINATOR);
                objString.Append(ludoWatcherRecord.NewFileName);

                objString.Append(FIELDTERMINATOR);
                // The received path is written as well, so a line carries both the converted and
                // the original path.
                objString.Append(ludoWatcherRecord.FullPath);


                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Data written to watcher dat file :  " + objString.ToString());

                // Resulting shape: |id|UTC time|operation|operation id|physical path|new name|UNC
                // path, for example |7|...|\vol\vol1\dir\a.txt|...|\\filer1\vol1\dir\a.txt.
                return objString.ToString();

            }
            catch (SqlException e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Error in the method. Error: " + e.Message);
                // On SqlException the result is null, which GetWatcherEvent writes as an empty
                // line.
                return null;
            }
            finally
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: WriteToDB : Exit the method.");
            }
        }

        /// <summary>
        /// function used to convert unc path to physical path
        /// </summary>
        /// <param name="pstrUncPath"></param>
        /// <returns></returns>
        private string ConvertToPhysicalPath(string pstrUncPath, BLPNASFilerHelper.NASSettings ludoNASSettings)
        {
            // Turns \\host\share\rest into \mapped-share\rest, using the filer's share dictionary.
            // Example: \\filer1\vol1\dir\a.txt with vol1 mapped to /vol/vol1 becomes
            // \vol\vol1\dir\a.txt.
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Enter into the method.");

            // A dash or an empty path is passed through as it is.
            if (pstrUncPath == "-" || pstrUncPath == string.Empty)
            {
                return pstrUncPath;
            }

            string lstrPhysicalPath = string.Empty;
            string lstrShare = string.Empty;

            // VOLUME filers keep the UNC path unchanged.
            if (ludoNASSettings.menmType == NASEnumCFSType.VOLUME)
            {
                return pstrUncPath;
            }

            try
            {
                // The IP address is tried first, and the machine name only when the address is
                // absent. Every occurrence of the double backslash plus host is removed, not just
                // the first.
                if (pstrUncPath.ToLower().IndexOf(ludoNASSettings.mstrIPAddress.ToLower().Trim()) >= 0)
                {
                    // The host is removed whatever its letter case, as the search that decides the
                    // branch ignores it, so index 1 below is the share.
                    pstrUncPath = Regex.Replace(pstrUncPath, Regex.Escape("\\\\" + ludoNASSettings.mstrIPAddress), "", RegexOptions.IgnoreCase);
                }
                else if (pstrUncPath.ToLower().IndexOf(ludoNASSettings.mstrMachineName.ToLower().Trim()) >= 0)
                {
                    pstrUncPath = Regex.Replace(pstrUncPath, Regex.Escape("\\\\" + ludoNASSettings.mstrMachineName), "", RegexOptions.IgnoreCase);
                }

                // After the host is cut, \vol1\dir\a.txt splits into empty, vol1, dir and a.txt,
                // so index 1 is the share. If neither name was found, the path still starts with
                // two backslashes, index 1 is empty, and the result keeps the host as its first
                // segment, as in \filer2\s\f.
                string[] lstrShares = pstrUncPath.Split('\\');
                lstrShare = lstrShares[1].ToLower();
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Sharename : " + lstrShare);

                // Keys must be lower case to match, since the share name was lowercased; an
                // unmapped share keeps its lowercased name.
                if(ludoNASSettings.mNASSharedPathDictionary.ContainsKey(lstrShare))
                {
                    lstrShare = ludoNASSettings.mNASSharedPathDictionary[lstrShare];
                }
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Sharename (data from dictionary) : " + lstrShare);

                // Index 0 is the blank before the share, and blanks are skipped by the join, so
                // the result starts with a single backslash.
                lstrShares[0] = string.Empty;
                lstrShares[1] = string.Empty;
                lstrShares[1] = lstrShare;

                foreach (string str in lstrShares)
                {
                    if (str != string.Empty)
                    {
                        lstrPhysicalPath = lstrPhysicalPath + "\\" + str;
                    }
                }
                //Replacing multiple backward slash
                lstrPhysicalPath = lstrPhysicalPath.Replace("/", @"\").Replace(@"\\", @"\");
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Physical path : " + lstrPhysicalPath);

            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Error in the method. Error: " + e.Message);
            }

            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: ConvertToPhysicalPath : Exit from the method.");
            // After an exception the partly built path, often empty, is returned instead of the
            // input.
            return lstrPhysicalPath;
        }


        /// <summary>
        /// Disposes the watchers but keeps the list. A second call, such as Stop after
        /// RestartWatcher, disposes the same objects again, so PELNETOFileWatcher.Dispose must tolerate
        /// repeat calls.
        /// </summary>
        private void DeleteWatchingPaths()
        {
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: DeleteWatchingPaths : Enter into the method.");
            try
            {
                // WatcherObjects is still null before the first ReadFilterAndAddWatcher has stored
                // a list.
                if (mWatcherThreadRecord.WatcherObjects == null)
                {
                    return;
                }
                // If one Dispose throws, the remaining watchers in the list are not reached and
                // the error is only logged.
                foreach (PELNETOFileWatcher lobjWatcher in mWatcherThreadRecord.WatcherObjects)
                {
                    lobjWatcher.Dispose();

                }

            }
            catch (Exception e)
            {
                udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: DeleteWatchingPaths : Error in the method. Error:" + e.Message);
            }
            udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: DeleteWatchingPaths : Exit from the method.");
        }

        /// <summary>
        /// Treats two records as the same event when change, change details and full path are equal
        /// and their times match to the whole second.
        /// </summary>
        private bool SameAsPreviousRecord(TELLENORWatcherRecord ludoPreviousWatcherRecord, TELLENORWatcherRecord ludoWatcherRecord)
        {
            // Null on either side counts as different, which is the case for the first record of
            // every drain.
            if (ludoPreviousWatcherRecord == null || ludoWatcherRecord == null)
                return false;
            // Any exception here, such as from a null ChangeDetails, is swallowed and the records
            // count as different.
            try
            {
                if (ludoPreviousWatcherRecord.Change.CompareTo(ludoWatcherRecord.Change) == 0
                    && ludoPreviousWatcherRecord.ChangeDetails.CompareTo(ludoWatcherRecord.ChangeDetails) == 0
                    && ludoPreviousWatcherRecord.FullPath.CompareTo(ludoWatcherRecord.FullPath) == 0)
                {
                    DateTime dtpreviousTime = ludoPreviousWatcherRecord.DateTime;
                    // Comparing formatted strings drops fractions: 10:00:00.1 and 10:00:00.9
                    // match, while 10:00:00.9 and 10:00:01.1 do not, though they are closer
                    // together.
                    if (dtpreviousTime.ToString("MM/dd/yyyy HH:mm:ss").CompareTo(ludoWatcherRecord.DateTime.ToString("MM/dd/yyyy HH:mm:ss")) == 0)
                    {
                        udoAuditTraceLog.WriteLine(NASAppSettings.NAS_LOG_FOR_WATCHER, "CFSAudit :: SameAsPreviousEvent : For file name: " + ludoWatcherRecord.FullPath
                            + "and generated time: " + ludoWatcherRecord.DateTime.ToString("MM/dd/yyyy HH:mm:ss")
                            + "this watcher record  is same as previous record.");
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        #region Overidden methods from baseclass
        /// <summary>
        /// Formats with DATETIMESTAMP; used for the data file names.
        /// </summary>
        public string ToDateTimeString(DateTime srcDateTime)
        {
            return srcDateTime.ToString(DATETIMESTAMP);
        }

        /// <summary>
        /// Base-class hook with no work to do here.
        /// </summary>
        public override void CreateArchive()
        {

        }
        /// <summary>
        /// Accepts every entry passed to it.
        /// </summary>
        public override bool EventLogEntryProcessingInquirer(TELLENOREventLogEntry eventLogEntryToProcess)
        {
            return true;
        }
        /// <summary>
        /// Reports alive whatever the state of the loop in Start.
        /// </summary>
        public override bool IsAlive
        {
            get { return true; }
        }
        /// <summary>
        /// Base-class hook with no work to do here.
        /// </summary>
        public override void Resurrect()
        {

        }
        /// <summary>
        /// Base-class hook with no work to do here; the auditing runs through the parameterless
        /// Start.
        /// </summary>
        public override void StartAudit(object startAuditData)
        {

        }




        #endregion




        #endregion

    }
}
