/*
 * Forwards entries from one Windows event log to a remote server as UDP or TCP text messages.
 * StartAudit copies the target, port, start time and batch size from the configuration object,
 * registers for the log through the base class and starts a dedicated thread.
 * EventLogEntryProcessingInquirer rejects entries generated at or before the stored start time.
 * The thread waits on the base class's signal, drains mudoAvailableEventsList, converts each entry
 * with PELNETOConvert and sends its description. After each batch it writes the last sent record's
 * time and number back to the configuration file. StopAudit wakes any pause so the thread can
 * leave its loop and set mArmEngineHasStopped.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Timers;
using System.Threading;

using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using BrisaZa;
using LannoVia;
using Welvatec.LTAuditor.Windows.Auditing.Utilities;
using BLPConfig; 

namespace BLPSP
{
    public class BLBSP : PELNETOEventLogAudit
    {
        /// <summary>
        /// Destination port, parsed from the configuration in StartAudit and used for whichever
        /// client is built.
        /// </summary>
        private int mintport;       
        private int mudoRecordIndex;
        /// <summary>
        /// Batch size for checkpoints: the checkpoint runs once counter is greater than this, so a
        /// value of 100 gives one checkpoint every 101 sent records.
        /// </summary>
        private int mudoNoOfRecords;
        /// <summary>
        /// Configuration object for this sender; the audit thread also writes checkpoint values
        /// into it and saves it to its ConfigFile.
        /// </summary>
        private TELLENORLogSend mudoLogSend;
    
        private PELNETOConvert mConvert = new PELNETOConvert();

        private string mstrLogToRead = "";
        private string mstrHostIP = "";
        /// <summary>
        /// Cut-off for EventLogEntryProcessingInquirer; the Now default is replaced from the
        /// configuration in StartAudit.
        /// </summary>
        private DateTime mudoReadFrom = DateTime.Now;

        /// <summary>
        /// Nothing ever waits on this except the one-second pauses between batches and between the
        /// tries of a failed send. StopAudit sets it so that a pause ends early.
        /// </summary>
        private AutoResetEvent mmreTheWaitforNextRead = new AutoResetEvent(false);	
        
        /// <summary>
        /// Saves the configuration object to XML at each checkpoint.
        /// </summary>
        private PELNETOHelper objdb = new PELNETOHelper();

        public BLBSP() : base("SP")
        {
        }

        public override void StartAudit(PELNETOEventLogManager ludomgr, TELLENORLogSend pudoLogSend)
        {
		SPLog.Log("BLBSP::StartAudit: Entered the method", TraceLevel.Verbose);
		// All fields must be set before the thread starts, since AuditThread reads them without
		// locking; a value that cannot be parsed throws here and no thread is started.
		mstrLogToRead = pudoLogSend.LogToRead;
            mstrHostIP = pudoLogSend.ServerIP;
            mintport = Convert.ToInt32(pudoLogSend.ServerPort);
            // Since the checkpoint stores a UTC time string, a restart resumes with entries after
            // the last checkpointed record.
            mudoReadFrom = Convert.ToDateTime(pudoLogSend.ReadFrom);
            mudoRecordIndex = Convert.ToInt32(pudoLogSend.RecordIndex);
            mudoNoOfRecords = Convert.ToInt32(pudoLogSend.NoOfRecords);
            mudoLogSend = pudoLogSend;
            mudoEventLogManager = ludomgr;

            // Registration failures are only logged, so the thread still starts even when no log
            // was registered.
            RegisterEvents();
                 
            mThread = new Thread(new ThreadStart(AuditThread));

            mThread.Name = "SP Audit Thread";

            // The thread runs at the highest priority, so it competes strongly with other work
            // while draining a large queue.
            mThread.Priority = ThreadPriority.Highest;

	      mThread.Start();

	      SPLog.Log("BLBSP::StartAudit: Exiting the method", TraceLevel.Verbose);
            PELNETOEventLogStatusWriter.WriteEntry("LogSender", "Started Logsender \r\n Log to read : " + mstrLogToRead + "\r\n Send to server : " + mstrHostIP + " , Port : " + mintport + "\r\n Read from : " + mudoReadFrom.ToLocalTime().ToString(), EventLogEntryType.Information, 4003);		

        
		}

        public override void StopAudit()
        {
		
        		// Wakes any pause in the audit thread before the base class requests the
        		// stop and waits for it.
        		mmreTheWaitforNextRead.Set();

				PELNETOEventLogStatusWriter.WriteEntry("LogSender","Stopping Logsender", EventLogEntryType.Information, 4004);

			base.StopAudit ();

            PELNETOEventLogStatusWriter.WriteEntry("LogSender","Stopped Logsender", EventLogEntryType.Information, 4005);
		} 

		public override bool EventLogEntryProcessingInquirer(TELLENOREventLogEntry eventLogEntryToProcess)
		{
			// The check avoids building the entry's string form when verbose tracing is off.
			if (SPLog.TraceLogSwitch.Level == TraceLevel.Verbose)
			{
				SPLog.Log("BLBSP::EventLogEntryProcessingInquirer: "
						+ "Will determine if can process the event: \\n" + eventLogEntryToProcess.ToString(), TraceLevel.Verbose);
			}


			// Entries are compared in UTC; with ReadFrom at 10:00 UTC, an entry generated at
			// exactly 10:00 UTC is rejected and one at 10:00:01 is accepted.
			if (eventLogEntryToProcess.TimeGenerated.ToUniversalTime() <= mudoReadFrom)
			{
				return false;
			}

                  SPLog.Log("BLBSP::EventLogEntryProcessingInquirer: The event log entry can be processed", TraceLevel.Verbose);
			return true;
		} 

        public override bool IsAlive
		{
			get
            {
                         // Reports the sender alive unconditionally, so the empty Resurrect is
                         // never needed to restart it.
                         return true;
			}
		} 

        public override void Resurrect()
        {
        }

        private void RegisterEvents()
        {
                  // Unregistering first keeps a repeated StartAudit from registering the same log
                  // twice.
                  base.UnregisterEvents();

                  try
                  {
                        base.Register(mstrLogToRead,"*",mudoLogSend);
                  }
                  catch(Exception exc)
                  {
                        SPLog.Log("BLBSP::RegisterEvents: Error while registering events. Exception: "
                              + exc.ToString(), TraceLevel.Error);
                  }

            SPLog.Log("BLBSP::RegisterEvents: Exiting the method", TraceLevel.Verbose);
        }	

        private void AuditThread()
        {
            TELLENOREventLogEntry udoEventLogEntry = null;

            TELLENORAuditedSPRecord udoAuditedRecord = null;

            Client client=null;
            TCPClient tclient=null;
            // Only the UDP branches set level and facility to 1 and 4, so TCP messages are built
            // with both at 0.
            int level=0,facility=0;
            // Records sent since the last checkpoint; reset to 0 by each checkpoint.
            int counter=0;
            string strevent="";

            try
            {                        

            	SPLog.Log("BLBSP::AuditThread: Entered the method", TraceLevel.Verbose);


		// OutputType is matched exactly and case-sensitively; with any other value neither client
		// is built.
		if(mudoLogSend.OutputType=="UDP")
			{
				client=new Client();
				client.Port=mintport;
				client.HostIp=mstrHostIP;
				level=1;
				facility=4;
            }
    		else if(mudoLogSend.OutputType=="TCP")
			{
				tclient=new TCPClient();
				tclient.Port = mintport;
				tclient.HostIp = mstrHostIP;
			}
            
		      // The thread's ID is reported so its performance counters can be matched to it.
		      PELNETOPerformanceCounters.ReportThreadID("SP", Thread.CurrentThread.ManagedThreadId);

			while(!mblnArmEngineHasBeenRequestedToStopped)
		      {
                    try
                    {                  		
				  SPLog.Log("BLBSP::AuditThread: The thread will sleep", TraceLevel.Verbose);
			        
			        // Blocks until the base class signals either that entries are available or
			        // that a stop was requested.
			        WaitHandle.WaitAny(EventLogEntryAvailableOrStopRequested);								

			        SPLog.Log("BLBSP::AuditThread: The thread has been awoken", TraceLevel.Verbose);					
				  		
			        if (mblnArmEngineHasBeenRequestedToStopped)
					  {					
						  SPLog.Log("BLBSP::AuditThread: The SP audit thread has been requested to stop", TraceLevel.Verbose);					
		  		              break;
					  }						

		              // The second condition keeps the drain going while the list is still being
		              // written to, even if Count is momentarily 0.
		              while(mudoAvailableEventsList.Count > 0
			              ||mudoAvailableEventsList.IsWritingInExcessCollection)
                        {
                              try
                              {
                             	   if(mblnArmEngineHasBeenRequestedToStopped)
							     {
								     SPLog.Log("BLBSP::AuditThread: The SP audit thread has been requested to stop", TraceLevel.Verbose);					
		  		                     // Leaves only the drain loop; the outer while then sees the
		  		                     // same stop flag and exits.
		  		                     break;
							     }
								
			                   PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntriesWaitingToBeProcessedIndex,mudoAvailableEventsList.Count, false);

				              try
					              {
                                          // If Pop fails, the loop goes on after the log below,
                                          // so the previous entry is neither sent nor released
                                          // again.
                                          udoEventLogEntry = (TELLENOREventLogEntry) mudoAvailableEventsList.Pop();	
					              }
					              catch (Exception exc)
					              {
                                          SPLog.Log("BLBSP::AuditThread: Error while trying to Pop the record from collection. Exception: "
                                                + exc.ToString(), TraceLevel.Error);
                                          continue;
                                    }
				              	
				              if (SPLog.TraceLogSwitch.Level == TraceLevel.Verbose)
				              {
					              SPLog.Log("BLBSP::AuditThread: Event received: \n" + udoEventLogEntry.ToString(), TraceLevel.Verbose);
				              }						                       
						
				              // Reports in milliseconds how long the entry waited in the queue
				              // since it was created.
				              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntryWaitingTimeIndex,(long)DateTime.Now.Subtract(udoEventLogEntry.Created).TotalMilliseconds, false);

					              try
					              {
                                                udoAuditedRecord = mConvert.Convert(udoEventLogEntry);
                                                SPLog.Log("BLBSP::AuditThread: The event log entry was successfully converted into a record", TraceLevel.Verbose);							
                                          }
					              catch (Exception exc)
					              {
                                          udoAuditedRecord = null;
						              SPLog.Log("BLBSP::AuditThread: Error while trying to convert an event log entry. Exception: "
							              + exc.ToString(), TraceLevel.Error);
                                    }
				                  	
					              // Releases the entry whether or not conversion succeeded; it is
					              // not used after this point, since the record carries the fields
					              // read from it.
					              udoEventLogEntry.DelReference();

                              

                              // A failed conversion leaves the record null, so that entry is
                              // dropped without being sent or counted.
                              if(udoAuditedRecord != null)
						      {                                                                        
							      PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntriesWaitingToBeFilteredIndex,1, false);

							      try
							      {
								      // A failed send is tried again after a pause until it goes or a stop is
								      // requested, so no later entry is sent or checkpointed past it.
								      bool blnSent = false;
								      while(!blnSent && !mblnArmEngineHasBeenRequestedToStopped)
								      try
								      {
                                          if(mudoLogSend.OutputType=="UDP")
									      {
										      // Builds the client here if none was built at thread
										      // start, for example when OutputType was not yet UDP
										      // then.
										      if(client==null)
											      {
													client=new Client();
													client.Port=mintport;
													client.HostIp=mstrHostIP;
													level=1;
													facility=4;
                                                }
										      strevent = udoAuditedRecord.Description;							
										      client.Send(new UDPMessage(level, facility, strevent));
                                          }								
									      else if(mudoLogSend.OutputType=="TCP")
									      {
										      if (tclient == null)
										      {									
											      tclient = new TCPClient();
											      tclient.Port = mintport;
											      tclient.HostIp = mstrHostIP;
										      }							
										      strevent = udoAuditedRecord.Description;
										      tclient.SendTCP(new TCPMessage(level, facility, strevent)) ;										
									      }													
									      				
									      // Counted only after a send call returns without
									      // throwing.
									      counter++;
									      blnSent = true;
								      }
								      catch (Exception exc)
								      {                                          
									      SPLog.Log("BLBSP::AuditThread: Error while trying to send message. Exception: "
										      + exc.ToString(), TraceLevel.Error);
									      // The pause ends early if StopAudit sets the event, and
									      // the loop then stops retrying; a Set with no waiter
									      // makes the next wait return immediately once.
									      mmreTheWaitforNextRead.WaitOne(1000,false);
								      }	

								      // Runs after every record, including one whose send was
								      // abandoned by a stop request.
								      if(counter > mudoNoOfRecords)
								          {
									          // Throttles sending by one second per batch,
									          // shortened by a stop request.
									          mmreTheWaitforNextRead.WaitOne(1000,false);									
									          counter = 0;
									          // Stored as a UTC string so that the next StartAudit
									          // parses it into the cut-off used by
									          // EventLogEntryProcessingInquirer.
									          mudoLogSend.ReadFrom = udoAuditedRecord.LogDate.ToUniversalTime().ToString();
									          mudoLogSend.RecordIndex = udoAuditedRecord.RecordNumber.ToString();
									          objdb.WritetoXMLFile(mudoLogSend.ConfigFile,mudoLogSend);
                    						         }							
							      }
							      catch (Exception exc)
							      {							
								      SPLog.Log("BLBSP::AuditThread: Error while trying to send message. Exception: "
									      + exc.ToString(), TraceLevel.Error);
							      }

                                    try
							      {
								      // Each record is disposed once its send and checkpoint are
								      // done; a failure while disposing is ignored.
								      udoAuditedRecord.Dispose();
							      }							
							      catch{}
							      
						      }

                              }
                              catch(Exception exc)
                              {
                                    SPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread inside the loop while(!mblnArmEngineHasBeenRequestedToStopped). Exception is:" + exc.ToString()
                                          ,TraceLevel.Error);
                              }
				      }

                              // Once the queue is drained the waiting and processing counters are
                              // reset to 0 until the next signal.
                              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntriesWaitingToBeProcessedIndex,mudoAvailableEventsList.Count, false);
                              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntryWaitingTimeIndex,0, false);
                              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntriesWaitingToBeFilteredIndex,0, false);
                              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntriesWaitingToBeSavedToDiskIndex,0, false);
                              PELNETOPerformanceCounters.UpdateCounterValue(mCountEventLogEntryProcessingTimeIndex,0, false);                               
			      }
                    catch(Exception exc)
                    {                         
                          // Catching here keeps the thread in its loop after an unexpected error,
                          // so it goes back to waiting.
                          SPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread inside the loop while(!mblnArmEngineHasBeenRequestedToStopped). Exception is:" + exc.ToString()
                          ,TraceLevel.Error);
                    }
		}
		      
		      // Code below will be executed only when the mblnArmEngineHasBeenRequestedToStopped is set to true.	
		      mArmEngineHasStopped.Set();
	}
	      catch(Exception exc)
	      {
		      // An exception outside the loop, such as one while building a client, ends the
		      // thread.
		      SPLog.Log("BLBSP::AuditThread: Error occured in the AuditThread. Exception is:" + exc.ToString()
			      ,TraceLevel.Error);
	      }

		SPLog.Log("BLBSP::AuditThread: Exiting the method", TraceLevel.Verbose);

        }	
    }
}
