using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using LannoVia;
using BrisaZa;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using BLPSP;
using BLPConfig;
using System.IO;
using BLPFileManagement;
using BLPFP;
namespace Welvatec.LTAuditor.LogSender
{
    /// <summary>
    /// Owns the forwarding subsystems for one run of the service. Start picks one subsystem from
    /// the settings, and Stop saves the settings and shuts down whatever Start or a settings reload
    /// created.
    /// </summary>
    internal class PELNETOLaunchSubsys
    {
        /// <summary>
        /// Holds the subsystems of the current run: only BLBSP objects when FlagType is "L" and
        /// only BLBFP objects otherwise. StopSubsystems casts every element to the type of the
        /// first and empties the list, so a reload that changes FlagType never mixes the two.
        /// </summary>
        readonly ArrayList marrSubsystems = new ArrayList();
        PELNETOHelper objdb = new PELNETOHelper();
        private string mstrAsmPath;
        private string mstrConfigPath;
        private string mstrParentFolderPath;
        private string mstrLogMsg;
        PELNETOEventLogManager mudoEventLogManager;
        TELLENORLogSend mudoLogSend;
        string mstrConfigFileName = "";
        FileSystemWatcher mConfigFileWatcher;
        /// <summary>
        /// Starts at construction time, so ReadConfigSettings ignores change events during the
        /// first 5 seconds after the object is created.
        /// </summary>
        DateTime mudoConfigChanged = DateTime.Now;
        PELNETOFileManager mudoFileManager;
        BLBFP mudoFP;

        public string AsmPath
        {
            set
            {
                mstrAsmPath = value;
                // Keeps everything before the last directory separator, e.g. "C:\\Svc\\LogSender.exe" gives
                // "C:\\Svc" and a config path of "C:\\Svc\\Config\\". A value with no separator
                // makes LastIndexOf return -1, and Substring then throws.
                mstrParentFolderPath = mstrAsmPath.Substring(0, mstrAsmPath.LastIndexOf(Path.DirectorySeparatorChar));
                mstrConfigPath = mstrParentFolderPath + "\\Config\\";
            }
        }
        /// <summary>
        /// Reads the configuration data and starts the audit subsystem based on it.
        /// </summary>
        public void Start()
        {
            SRVLog.Log("PELNETOLaunchSubsys::Start: Entering the method", TraceLevel.Verbose);
            LannoVia.PELNETOThreadSafeLinkList objList = new LannoVia.PELNETOThreadSafeLinkList();
            AutoResetEvent objevtProducerEvent = new AutoResetEvent(false);

            mudoLogSend = objdb.ReadXMLFile(mstrConfigPath);

            if (mudoLogSend != null)
            {

                // "L" reads a system event log named by LogToRead, and "F" reads a folder of log
                // files at that path. Any other value starts nothing.
                if (mudoLogSend.FlagType == "L")
                {
                    try
                    {
                        // Blocks the calling thread until the source exists, retrying every 30
                        // seconds with no limit. If SourceExists throws, the error is logged and
                        // startup still continues.
                        while (!EventLog.SourceExists(mudoLogSend.LogToRead, "."))
                        {
                            PELNETOEventLogStatusWriter.WriteEntry("LogSender LogSender", "The eventlog " + mudoLogSend.LogToRead + " doesnot exists. Will trying reading after 30 sec. ", EventLogEntryType.Error, 5050);
                            Thread.Sleep(30000);
                        }
                    }
                    catch (Exception ex)
                    {
                        PELNETOEventLogStatusWriter.WriteEntry("LogSender LogSender", "Error occurred while trying to read eventlog. Exception :  " + ex.Message, EventLogEntryType.Error, 5052);
                    }

                    // The event log subsystem is created and started even when the wait above
                    // ended with an exception.
                    mudoEventLogManager = new PELNETOEventLogManager();
                    SRVLog.Log("PELNETOLaunchSubsys::Start: file details" + mudoLogSend.LogToRead + "  " + mudoLogSend.ServerIP, TraceLevel.Verbose);
                    //Start the auditing subsystems
                    BLBSP objSPSubSystem = new BLBSP();
                    marrSubsystems.Add(objSPSubSystem);
                    objSPSubSystem.StartAudit(mudoEventLogManager, mudoLogSend);
                }
                else if (mudoLogSend.FlagType == "F")
                {
                    try
                    {
                        // A missing folder is only traced and no subsystem is started, so nothing
                        // is forwarded until the service is restarted.
                        if (Directory.Exists(mudoLogSend.LogToRead))
                        {
                            mudoFileManager = new PELNETOFileManager(mudoLogSend);
                            mudoFP = new BLBFP();
                            marrSubsystems.Add(mudoFP);
                            mudoFP.StartAudit(mudoFileManager, mudoLogSend);
                        }
                        else
                        {
                            SRVLog.Log("PELNETOLaunchSubsys::Start: Path does not exists. Folder path :" + mudoLogSend.LogToRead, TraceLevel.Verbose);
                        }
                    }
                    catch (Exception ex)
                    {
                        PELNETOEventLogStatusWriter.WriteEntry("LogSender LogSender", "Error occurred while trying to read folder path. Exception :  " + ex.Message, EventLogEntryType.Error, 5052);
                    }
                }
            }
            else
                SRVLog.Log("PELNETOLaunchSubsys::Start: unable to read the settings file" + mstrParentFolderPath, TraceLevel.Verbose);
        }

        /// <summary>
        /// This method saves the settings and stops the auditing subsystems and managers.
        /// </summary>
        public void Stop()
        {
            SRVLog.Log("PELNETOLaunchSubsys::Stop: Entering the method", TraceLevel.Verbose);
            // The watcher is stopped first so that a settings change during shutdown cannot call
            // Stop again.
            StopConfigFolderFileWatcher();
            PELNETOEventLogStatusWriter.WriteEntry("LogSender", "LogSender Auditing Service Stopping", EventLogEntryType.Information, 4001);
            // Saves the settings that are currently held in memory, which may be null if Start
            // failed to read the file.
            objdb.WritetoXMLFile(mstrConfigPath, mudoLogSend);
            StopSubsystems();

            SRVLog.Log("PELNETOLaunchSubsys::Stop: The event log manager will be stopped", TraceLevel.Verbose);
            if (mudoEventLogManager != null)
            {
                // If mudoLogSend is null this line throws. It only runs when an event log manager
                // was created.
                mudoEventLogManager.ResetThreshold(mudoLogSend.LogToRead);
                mudoEventLogManager.Dispose();
            }
            SRVLog.Log("PELNETOLaunchSubsys::Stop: The event log manager has stopped", TraceLevel.Verbose);

            SRVLog.Log("PELNETOLaunchSubsys::Stop: The File manager will be stopped", TraceLevel.Verbose);

            if (mudoFileManager != null)
            {
                mudoFileManager.StopSendingEventsToConsumers();
            }
            SRVLog.Log("PELNETOLaunchSubsys::Stop: The File manager has stopped", TraceLevel.Verbose);

            PELNETOEventLogStatusWriter.WriteEntry("LogSender", "LogSender Auditing Service Stopped", EventLogEntryType.Information, 4002);
        }

        /// <summary>
        /// Stops the processing of the subsystems. This method is called during the stopping of the service.
        /// </summary>		
        private void StopSubsystems()
        {
            SRVLog.Log("PELNETOLaunchSubsys::StopSubsystems: Entering the method", TraceLevel.Verbose);
            // The list is readonly and created at construction, so this check never finds it null.
            // An empty list just makes both loops run zero times.
            if (marrSubsystems == null)
            {
                SRVLog.Log("PELNETOLaunchSubsys::StopSubsystems: There are no subsystems to stop. Exiting the method", TraceLevel.Verbose);
                return;
            }
            // Collects stop failures for this call only. It is not read anywhere in this class.
            mstrLogMsg = "";

            try
            {
                int intCount = marrSubsystems.Count;
                // The type is taken from the subsystems themselves: a reload has already read the
                // settings of the next run when it stops this one.
                if (intCount > 0 && marrSubsystems[0] is BLBSP)
                {

                    foreach (BLBSP objSP in marrSubsystems)
                    {
                        objSP.StopAudit();
                    }
                }
                else
                {

                    foreach (BLBFP ObjFP in marrSubsystems)
                    {
                        ObjFP.StopAudit();
                    }
                }
            }
            catch (Exception ex)
            {
                SRVLog.Log("PELNETOLaunchSubsys::StopSubsystems: Error while trying to stop the auditing subsystems. Exception: "
                    + ex.ToString(), TraceLevel.Error);
                // The first stop failure ends the loop, so the subsystems after it are not
                // stopped.
                mstrLogMsg += "\nStop():Failed. Reason: " + ex.Message;
            }
            // The stopped subsystems leave the list, so the next Stop does not stop them again.
            marrSubsystems.Clear();
        }

        private bool IsSetConfigWatcher()
        {
            SRVLog.Log("PELNETOLaunchSubsys::IsSetConfigWatcher: Entering the method", TraceLevel.Verbose);
            bool blnRetVal = false;
            // mstrConfigPath already ends with a backslash, so this name contains a doubled
            // separator.
            mstrConfigFileName = mstrConfigPath + "\\SyslogSenderConfigDetails.xml";
            try
            {
                if (Directory.Exists(mstrConfigPath))
                {

                    mudoLogSend = objdb.ReadXMLFile(mstrConfigPath);

                    mConfigFileWatcher = new FileSystemWatcher(mstrConfigPath, "SyslogSenderConfigDetails.xml");
                    mConfigFileWatcher.NotifyFilter =
                        NotifyFilters.LastWrite | NotifyFilters.FileName;
                    // Events are enabled before the Changed handler is attached, so a change made
                    // between these two lines is missed.
                    mConfigFileWatcher.EnableRaisingEvents = true;
                    mConfigFileWatcher.Changed += new FileSystemEventHandler(ReadConfigSettings);
                    blnRetVal = true;
                    SRVLog.Log("PELNETOLaunchSubsys::IsSetConfigWatcher: Setting watcher on rule setting file. Rule setting file path : " + mstrConfigPath + "\\SyslogSenderConfigDetails.xml", TraceLevel.Verbose);
                }
                else
                {
                    SRVLog.Log("PELNETOLaunchSubsys::IsSetConfigWatcher: Path does not exists. Rules setting file path :" + mstrConfigPath, TraceLevel.Verbose);
                    mstrLogMsg = "Path Not Found";
                    blnRetVal = false;
                }
            }
            catch (Exception objEX)
            {
                SRVLog.Log("PELNETOLaunchSubsys::IsSetConfigWatcher: Error occured. Exception : " + objEX.Message, TraceLevel.Verbose);
                mstrLogMsg = objEX.Message;
                blnRetVal = false;
            }
            SRVLog.Log("PELNETOLaunchSubsys::IsSetConfigWatcher: Exiting the method. Return Value : " + blnRetVal, TraceLevel.Verbose);
            return blnRetVal;
        }

        /// <summary>
        /// This method is used to load the rules setting in the memory once the rules setting file is changed.
        /// </summary>
        /// <param name="sender">Sender File Watcher object</param>
        /// <param name="e">Arguments</param>
        private void ReadConfigSettings(object sender, FileSystemEventArgs e)
        {
            SRVLog.Log("PELNETOLaunchSubsys::ReadConfigSettings: Entering the method", TraceLevel.Verbose);
            // Debounces the watcher, because one save can raise several Changed events. Events
            // within 5 seconds of the last reload are ignored.
            if (DateTime.Now.Subtract(mudoConfigChanged).TotalSeconds > 5)
            {
                TELLENORLogSend udoLogSend = objdb.ReadXMLFile(mstrConfigPath);
                // A file read while it is written, or an invalid one, gives null: the running
                // subsystems and settings stay until the next change.
                if (udoLogSend == null)
                {
                    SRVLog.Log("PELNETOLaunchSubsys::ReadConfigSettings: unable to read the settings file" + mstrConfigPath, TraceLevel.Verbose);
                    return;
                }
                mudoLogSend = udoLogSend;
                // Stop also disposes the watcher: it is set again (reading the settings Stop has
                // just written), so later file changes are picked up too.
                Stop();
                IsSetConfigWatcher();
                // Folder mode (any FlagType but "L") starts again as Start picks it.
                if (mudoLogSend == null || mudoLogSend.FlagType != "L")
                {
                    Start();
                }
                else
                {
                    mudoEventLogManager = new PELNETOEventLogManager();
                    SRVLog.Log("PELNETOLaunchSubsys::Start: file details" + mudoLogSend.LogToRead + "  " + mudoLogSend.ServerIP, TraceLevel.Verbose);

                    //open spy
                    BLBSP objSPSubSystem = new BLBSP();
                    marrSubsystems.Add(objSPSubSystem);
                    objSPSubSystem.StartAudit(mudoEventLogManager, mudoLogSend);
                }
                mudoConfigChanged = DateTime.Now;
            }
            SRVLog.Log("PELNETOLaunchSubsys::ReadConfigSettings: Exiting the method.", TraceLevel.Verbose);
        }

        private void StopConfigFolderFileWatcher()
        {
            if (mConfigFileWatcher != null)
            {
                SRVLog.Log("PELNETOLaunchSubsys::StopConfigFolderFileWatcher: Will stop the file watcher", TraceLevel.Verbose);
                try
                {
                    mConfigFileWatcher.EnableRaisingEvents = false;
                    // Unsubscribing with a new delegate works because delegates that wrap the same
                    // method and target compare equal.
                    mConfigFileWatcher.Changed -= new FileSystemEventHandler(ReadConfigSettings);
                    mConfigFileWatcher.Dispose();
                    SRVLog.Log("PELNETOLaunchSubsys::StopConfigFolderFileWatcher: The file watcher has stopped", TraceLevel.Verbose);
                }
                catch (Exception ex)
                {
                    SRVLog.Log("PELNETOLaunchSubsys::StopConfigFolderFileWatcher: Error stopping the file watcher. Exception: "
                        + ex.ToString(), TraceLevel.Error);
                }
                finally
                {
                    // Cleared even when disposal fails, so a later Stop does not touch the old
                    // watcher again.
                    mConfigFileWatcher = null;
                }
            }
        }
    }
}
