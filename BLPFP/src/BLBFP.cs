using System;
using System.IO;
using System.Text;

using BLPFileAudit;
using BLPFileManagement;
using System.Diagnostics;
using System.Threading;
using BLPConfig;

namespace BLPFP
{
	/// <summary>
	/// Audit component named "FP" that forwards file lines to a log server on its own thread.
	/// </summary>
	public class BLBFP : PELNETOFileAudit
	{
		#region public methods

		public BLBFP() : base("FP")
		{
		}

		public override void 
		StartAudit(PELNETOFileManager ludomgr, BLPConfig.TELLENORLogSend pudoLogSend)
		{		
			FPLog.Log("BLBSP::StartAudit: Entered the method", TraceLevel.Verbose);
			
			// All values are parsed before the thread starts; a bad port, date or count throws
			// here and no thread is started.
			mstrLogToRead = pudoLogSend.LogToRead;
			mstrHostIP = pudoLogSend.ServerIP;   
			mintport = Convert.ToInt32(pudoLogSend.ServerPort);
			mudoReadFrom = Convert.ToDateTime(pudoLogSend.ReadFrom);
			mudoNoOfRecords = Convert.ToInt32(pudoLogSend.NoOfRecords);

			mudoLogSend = pudoLogSend;
			base.Register(ludomgr);

			// The worker thread starts only after Register, so entries can arrive once it waits.
			mThread = new Thread(new ThreadStart(this.AuditThread));
			mThread.Name = "File Audit Thread";
			mThread.Priority = ThreadPriority.Highest;
			mThread.Start();
			FPLog.Log("BLBSP::StartAudit: Exiting the method", TraceLevel.Verbose);

			Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem.PELNETOEventLogStatusWriter.WriteEntry(
				"LogSender", "Started Logsender \r\n Log to read : " + 
				mstrLogToRead + "\r\n Send to server : " + mstrHostIP + " , Port : "
				+ mintport + "\r\n Read from : " + mudoReadFrom.ToLocalTime().ToString(),
			 EventLogEntryType.Information, 4003);
		}

		public override void 
		StopAudit()
		{
			// Wakes a one-second pause in the send loop so stopping is not delayed by it.
			mmreTheWaitforNextRead.Set();
			Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem.PELNETOEventLogStatusWriter.WriteEntry(
				"LogSender", "Stopping Logsender", EventLogEntryType.Information, 4004);
			base.StopAudit();
			Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem.PELNETOEventLogStatusWriter.WriteEntry(
				"LogSender", "Stopped Logsender", EventLogEntryType.Information, 4005);
		}
		#endregion 

		#region Public properties
		/// <summary>
		/// Always reports alive, whatever the state of the worker thread.
		/// </summary>
		public override bool IsAlive
		{
			get	
			{
				return true;
			}
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Worker loop: waits for entries, drains the queue, sends each line and saves progress
		/// every batch until a stop is requested.
		/// </summary>
		private void 
		AuditThread()
		{
			
			BLPFileManagement.TELLENORFileEntry udoEvent = null;
			BLPConfig.Client ludpclient = null;
			BLPConfig.TCPClient ltcpclient = null;
			// Stays 0 for TCP, so TCP messages carry sub type 0 and message type 0.
			int lintSubType = 0;
			int lintMsgType = 0;
			int lintrowcounter = 0;
			string lstrForwardMsg = "";
			try
			{
				FPLog.Log("BLBSP::AuditThread: Entered the method", TraceLevel.Verbose);

				//If output type is UDP create the UDP client 
				if (mudoLogSend.OutputType == "UDP")
				{
					ludpclient = new BLPConfig.Client();
					ludpclient.Port = mintport;
					ludpclient.HostIp = mstrHostIP;
					lintSubType = 1;
					lintMsgType = (int)BLPConfig.Messagetypes.MessageCategory.blnFPLog;
				}
				//If output type is TCP create the TCP client   
				else if (mudoLogSend.OutputType == "TCP")
				{
					ltcpclient = new BLPConfig.TCPClient();
					ltcpclient.Port = mintport;
					ltcpclient.HostIp = mstrHostIP;
				}

				Welvatec.LTAuditor.Windows.Auditing.Utilities.PELNETOPerformanceCounters.ReportThreadID("SP", Thread.CurrentThread.ManagedThreadId);
				// Each pass is guarded by its own catch so one failure does not end the loop.
				while (!mblnArmEngineHasBeenRequestedToStopped)
				{
					try
					{
						FPLog.Log("BLBSP::AuditThread: The thread will sleep", TraceLevel.Verbose);

						// Sleep until a file entry is available or a stop is requested.
						WaitHandle.WaitAny(EventLogEntryAvailableOrStopRequested);

						// The stop flag is checked after waking because the same wait also fires
						// on a stop request.
						FPLog.Log("BLBSP::AuditThread: The thread has been awoken", TraceLevel.Verbose);				
				
						// Verify if we weren't awoken because of a request to stop
						if(mblnArmEngineHasBeenRequestedToStopped)
						{
							FPLog.Log("BLBSP::AuditThread: The SP audit thread has been requested to stop", TraceLevel.Verbose);				
							break;
						}

						// A file entry has been received by now, so let's pop it up and handle it
						while (mudoAvailableEventsList.Count > 0)
						{
							try
							{
								// Verify if we weren't awoken because of a request to stop
								if(mblnArmEngineHasBeenRequestedToStopped)
								{
									FPLog.Log("BLBSP::AuditThread: The SP audit thread has been requested to stop", TraceLevel.Verbose);
									break;
								}

								try
								{			
									// If Pop throws, the loop goes on after the log below, so the
									// previous entry is not processed again.
									udoEvent = (BLPFileManagement.TELLENORFileEntry)mudoAvailableEventsList.Pop();																
								}
								catch (Exception exc) 
								{
									FPLog.Log("BLBSP::AuditThread: Error while trying to Pop the record" +
										" from collection. Exception: " + exc.ToString(),
										TraceLevel.Error);
									continue;
								}
								
								// The ToString of the entry is only built when verbose tracing is
								// on.
								if(FPLog.TraceLogSwitch.Level == TraceLevel.Verbose)
								{
									FPLog.Log("BLBSP::AuditThread: Event received: \n" + udoEvent.ToString(),
										TraceLevel.Verbose);
								}

								TELLENORAuditedFPRecord auditRecord;
								// convert the file entry into a TELLENORAuditedFPRecord
								
								try
								{// convert the file entry into a TELLENORAuditedFPRecord
									// A failed conversion leaves auditRecord null and the entry is
									// skipped after its reference is released.
									auditRecord = this.mConvert.Convert(udoEvent);
									FPLog.Log("BLBSP::AuditThread: The event log entry was successfully converted into a record",
										TraceLevel.Verbose);
								}
								catch (Exception exc) 
								{
									auditRecord = null;
									FPLog.Log("BLBSP::AuditThread: Error while trying to convert an event log entry. Exception: " +
										exc.ToString(),
										TraceLevel.Error);
								}	
								// delete the reference count of record

								udoEvent.DelReference();

								// The conversion failed, so this entry is skipped
								if(auditRecord == null)
									continue;

								try
								{
									// A failed send is tried again after a pause until it goes or a
									// stop is requested, so no later line is sent or saved past it.
									bool lblnSent = false;
									while (!lblnSent && !mblnArmEngineHasBeenRequestedToStopped)
									try
									{
										// The client is created again here if it is still null, so
										// a line is never dropped for a missing client.
										if (mudoLogSend.OutputType == "UDP")
										{
											if(ludpclient == null)
											{
												ludpclient = new BLPConfig.Client();
												ludpclient.Port = mintport;
												ludpclient.HostIp = mstrHostIP;
												lintSubType = 1;
												lintMsgType = (int)BLPConfig.Messagetypes.MessageCategory.blnFPLog;
											}
										
											lstrForwardMsg = auditRecord.LineData;
											ludpclient.Send(new BLPConfig.UDPMessage(lintSubType , lintMsgType , lstrForwardMsg));
										}
										else if (mudoLogSend.OutputType == "TCP")
										{
											if(ltcpclient == null)
											{
												ltcpclient = new BLPConfig.TCPClient();
												ltcpclient.Port = mintport;
												ltcpclient.HostIp = mstrHostIP;
											}
										
											lstrForwardMsg = auditRecord.LineData;
											ltcpclient.SendTCP(new BLPConfig.TCPMessage(lintSubType , lintMsgType , lstrForwardMsg));
										}
									
										// Counts only sends that did not throw; an output type
										// other than UDP or TCP still counts.
										lintrowcounter++;
										// The checkpoint names the line just sent.
										mudoLogSend.FileName = auditRecord.FileName;
										mudoLogSend.RecordIndex = auditRecord.LineNumber.ToString();
										lblnSent = true;
									}
									catch (Exception exc)
									{
										FPLog.Log("BLBSP::AuditThread: Error while trying to send message. Exception: " + exc.ToString(),
											TraceLevel.Error);
										mmreTheWaitforNextRead.WaitOne(1000,false);
									}

									//once more records than configured have been sent to the forwarder
									if (lintrowcounter > mudoNoOfRecords)
									{
										//wait for 1 second before the next read
										mmreTheWaitforNextRead.WaitOne(1000,false);
										// The counter resets after the pause, so a save happens
										// after every NoOfRecords + 1 sent lines; with 100, after
										// 101.
										lintrowcounter = 0;
										//write to the XML file marking the point till which logs have been written
										objdb.WritetoXMLFile(mudoLogSend.ConfigFile , mudoLogSend );
									}		
								}
								catch (Exception exc)
								{
									FPLog.Log("BLBSP::AuditThread: Error while trying to send message. Exception: " + exc.ToString(),
										TraceLevel.Error);
								}
							}
							catch (Exception exc)
							{
								FPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread inside the loop while" +
									"(!mblnArmEngineHasBeenRequestedToStopped). Exception is:" + exc.ToString() ,
									TraceLevel.Error);
							}
						}
					}					
					catch (Exception exc)
					{
						// Something went wrong, but still we don't abort the loop because we should keep reading any
						// further entries.
						FPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread inside the loop while" +
							"(!mblnArmEngineHasBeenRequestedToStopped). Exception is:" + exc.ToString() ,
							TraceLevel.Error);
					}
				}
				//ready to stop the thread
				mArmEngineHasStopped.Set();
			} 
			catch (Exception exc)
			{
				FPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread. Exception is:" + exc.ToString(),
					TraceLevel.Error);
			}

			FPLog.Log("BLBSP::AuditThread: Exiting the method", TraceLevel.Verbose);
		}

		#endregion

		#region Attributes
		/// <summary>
		/// One converter is shared by all entries of this component.
		/// </summary>
		private PELNETOConvert mConvert = new PELNETOConvert();
		protected Thread mThread;
		private int mintport;
		private string mstrLogToRead = "";
		private string mstrHostIP = "";
		private DateTime mudoReadFrom = DateTime.Now;
		/// <summary>
		/// mudoRecordIndex is neither read nor written.
		/// </summary>
		private int mudoRecordIndex;
		private int mudoNoOfRecords;
		private BLPConfig.TELLENORLogSend mudoLogSend;
		/// <summary>
		/// Auto-reset, so one Set from StopAudit releases only one pending wait.
		/// </summary>
		private AutoResetEvent mmreTheWaitforNextRead = new AutoResetEvent(false);		
		private BLPConfig.PELNETOHelper objdb = new BLPConfig.PELNETOHelper();
		#endregion
	}
}
