/*
 * Runs a Windows service that, once its database answers, reads per-device settings from it and
 * starts auditing work for each device. Each device gets a CFSAudit watcher thread, and some also
 * get an event-log reader loaded by reflection: the first PowerShell entry whose class loads, and
 * each ONTAP entry. The start runs on a thread of its own; OnStop signals it, waits for it, and
 * then stops the readers, watchers, timers and file watcher that the start registered in the
 * instance fields and lists. Alongside run a 30-second timer that drives a BackgroundWorker for
 * bulk inserts one run at a time, an hourly heartbeat-file check, and a watcher on NASFilters.xml;
 * the last two launch a helper executable to restart the service. The static arrCFSSettings list
 * is shared by the start, both hash-table builders and the heartbeat check.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Reflection;

using WelneBex;
using Welvatec.LTAuditor.NASFiler.BLPNASLogger;
using LorlaZa;

namespace Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService
{
	/// <summary>
	/// One service instance whose fields hold what the start thread creates, so OnStop can reach
	/// it; single fields such as mCFSAudit and mThreadCFSAudit keep only the latest entry, while
	/// the ArrayLists keep all of them.
	/// </summary>
	public class NASFilerService : ServiceBase
	{
		#region- private member variables -

		/// <summary>
		/// Created in InitializeComponent and disposed in Dispose(true).
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Watcher engine created last in the start loop; every engine is also added to
		/// arrBLPCFSAudit, which is the list OnStop walks.
		/// </summary>
		private CFSAudit mCFSAudit;
        /// <summary>
        /// Helper of the latest bulk-insert run; ludoBulkInsert_DoWork replaces it on every run,
        /// and OnStop calls Stop on whichever one is held at that moment.
        /// </summary>
        private CFSHelper mCFSHelperAudit;
		
        private DateTime mdtPrvConfigTime = DateTime.Now;

        /// <summary>
        /// Thread of the latest watcher; each watcher thread is also kept in arrWatcherThreads.
        /// </summary>
        private Thread mThreadCFSAudit;
        private Thread mThreadCFSHelperAudit;

        /// <summary>
        /// Event-log readers the start tried to queue; OnStop calls Stop on each non-null one.
        /// </summary>
        private ArrayList arrBLPNAS = new ArrayList();
        private ArrayList arrBLPCFSAudit = new ArrayList();
        /// <summary>
        /// Filled in the same loop step as arrBLPCFSAudit, so the same index in both lists refers
        /// to the same settings entry.
        /// </summary>
        private ArrayList arrWatcherThreads = new ArrayList();

        /// <summary>
        /// Ticks every 30 seconds; its handler disables it while a bulk run is in progress, and the
        /// worker's completion turns it back on.
        /// </summary>
        private System.Timers.Timer ludoTimerToBulkInsert;
        public static bool bTraceLogActive = false;

        /// <summary>
        /// Machine name to device id, built once in AddBulkInsert and handed to every new
        /// CFSHelper.
        /// </summary>
        private Hashtable mhashDeviceID;

        /// <summary>
        /// A BackgroundWorker accepts only one run at a time, which is why the timer is paused
        /// around each run.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ludoBulkInsert;

        /// <summary>
        /// Runs the start begun in OnStart. OnStop sets mmreStopRequested, which ends the start's wait
        /// for the database, and then waits for this thread.
        /// </summary>
        private Thread mThreadStart;
        /// <summary>
        /// Manual reset, so once OnStop sets it, every later wait returns at once and the start's
        /// retry loop cannot go on.
        /// </summary>
        private ManualResetEvent mmreStopRequested = new ManualResetEvent(false);

        /// <summary>
        /// Set to 1 by the first change event of the filter file, which restarts the service.
        /// </summary>
        private int mintFilterRestartRequested = 0;
       
        /// <summary>
        /// Written to directly by this class and also registered with Trace.Listeners in the
        /// constructor.
        /// </summary>
        public NASTraceLog udoTraceListener;

        /// <summary>
        /// Folder of the executing assembly; CheckNetworkAndRestartService takes its parent to find
        /// the HeartBeat folder.
        /// </summary>
        private string lstrPathParent = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private string lstrParentFolder = string.Empty;

		/// <summary>
		/// Folder of the service executable; the start takes its parent to find
		/// Config\DBConfig.cfg.
		/// </summary>
		private string lstrPath = Application.StartupPath;
		private string lstrconfigFilePath = "";

		#endregion

		#region- constructor -

		/// <summary>
		/// The trace log is created here, before OnStart, so every later path, including failures
		/// on the start thread, has a log to write to.
		/// </summary>
		public NASFilerService()
		{
			InitializeComponent();

            this.udoTraceListener = new NASTraceLog("NAServiceLog.txt");
            // Registering it with Trace also sends Trace output from other code into the same log
            // until OnStop clears the listeners.
            Trace.Listeners.Add(this.udoTraceListener);
        }

		#endregion

		#region- static Main functions -

		/// <summary>
		/// Settings for every audited device, replaced by the database copy during the start; until
		/// then the list is empty, so the hash-table builders and the heartbeat check would find
		/// nothing in it.
		/// </summary>
		public static ArrayList arrCFSSettings = new ArrayList();

		
		/// <summary>
		/// Entry Point
		/// </summary>
        static void Main()
		{
			// ServiceBase.Run blocks while the service control manager runs the service and
			// returns after it has stopped.
			System.ServiceProcess.ServiceBase[] ServicesToRun;
			ServicesToRun = new System.ServiceProcess.ServiceBase[] { new NASFilerService() };			
			System.ServiceProcess.ServiceBase.Run(ServicesToRun);
		}

        private FileSystemWatcher mCFSDbConfigWatcher;
        /// <summary>
        /// Set by AddWatchToNASFilter only when the config folder exists; otherwise it stays null
        /// and RemoveWatchToNASFilter skips it.
        /// </summary>
        private FileSystemWatcher mNFAFilterWatcher;

		#endregion

		#region- private functions -
		/// <summary>
		/// The service control manager knows the service by this name, so it must match the
		/// installed service name.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.ServiceName = "LTA_NAS_Service";
		}

		#endregion

		#region- Overriden functions -

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed resources are released only on an explicit Dispose, not when called from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// function to start service
		/// </summary>
		protected override void OnStart(string[] args)
		{
			// The start runs on a thread of its own, so OnStart returns even while the database is
			// unreachable.
			this.mThreadStart = new Thread(delegate()
			{
			// Any exception not handled further in is caught at the end and logged; the thread
			// then ends, and whatever it had already started and registered keeps running.
			try				
			{
				this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Entered the method to start NAS Service");
				// Set before any reader DLL is loaded, because the loads below build their paths
				// from it.
				NASAppSettings.NAS_ASSEMBLY_PATH = Application.StartupPath;

				try
				{
					// Creating an event source needs administrative rights; a failure here is
					// logged and the start goes on.
					if (!EventLog.SourceExists("NASAUDITING"))
					{
					    EventLog.CreateEventSource("NASAUDITING", "NAS Auditing");
					    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : EventSource created for NASAUDITING.");
					}

					this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : will write data to eventlog : NAS Auditing");
				}
				catch (Exception ex)
				{
					EventLog.WriteEntry("NASFilerService :: OnStart", "Error while creating the Event Source - NAS Auditing: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
					this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error while creating the Event Source - NAS Auditing:Error:" + ex.Message);
				}

				// Drops the last segment of the startup folder and appends the config path; for
				// example, D:\Tool\Bin becomes D:\Tool\Config\DBConfig.cfg.
				this.lstrconfigFilePath = this.lstrPath.Substring(0,this.lstrPath.LastIndexOf(Path.DirectorySeparatorChar,this.lstrPath.Length - 1)) + "\\Config\\DBConfig.cfg";
				this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Reading file from path : " + lstrconfigFilePath);
				// When the file cannot be read, nothing is started: no device work, no filter
				// watcher, no hourly check and no bulk insert.
				if(BrateVio.BLBDBInfoConfig.ReadDBConfigFile(this.lstrconfigFilePath, false))
				{
                    #region - Check for DB connections

                    bool lboolisDBConnected = BrateVio.BLBDBInfoConfig.IsAbletoConnectToDB();
                    // Worked case: if the first two attempts fail and the third succeeds,
                    // lintCount ends at 3 after two 30-second waits, and the entry reports 3
                    // tries.
                    int lintCount = 1;
                    // The start waits here until the database answers, retrying every 30 seconds,
                    // or until OnStop ends it. lintCount is the number of attempts, counting the
                    // first one before the loop.
                    while (!lboolisDBConnected)
                    {
                        EventLog.WriteEntry("NASFilerService :: OnStart", "Error occurred in connecting to the database. Shall try connecting after 30 seconds.", EventLogEntryType.Error, 4700);
                        // WaitOne returns true only when OnStop has set the event; returning then
                        // ends the start before any watcher, timer or reader is created.
                        if (this.mmreStopRequested.WaitOne(30 * 1000))    //30 seconds
                        {
                            return;
                        }
                        lintCount++;
                        lboolisDBConnected = BrateVio.BLBDBInfoConfig.IsAbletoConnectToDB();
                    }
                    EventLog.WriteEntry("NASFilerService :: OnStart", "Connected to Database after " + lintCount + " tries.", EventLogEntryType.Information, 4700);

                    #endregion

                    // Replaces the shared static list; everything below, including the hourly
                    // check and both hash-table builders, reads this copy.
                    arrCFSSettings = BrateVio.BLBDBInfoConfig.GetCommonSettingsFromDB();

                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Common Settings read succesfully.");

                    // The filter watcher and the hourly check are set up before any device work,
                    // so they are in place even if every device fails to load.
                    this.AddWatchToNASFilter();
                    this.AddNetworkCheck();

					// Counts PowerShell readers started: only the first PowerShell entry whose
					// class loads gets a reader, and later PowerShell entries get only the watcher
					// thread below.
					int lintManagementCount = 0;
					Assembly asmblyObj;
					BaseEvtReader baseEvtReader;
                    // One exception log, shared by all loop steps, for failures in the per-device
                    // thread logging.
                    BetaLogging.DataExceptionLog udoExceptionLog = new BetaLogging.DataExceptionLog();

					// Each entry gets a type-specific reader first and then a watcher thread; a
					// continue in either reader branch also skips that entry's watcher.
					foreach(BLPNASFilerHelper.NASSettings objCFSSettings in arrCFSSettings)
					{
						#region- if PowerShell then start event log reader thread -
						if(objCFSSettings.menmType == WelneBex.NASEnumCFSType.cfsePowerShell)
						{
                            // The counter rises only after a class load succeeds, so when one
                            // PowerShell entry's DLL or class fails, the next PowerShell entry can
                            // still try.
                            if (lintManagementCount == 0)
							{
								#region- start auditing log thread -

								try
								{
									// Loads the DLL named in the settings from the service folder;
									// CreateInstance ignores case in the class name, uses the
									// parameterless constructor and returns null when the type is
									// missing, while a type that is not a BaseEvtReader makes the
									// cast throw into the catch.
									asmblyObj = Assembly.LoadFrom(WelneBex.NASAppSettings.NAS_ASSEMBLY_PATH + "\\" + objCFSSettings.mstrDllName);
									baseEvtReader = (BaseEvtReader)asmblyObj.CreateInstance(objCFSSettings.mstrClassId, true, BindingFlags.CreateInstance, null, null, null, null);
									if(baseEvtReader == null)
									{
										this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart :Cannot create the instance for " + objCFSSettings.mstrClassId);
										continue;
									}
								}
								catch(Exception ex)
								{
                                    baseEvtReader = null;
                                    string lstrClassId = objCFSSettings.mstrClassId;
                                    EventLog.WriteEntry("NASFilerService :: OnStart", "Error while loading the class: " + lstrClassId + " Error: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
                                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error while creating the instance of : " + lstrClassId + " :Error:" + ex.Message);
									// Skips the rest of this entry, including its watcher thread.
									continue;
								}

								try
								{
                                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Will start the evt reader for  : " + objCFSSettings.mstrClassId);
									// Both values are set before the reader is queued, so Start
									// sees them; each reader gets its own freshly built machine-id
									// table.
									baseEvtReader.mudoCFSSettings = objCFSSettings;
									baseEvtReader.mhshMachineIDList = CreateMachineIDHashTable();
									// Start runs on a thread-pool thread, so this returns at once
									// and the loop goes on.
									ThreadPool.QueueUserWorkItem(new WaitCallback(baseEvtReader.Start), null);
                                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Started evt reader for  : " + objCFSSettings.mstrClassId);

                                    #region - Start Auditing Managment
									{
										{
											#region ::OnStart() - update thread status & message to db::

											// Per-device log named from the entry's folder name.
											var mlogger = new NASTraceLog(objCFSSettings.mstrFolderName);

                                            mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart() - Calling LogThread");
                                            #region - log thread status
                                            
                                            try
                                            {
                                                mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart() - Call to LogThread successfull");
                                            }
                                            catch (Exception exLog)
                                            {
                                                mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart(), Error while calling LogThread :" + exLog.Message);
                                                udoExceptionLog.LogData("NASFilerService::OnStart() Error while logging the thread:" + exLog.Message);
                                            }
                                            #endregion

											#region - add the thread in thread derivatice table -

											BrateVio.BLBDBInfoConfig mobjDBInfoConfig = new BrateVio.BLBDBInfoConfig();

                                            try
                                            {
                                                var mEventLogManagement = new LannoVia.EventLogManagement();

                                                mEventLogManagement.DebugOn = true;

                                                // Records this reader with the entry's collection
                                                // type, device type and log file names; a failure
                                                // goes only to the exception log and does not stop
                                                // the reader.
                                                mEventLogManagement.LogThread(9999, "(CollectionType:" + objCFSSettings.menmCollectType.ToString() + ") - (CFSType:" + objCFSSettings.menmType.ToString() + ") - " + "Thread ID:" + " NASEnumThread :: BLPCFSAuditTest :: Start : " + "Tracing for machine : " + objCFSSettings.mstrMachineName + " Shared watcher thread : " + " Event Log watcher thread :" + " Service Path Watcher: " + objCFSSettings.mstrFolderName + " Log File Name: " + objCFSSettings.mstrLogFileName + " Backup Log File Name: " + objCFSSettings.mstrBackupLogFileName, WelneBex.LTAEnumThreadType.ethtCFSAudit, BLPSecurityUtility.BLPCryptoUtility.Functions.LicenseRemainingDays, "");
                                            }
                                            catch (Exception ex)
                                            {
                                                udoExceptionLog.LogData("NASFilerService :: OnStart", ex);
                                            }

											#endregion

											#endregion
										}
                                    }
                                    #endregion
                                }
								catch (Exception ex)
								{
									EventLog.WriteEntry("NASFilerService :: OnStart", "Error while starting the NAS service - Event Log Thread: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
                                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error in the method:Error:" + ex.Message);
								}

								// Reached even when queuing the reader threw above, so the reader
								// is still registered and OnStop still calls its Stop.
								if(baseEvtReader.mudoCFSSettings.menmType == WelneBex.NASEnumCFSType.cfsePowerShell)
								{
									arrBLPNAS.Add(baseEvtReader);
								}

                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Successfully started the NAS Evt Reader thread.");

								lintManagementCount ++;

								#endregion- auditing log thread end -
							}
						}
						#endregion

						#region- if ONTAP then start event log reader thread -

						else if(objCFSSettings.menmType == WelneBex.NASEnumCFSType.cfseONTAP)
						{
                            try
                            {
                                // Fills the entry's shared paths; if that throws, the same
                                // collection is filled from the database instead, and the start
                                // goes on either way.
                                objCFSSettings.ConvertPath();
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Successfully fill the shared path collection from NetApp API");
                            }
                            catch (Exception ex)
                            {
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error while filling the shared path collection from NetApp API:Error:" + ex.Message);
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Now reading shared path settings from DB.");

                                BrateVio.BLBDBInfoConfig.FillSharedPathCollectionFromDB(objCFSSettings);
                            }

							#region- start auditing log thread -
							
							//load the instance for the reader class
							try
							{
								// Same reflection load as the PowerShell branch, but run for every
								// ONTAP entry, each of which gets its own reader.
								asmblyObj = Assembly.LoadFrom(WelneBex.NASAppSettings.NAS_ASSEMBLY_PATH + "\\" + objCFSSettings.mstrDllName);
								baseEvtReader = (BaseEvtReader)asmblyObj.CreateInstance(objCFSSettings.mstrClassId, true, BindingFlags.CreateInstance, null, null, null, null);
								if(baseEvtReader == null)
								{
                                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart :Cannot create the instance for " + objCFSSettings.mstrClassId);
									continue;
								}
							}
							catch(Exception ex)
							{
                                baseEvtReader = null;
                                string lstrClassId = objCFSSettings.mstrClassId;
                                EventLog.WriteEntry("NASFilerService :: OnStart", "Error while loading the class: " + lstrClassId + " Error: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error while creating the instance of : " + lstrClassId + " :Error:" + ex.Message);
								continue;
							}

							//start the thread
							try
							{
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Will start the evt reader for  : " + objCFSSettings.mstrClassId);
								baseEvtReader.mudoCFSSettings = objCFSSettings;
		                        baseEvtReader.mhshMachineIDList = CreateMachineIDHashTable();
                                ThreadPool.QueueUserWorkItem(new WaitCallback(baseEvtReader.Start), null);
                                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Started evt reader for  : " + objCFSSettings.mstrClassId);

                                #region - Start Auditing Managment
                                {
                                    {
                                        #region ::OnStart() - update thread status & message to db::

                                        var mlogger = new NASTraceLog(objCFSSettings.mstrFolderName);

                                        mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart() - Calling LogThread");
                                        #region - log thread status

                                        try
                                        {
                                            mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart() - Call to LogThread successfull");
                                        }
                                        catch (Exception exLog)
                                        {
                                            mlogger.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService::OnStart(), Error while calling LogThread :" + exLog.Message);
                                            udoExceptionLog.LogData("NASFilerService::OnStart() Error while logging the thread:" + exLog.Message);
                                        }
                                        #endregion

                                        #region - add the thread in thread derivatice table -

                                        BrateVio.BLBDBInfoConfig mobjDBInfoConfig = new BrateVio.BLBDBInfoConfig();

                                        try
                                        {
                                            var mEventLogManagement = new LannoVia.EventLogManagement();

                                            mEventLogManagement.DebugOn = true;

                                            mEventLogManagement.LogThread(9999, "(CollectionType:" + objCFSSettings.menmCollectType.ToString() + ") - (CFSType:" + objCFSSettings.menmType.ToString() + ") - " + "Thread ID:" + " NASEnumThread :: BLPCFSAuditTest :: Start : " + "Tracing for machine : " + objCFSSettings.mstrMachineName + " Shared watcher thread : " + " Event Log watcher thread :" + " Service Path Watcher: " + objCFSSettings.mstrFolderName + " Log File Name: " + objCFSSettings.mstrLogFileName + " Backup Log File Name: " + objCFSSettings.mstrBackupLogFileName, WelneBex.LTAEnumThreadType.ethtCFSAudit, BLPSecurityUtility.BLPCryptoUtility.Functions.LicenseRemainingDays, "");
                                        }
                                        catch (Exception ex)
                                        {
                                            udoExceptionLog.LogData("NASFilerService :: OnStart", ex);
                                        }

                                        #endregion

                                        #endregion
                                    }
                                }
                                #endregion
                            }
							catch (Exception ex)
							{
								EventLog.WriteEntry("NASFilerService :: OnStart", "Error while starting the NAS service: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
								this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error in the method:Error:" + ex.Message);
							}

							// Added even if queuing failed, as in the PowerShell branch, so OnStop
							// stops it as well.
							arrBLPNAS.Add(baseEvtReader);

                            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Successfully started the NAS Evt Reader thread.");
							
							#endregion- auditing log thread end -
						}
						#endregion

						#region- start audit watcher thread-
						// Every entry that reaches this point, whatever its type, gets a dedicated
						// watcher thread named after its machine.
						mCFSAudit = new CFSAudit(objCFSSettings.mstrMachineName, objCFSSettings.mintDeviceId);
						mCFSAudit.mudoCFSSettings = objCFSSettings;
						this.mThreadCFSAudit = new Thread(new ThreadStart(mCFSAudit.Start));
						mThreadCFSAudit.Name = "CFS Audit - Watcher Thread for " + objCFSSettings.mstrMachineName;
						// Threads made with new Thread are foreground threads, so they keep the
						// process alive until their Start methods return.
						mThreadCFSAudit.Start();

                        this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Successfully started the NAS watcher Audit thread for : " + objCFSSettings.mstrMachineName);
                        
                        // Engine and thread are added in the same step, so both lists keep
                        // matching indexes.
                        arrBLPCFSAudit.Add(mCFSAudit);
						arrWatcherThreads.Add(mThreadCFSAudit);
						#endregion
					}

                    // bulk inserter
                    this.AddBulkInsert();
				}
				else
				{
					EventLog.WriteEntry("NASFilerService :: OnStart", "Error while starting the NAS service. Unable to read the DBConfig.cfg. Hence the auditing will not start.", EventLogEntryType.Error, 4071);
				}
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Exit the method to start NAS Service");
			}
			catch(Exception ex)
			{
				EventLog.WriteEntry("NASFilerService :: OnStart", "Error while starting the NAS service: " + ex.Message + " StackTrace: " + ex.StackTrace, EventLogEntryType.Error, 4071);
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Error in the method:Error:" + ex.Message);
			}
			});
			// OnStart returns right after starting the thread, so the service reports running
			// before the database check has finished.
			this.mThreadStart.Start();
			
			
		}

		/// <summary>
		/// This function is used to stop the service
		/// </summary>
		protected override void OnStop()
		{
			//end process of filer watcher
			try
			{
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStop : Enter in to the method.");
                // The start ends its wait for the database, or finishes starting what is stopped
                // below, before anything is stopped.
                this.mmreStopRequested.Set();
                this.mThreadStart.Join();
                Trace.Listeners.Clear();    // release lock on shared access log file
                // clear any NFA filter watcher
                this.RemoveWatchToNASFilter();

                // The hourly check is removed before the engines stop, so a stale heartbeat found
                // during shutdown cannot launch a restart.
                this.RemoveNetworkCheck();

                //end process of CFSAudit thread
				foreach(CFSAudit cFSAuditEngine in this.arrBLPCFSAudit)
				{
					if(cFSAuditEngine != null)
					{
						cFSAuditEngine.Stop();	
					}
				}

                //end process of CFSHelper thread
                if (this.mCFSHelperAudit != null)
                {
                    // Only the helper of the latest bulk run is held, and it is stopped before the
                    // readers.
                    this.mCFSHelperAudit.Stop();
                }

				//end process of evt reader watcher
				foreach(BaseEvtReader baseEvtEngine in this.arrBLPNAS)
				{
					if(baseEvtEngine != null)
					{
						baseEvtEngine.Stop();
					}
				}

                // CancelAsync only sets the worker's CancellationPending flag; it does not wait
                // for a run in progress to end.
                this.ludoBulkInsert.CancelAsync();
                // Disposing the timer keeps further ticks from starting another run; a run already
                // in progress is not waited for.
                this.RemoveBulkInsert();
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStop : Exit from the method.");
            }
			catch(Exception ex)
			{
                // An exception ends the remaining stop steps at that point, and anything not yet
                // stopped is left as it was.
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStop : Error in the method:Error:" + ex.Message);
            }
		}

		#endregion

        /// <summary>
        /// Watches the filter file in the helper's config folder; when the folder is missing, only
        /// a log line is written and no watcher is created.
        /// </summary>
        private void AddWatchToNASFilter()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddWatchToNASFilter : Entered the method to Add Watch To NAS Filter");

            #region - watch for changes to NFA filter config and accordingly restart the service. -

            // The helper path is joined to "config" directly, so it must end in a separator to
            // name a sub-folder.
            string lstrNFAFilterPath = BLPNASFilerHelper.FileOperations.Get_LTA_SMF_Path() + "config";

            try
            {
                if (Directory.Exists(lstrNFAFilterPath))
                {
                    // Watches only NASFilters.xml in that folder, not in its sub-folders, because
                    // IncludeSubdirectories defaults to false.
                    this.mNFAFilterWatcher = new FileSystemWatcher(lstrNFAFilterPath, "NASFilters.xml");
                    // Only name changes and content writes raise events; attribute or security
                    // changes do not.
                    this.mNFAFilterWatcher.NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite);
                    this.mNFAFilterWatcher.EnableRaisingEvents = true;
                    // Changed and Created share one handler, so both an edit and a replacement by
                    // a new file lead to a restart.
                    this.mNFAFilterWatcher.Changed += new System.IO.FileSystemEventHandler(NFAFilterChangedEvent);
                    this.mNFAFilterWatcher.Created += new System.IO.FileSystemEventHandler(NFAFilterChangedEvent);
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : successfully add watcher to config \\NASFilters.xml :" + mNFAFilterWatcher.Path);
                }
                else
                {
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Path Not Found: " + lstrNFAFilterPath);
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("NASFilerService :: OnStart", "Unable to add watcher to " + lstrNFAFilterPath + "\\NASFilters.xml Exception: " + ex.Message, EventLogEntryType.Error, 4071);
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: OnStart : Unable to add watcher to " + lstrNFAFilterPath + "\\NASFilters.xml Exception: " + ex.Message);
            }

            #endregion

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddWatchToNASFilter : Successfully added the watcher to NAS filter.");
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddWatchToNASFilter : Exit the method to Add Watch To NAS Filter");
        }

        private void RemoveWatchToNASFilter()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveWatchToNASFilter : Entered the method to Remove Watch To NAS Filter");

            if (this.mNFAFilterWatcher != null)
            {
                try
                {
                    // Events are switched off before the handlers are detached and the watcher is
                    // disposed, so no new event is raised during teardown.
                    this.mNFAFilterWatcher.EnableRaisingEvents = false;
                    // -= with a new delegate still removes the handler, because delegates for the
                    // same method and target compare equal.
                    this.mNFAFilterWatcher.Changed -= new System.IO.FileSystemEventHandler(NFAFilterChangedEvent);
                    this.mNFAFilterWatcher.Created -= new System.IO.FileSystemEventHandler(NFAFilterChangedEvent);
                    this.mNFAFilterWatcher.Dispose();
                }
                catch (Exception ex)
                {
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveWatchToNASFilter : Error while removing watcher to NAS Filter Exception:" + ex.Message);
                }
            }

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveWatchToNASFilter : Exit the method to Remove Watch To NAS Filter");
        }

        private System.Timers.Timer lobjTmr;
        private void AddNetworkCheck()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddNetworkCheck : Entered the method to Add Network Check");

            try
            {
                // 1 × 60 × 60 × 1000 = 3,600,000 ms, one hour; AutoReset keeps its default of
                // true, so the check repeats every hour.
                this.lobjTmr = new System.Timers.Timer(1 * 60 * 60 * 1000);
                // Hook up the Elapsed event for the timer. 
                this.lobjTmr.Elapsed += new System.Timers.ElapsedEventHandler(CheckNetworkAndRestartService);
                this.lobjTmr.Enabled = true;
                this.lobjTmr.Start();

                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddNetworkWatch() : Successfully started the timer to check Is there a need to restart the service. Check network disconnection (Evt Heartbeat file)");
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("NASFilerService :: AddNetworkCheck", "Unable to start NetworkCheck. Error :" + ex.Message, EventLogEntryType.Error, 4071);
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddNetworkCheck Unable to start NetworkCheck. Error :" + ex.Message);
            }

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddNetworkCheck : Exited the method to Add Network Check");
        }

        private void RemoveNetworkCheck()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveNetworkCheck : Entered the method to Remove Network Check");

            if (this.lobjTmr != null)
            {
                try
                {
                    this.lobjTmr.Elapsed -= new System.Timers.ElapsedEventHandler(CheckNetworkAndRestartService);
                    this.lobjTmr.Enabled = false;
                    this.lobjTmr.Stop();
                    this.lobjTmr.Dispose();

                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveNetworkCheck  Successfully removed NetworkCheck.");
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("NASFilerService :: RemoveNetworkCheck", "Unable to remove NetworkCheck. Error :" + ex.Message, EventLogEntryType.Error, 4071);
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveNetworkCheck Unable to remove NetworkCheck. Error :" + ex.Message);
                }
            }

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveNetworkCheck : Exited the method to Add Network Check");
        }

        /// <summary>
        /// If building the device map throws, neither the timer nor the worker is created and the
        /// error is only logged.
        /// </summary>
        private void AddBulkInsert()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddBulkInsert : Entered the method to start bulk insert");

            try
            {
                //get hashtable of device names and device id
                this.mhashDeviceID = CreateDeviceHashTable();
                // Create a timer with a thirty second interval.
                this.ludoTimerToBulkInsert = new System.Timers.Timer(30 /*30 seconds*/ * 1000);
                // Hook up the Elapsed event for the timer. 
                this.ludoTimerToBulkInsert.Elapsed += new System.Timers.ElapsedEventHandler(ludoTimerToBulkInsert_Elapsed);
                // The first tick comes 30 seconds from here, and the worker below is created later
                // in this same call, so it exists before that tick.
                this.ludoTimerToBulkInsert.Enabled = true;

                // BackgroundWorker which invokes the long-running process called DoWork
                // and the completion function called RunWorkerCompleted
                //initialize a background worker which has cancellation support.
                this.ludoBulkInsert = new BackgroundWorker();
                // Needed so OnStop can call CancelAsync without an InvalidOperationException.
                this.ludoBulkInsert.WorkerSupportsCancellation = true;
                this.ludoBulkInsert.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ludoBulkInsert_DoWork);
                this.ludoBulkInsert.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ludoBulkInsert_RunWorkerCompleted);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("NASFilerService :: AddBulkInsert", "Unable to start BulkInsert. Error :" + ex.Message, EventLogEntryType.Error, 4071);
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddBulkInsert Unable to start BulkInsert. Error :" + ex.Message);
            }

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: AddBulkInsert : Exited the method to start bulk insert");
        }

        private void RemoveBulkInsert()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveBulkInsert : Entered the method to remove bulk insert");

            if (this.ludoTimerToBulkInsert != null)
            {
                try
                {
                    this.ludoTimerToBulkInsert.Elapsed -= new System.Timers.ElapsedEventHandler(ludoTimerToBulkInsert_Elapsed);
                    this.ludoTimerToBulkInsert.Enabled = false;
                    this.ludoTimerToBulkInsert.Stop();
                    this.ludoTimerToBulkInsert.Dispose();

                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveBulkInsert  Successfully stopped Bulk Insert.");
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry("NASFilerService :: RemoveBulkInsert", "Unable to stop BulkInsert. Error :" + ex.Message, EventLogEntryType.Error, 4071);
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveBulkInsert Unable to stop BulkInsert. Error :" + ex.Message);
                }
            }

            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RemoveBulkInsert : Exited the method to remove bulk insert");
        }

        /// <summary>
        /// Event which triggers every hour to check if there is any network disconnection.
        /// If the heartbeat file of a machine has not been accessed for two hours the service is restarted.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventargs"></param>
        private void CheckNetworkAndRestartService(object sender, EventArgs eventargs)
        {
            try
            {
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: CheckNetworkAndRestartService : Checking Evt Heart Beat file's last access time.");
                bool blnRestartService = false;

                // Takes the parent of the assembly folder; for example, C:\A\Bin gives C:\A, so
                // the files looked at are C:\A\HeartBeat\<machine>\EvtHeartBeat.dat.
                this.lstrParentFolder = this.lstrPathParent.Substring(0, this.lstrPathParent.LastIndexOf(Path.DirectorySeparatorChar, this.lstrPathParent.Length - 1));
                foreach (BLPNASFilerHelper.NASSettings objCFSSettings in arrCFSSettings)
                {
                    FileInfo lFileInfo = new FileInfo(this.lstrParentFolder + "\\HeartBeat\\" + objCFSSettings.mstrMachineName + "\\EvtHeartBeat.dat");

                    // Worked case: at a 14:00 check, a file last accessed at 11:30 is older than
                    // 12:00 and triggers a restart, while 12:30 does not; a missing file reports a
                    // last access time in 1601, so it counts as stale too.
                    if (lFileInfo.LastAccessTime < System.DateTime.Now.AddHours(-2))
                    {
                        blnRestartService = true;
                        this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: CheckNetworkAndRestartService : Evt Heart Beat file's last access time is less than now - 2 hours for machine : " + objCFSSettings.mstrMachineName + ". So restart the service.");
                        // One stale machine is enough, and the remaining machines are not checked.
                        break;
                    }
                }

                if (blnRestartService)
                {
                    // Unlike the filter path, nothing here keeps a launch from happening again on
                    // every hourly check that finds a stale file.
                    this.RestartNASService();
                }
            }
            catch (Exception ex)
            {
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: CheckNetworkAndRestartService : Error in the method: Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Event to trigger when NFA filter file changes.
        /// This actually restarts the service.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void NFAFilterChangedEvent(object sender, System.IO.FileSystemEventArgs e)
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NFAFilterChangedEvent :: Filter changed event has occured. So restart the service.");
            // One save of the file raises several events: only the first starts the restart.
            if (Interlocked.Exchange(ref this.mintFilterRestartRequested, 1) == 0)
            {
                // The flag is never cleared in this class, so later edits during the same process
                // lifetime do not launch the helper again.
                this.RestartNASService();
            }
        }

        private void RestartNASService()
        {
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RestartNASService : Enter the method RestartNASService.");
            try
            {
                // Removes the executable name from its full path and appends the helper's name, so
                // the helper must sit beside the service executable.
                string lstrNASFilterrWatcherPath = System.Windows.Forms.Application.ExecutablePath.Remove(System.Windows.Forms.Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar)) + "\\PrineRex.exe";
                // If the helper is absent, nothing is launched and only the exit line is logged.
                if (System.IO.File.Exists(lstrNASFilterrWatcherPath))
                {
                    // Process.Start returns once the process has been launched; the restart itself
                    // is left to that process.
                    System.Diagnostics.Process.Start(lstrNASFilterrWatcherPath);
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RestartNASService : Starting the exe 'PrineRex.exe' which will restart the service.");
                }
            }
            catch (Exception ex)
            {
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RestartNASService : Error in the method:Error:" + ex.Message);
            }
            this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: RestartNASService : Exited the method RestartNASService.");
        }

        /// <summary>
        /// This function creates hash table for device names and device id
        /// </summary>
        private Hashtable CreateDeviceHashTable()
        {
            // Hashtable.Add throws ArgumentException on a repeated machine name, compared
            // case-sensitively; for example, two entries named FILER1 make the second Add throw,
            // so AddBulkInsert only logs the error and creates no timer.
            Hashtable mHashDeviceID = new Hashtable();
            foreach (BLPNASFilerHelper.NASSettings objCFSSetting in NASFilerService.arrCFSSettings)
            {
                mHashDeviceID.Add(objCFSSetting.mstrMachineName, objCFSSetting.mintDeviceId);
            }
            return mHashDeviceID;
        }

		/// <summary>
		/// This function creates hash table for Machine names and Machine 
		/// </summary>
		private Hashtable CreateMachineIDHashTable()
		{
			Hashtable lHashMachineID = new Hashtable();
			foreach (BLPNASFilerHelper.NASSettings objCFSSetting in NASFilerService.arrCFSSettings)
			{
				// The default Hashtable comparison is case-sensitive: with "FILER1" added first, a
				// later "filer1" is skipped through its upper-case form, but with "filer1" first,
				// a later "FILER1" is still added.
				if(!lHashMachineID.Contains(objCFSSetting.mstrMachineName) && !lHashMachineID.Contains(objCFSSetting.mstrMachineName.ToUpper()))
				{
					// For a skipped repeat, the first entry's mintFilerSystemId stays in the
					// table.
					lHashMachineID.Add(objCFSSetting.mstrMachineName, objCFSSetting.mintFilerSystemId);
				}
			}
			return lHashMachineID;
		}

        /// <summary>
        /// This function starts the CFS Helper which writes files into bulk   
        /// </summary>
        private void ludoBulkInsert_DoWork(object sender, DoWorkEventArgs e)
        {
            // A new helper is built for each run with the same device map; the run lasts as long
            // as its Start call, and an exception thrown here reaches RunWorkerCompleted as
            // e.Error.
            this.mCFSHelperAudit = new CFSHelper(this.mhashDeviceID);
            this.mCFSHelperAudit.Start();
        }

        /// <summary>
        /// When the CFS Helper completed the bullk insert then this function enables disable when bulkinsert timer event
        /// </summary>
        private void ludoBulkInsert_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // An error is only logged; the timer is turned back on either way, so a failed run
                // does not end the bulk inserts.
                if (e.Error != null)
                {
                    this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: ludoBulkInsert_RunWorkerCompleted : Bulk insert failed:Error:" + e.Error.Message);
                }
                if (ludoTimerToBulkInsert != null)
                {
                    // Setting Enabled to true restarts the interval, so runs are spaced 30 seconds
                    // from the end of the previous run, not from its start.
                    ludoTimerToBulkInsert.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ludoBulkInsert = null;
                this.udoTraceListener.WriteLine(NASAppSettings.NAS_LOG_FOR_SERVICE, "NASFilerService :: ludoBulkInsert_RunWorkerCompleted : Error in the method:Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Timer elapse even for timeer which starts bulk insert
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ludoTimerToBulkInsert_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabled first so that no further tick calls RunWorkerAsync while the worker is
            // busy, which would throw InvalidOperationException.
            ludoTimerToBulkInsert.Enabled = false;
            ludoBulkInsert.RunWorkerAsync();
        }
	}
}
