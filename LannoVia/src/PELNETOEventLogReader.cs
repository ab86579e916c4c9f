using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Welvatec.LTAuditor.Windows.Auditing.Utilities;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.FileSystem;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;

namespace LannoVia
{
	/// <summary>
	/// Reads event log entries from one event log.
	/// </summary>
	public class PELNETOEventLogReader
	{
		public bool IsGetMessage
		{
			get { return mblnGetMessage; }
			set { mblnGetMessage = value; }
		}
		public bool IsTranslateReplacementStrings
		{
			get { return mblnTranslateReplacementStrings; }
			set { mblnTranslateReplacementStrings = value; }
		}

		public int Threshold
		{
			get { return mintThreshold; }
			set { mintThreshold = value; }
		}
		
		public static bool IsSendingEvtsToConsumer
		{
			get{return PELNETOEventLogManager.CanSendEventsToConsumer;}
		}

		public static bool IsProcessUnreadEvents
		{
			get { return mIsProcessUnreadEvents; }
			set { mIsProcessUnreadEvents = value; }
		}
		
		#region construction / destruction
		/// <summary>
		/// It initializes the static state of the PELNETOEventLogReader class.
		/// </summary>
		static PELNETOEventLogReader ()
		{
			ELMLog.Log("PELNETOEventLogReader::PELNETOEventLogReader: Entered the method", System.Diagnostics.TraceLevel.Verbose);

			//Configure the folder where the archived event log files (those with a '.evt' extension)
			//will be copied to:
			string folderWhereCurrentAgentExecutableIsLocated;
			//If we are here, this method needs to configure the folder in the var that returns it;
			folderWhereCurrentAgentExecutableIsLocated= Application.ExecutablePath;
			folderWhereCurrentAgentExecutableIsLocated=Path.GetDirectoryName(folderWhereCurrentAgentExecutableIsLocated);
			// This cuts the last folder off the executable's directory. For example, C:\Prog\Bin
			// becomes C:\Prog, so the archive folder is C:\Prog\Agent\Native Event Logs, beside
			// the executable's folder rather than inside it.
			folderWhereCurrentAgentExecutableIsLocated=folderWhereCurrentAgentExecutableIsLocated.Substring(0,folderWhereCurrentAgentExecutableIsLocated.LastIndexOf(Path.DirectorySeparatorChar,folderWhereCurrentAgentExecutableIsLocated.Length-1));
			mstrNativeEventLogsFolder = folderWhereCurrentAgentExecutableIsLocated + @"\Agent\Native Event Logs";
			
			ELMLog.Log("PELNETOEventLogReader::PELNETOEventLogReader: The 'Native Event Logs' folder is at: " + mstrNativeEventLogsFolder, System.Diagnostics.TraceLevel.Verbose);

			try
			{
				//delete & re-create the 'Native Event Logs' folder:
				BLDDirectoryHandler.DeleteFolder(mstrNativeEventLogsFolder);
				BLDDirectoryHandler.CreateFolder(mstrNativeEventLogsFolder);
			}
			catch(Exception ex)
			{
				ELMLog.Log("PELNETOEventLogReader::PELNETOEventLogReader: Error while attempting to create the folder: " + mstrNativeEventLogsFolder + ". Exception: " + ex.ToString(), System.Diagnostics.TraceLevel.Error);
				// On failure, the folder path becomes empty and the type still finishes loading.
				// Later archive file names are then built from an empty folder prefix.
				mstrNativeEventLogsFolder=string.Empty;
			}

			ELMLog.Log("PELNETOEventLogReader::PELNETOEventLogReader: Exiting the method", System.Diagnostics.TraceLevel.Verbose);
		}
		#endregion

		#region instantiation
		/// <summary>
		/// Creates an instance of the PELNETOEventLogReader class
		/// </summary>
		public PELNETOEventLogReader()
		{
			//Triggered when an event log reader thread needs to stop
			//or it is allowed to send event log entries to the consumer of the event log.
			//That means that either the event log monitor has been stopped or
			//events can be sent to the consumer again:
			mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer=new WaitHandle[]{mmreTheThreadHasBeenRequestedToStop, PELNETOEventLogManager.EventsCanBeSentToConsumerNotification};
		}
		#endregion

		#region public methods
		/// <summary>
		/// Starts reading event log entries from an event log.
		/// </summary>
		/// <param name="pstrLogName">The name of the event log to read its entries from</param>
		/// <param name="plngResumeAfterRecord">The record number of the last entry already handled (a checkpoint); 0 or less for none</param>
		/// <returns></returns>
		public bool Start(string pstrLogName,PELNETOThreadSafeLinkList pudoEventsCollection,AutoResetEvent pEvent,long plngResumeAfterRecord=-1)
		{
			mlngResumeAfterRecord=plngResumeAfterRecord;
			bool blnMethodResult=false;

			ELMLog.Log("PELNETOEventLogReader::Start: Entered the method",TraceLevel.Verbose);

			// The stop flag and the events of the last Stop are cleared so that a reader can be
			// started again after Stop, and the thread counts as active from here on, so that a
			// later Stop waits until this thread has ended.
			mblnStopWasRequested=false;
			mmreTheThreadHasBeenRequestedToStop.Reset();
			mmreTheEvtLogReaderThreadHasStopped.Reset();
			mmreTheArchiveEvtLogReaderThreadHasStopped.Reset();
			mblnTheEventLogReaderThreadIsActive=true;

			// Both must be assigned before the thread starts, because the thread uses them without
			// checking for null.
			mNotifyCallerEvent=pEvent;
			mudoEventsCollection=pudoEventsCollection;

			mthrEventLogReaderThread= new Thread(new ThreadStart(EventLogReaderThread));
			
			//Set the parameters for the mudoEventLogAccess object:
			mudoEventLogAccess.IsGetMessage=mblnGetMessage;
			mudoEventLogAccess.LogName=pstrLogName;

			mthrEventLogReaderThread.Name="Event Log Reader Thread: " + pstrLogName;

			ELMLog.Log("PELNETOEventLogReader::Start: A reader was started for event log: " + pstrLogName,TraceLevel.Verbose);

			// Highest priority lets the reader keep up with busy logs. The sleeps in its loops
			// keep it from hogging the CPU.
			mthrEventLogReaderThread.Priority=ThreadPriority.Highest;

			mthrEventLogReaderThread.Start();

			blnMethodResult=true;
			ELMLog.Log("PELNETOEventLogReader::Start: Exiting the method",TraceLevel.Verbose);

			return blnMethodResult;
		}

		/// <summary>
		/// Stops reading the event log entries.
		/// </summary>
		public void Stop()
		{
			ELMLog.Log("PELNETOEventLogReader::Stop: Entered the method",TraceLevel.Verbose);

			// The flag is set before the event. Loops that poll the flag and archive threads
			// blocked in WaitAny both see the request.
			mblnStopWasRequested=true;

			//Signal the threads to stop:
			mmreTheThreadHasBeenRequestedToStop.Set();

			//Wait until the reader thread stops:
			if(mblnTheEventLogReaderThreadIsActive)
			{
				ELMLog.Log("PELNETOEventLogReader::Stop: Will wait for the reader thread to stop",TraceLevel.Verbose);
				mmreTheEvtLogReaderThreadHasStopped.WaitOne();
				ELMLog.Log("PELNETOEventLogReader::Stop: The reader thread has stopped",TraceLevel.Verbose);
			}

			//Wait until the reader of the backup of the event log file thread has stopped:
			if(mblnTheArchiveEventLogReaderThreadIsActive)
			{
				ELMLog.Log("PELNETOEventLogReader::Stop: Will wait for the archive event log reader thread to stop",TraceLevel.Verbose);
				mmreTheArchiveEvtLogReaderThreadHasStopped.WaitOne();
				ELMLog.Log("PELNETOEventLogReader::Stop: The archive event log reader thread has stopped",TraceLevel.Verbose);
			}

			ELMLog.Log("PELNETOEventLogReader::Stop: Exiting the method",TraceLevel.Verbose);
		}
		#endregion

		#region private methods
		private void EventLogReaderThread()
		{
			long lntNewestRecordNumber = 0;
			long lntLastIndexRead = 0;
			long lntLastRecordFromWhereToReadEventLogEntries;
			TELLENOREventLogEntry[] ludoEventLogEntries = null;

			LastRecordProcessed lastRecordProcessed=new LastRecordProcessed();

			try
			{
				ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Entered the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

				mblnTheEventLogReaderThreadIsActive=true;
				PELNETOPerformanceCounters.ReportThreadID("Event log reader for event log: " + mudoEventLogAccess.LogName,Thread.CurrentThread.ManagedThreadId);

				ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Will attempt to open the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
				if(!mudoEventLogAccess.Open())
				{
					ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The event log: " + this.mudoEventLogAccess.LogName + " could not be opened. The reader thread will stop. Exiting the method",TraceLevel.Error);
					return;
				}
				else
					ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The event log: " + this.mudoEventLogAccess.LogName + " was opened successfully",TraceLevel.Verbose);

				// The checkpoint given to Start, or -1: no position is known yet.
				// GetRecordNumberOfFirstEventLogEntryToRead treats any value of 0 or less as
				// unassigned and picks a fresh starting record.
				lastRecordProcessed.RecordIndex=mlngResumeAfterRecord;
				// For a checkpoint, take the time of that record, so that the first read goes on
				// after it; a record the log no longer holds leaves the time unset (read from the oldest).
				if(lastRecordProcessed.RecordIndex>0)
				{
					long lngLastIndex=-1;
					TELLENOREventLogEntry[] ludoCheckpoint=mudoEventLogAccess.ReadEventLogRecords(lastRecordProcessed.RecordIndex,lastRecordProcessed.RecordIndex,ref lngLastIndex);
					if(lngLastIndex>=0)
						lastRecordProcessed.RecordUtcDateTime=ludoCheckpoint[0].TimeGenerated.ToUniversalTime();
				}
				bool theEventLogWasClearedAtLeastOnce=false;

				//loop until no more events can be read and the thread has stopped:
				while(!mblnStopWasRequested)
				{
					// A configured value of 0 or less falls back to the fixed one-second pause.
					if(PELNETOEventLogManager.ReaderThreadSleepIntervalInMilliseconds>0)
					{
						ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread:The EventLogReaderThread thread will sleep for " + PELNETOEventLogManager.ReaderThreadSleepIntervalInMilliseconds.ToString() + " miliseconds.",System.Diagnostics.TraceLevel.Verbose);
						Thread.Sleep(PELNETOEventLogManager.ReaderThreadSleepIntervalInMilliseconds);
					}
					else
					{
						//sleep for 1 seconds at the start of every loop so that CPU resources are not used up too much:
						ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread:The EventLogReaderThread thread will sleep for 1000 miliseconds.",System.Diagnostics.TraceLevel.Verbose);
						Thread.Sleep(1000);
					}


					//don't read new event log entries while the events collection
					//does not accept new entries:
					if(this.mudoEventsCollection.DoNotAdd)
					{
						//nothing to do; the loop sleeps and checks again
					}
					else
					{
						//This thread has been asked to stop, so don't even try to
						//read new event log entries anymore and stop this thread,
						//to cease using memory and CPU resources:
						if(mblnStopWasRequested)
						{
							ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The thread has been asked to stop",TraceLevel.Verbose);
							break;
						}
						else
						{
							// The "stopped sending" signal is raised here only when no archive
							// reader is running. Otherwise the archive thread raises it from its
							// own wait.
							if(!PELNETOEventLogManager.CanSendEventsToConsumer)
							{
								//signal that this thread has stopped sending event log entries to the consumer of the event log:
								if(!this.mblnTheArchiveEventLogReaderThreadIsActive)
									mareTheReaderHasStoppedSendingEvtsToConsumer.Set();
	
								ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The thread has been asked to stop sending event log entries to the consumer of the event log: " + this.mudoEventLogAccess.LogName + ", so they it will go back to sleep for 1 second",TraceLevel.Verbose);
							}
							else if(this.mblnTheArchiveEventLogReaderThreadIsActive)
							{
								//If the archive reader thread is reading events from an .evt archived file (backup),
								//this reader shouldn't read records from the event log, because this would mean that the events
								//would be read out of order, so let this thread sleep and try again later:
								ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The archive events reader thread is sending event log entries to the consumer of the event log: " + this.mudoEventLogAccess.LogName + ", so go back to sleep for 1 second",TraceLevel.Verbose);
							}
							else
							{
								if(!mudoEventLogAccess.IsOpen())
								{
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The event log: " + this.mudoEventLogAccess.LogName + " is not open. Will attempt opening it",TraceLevel.Verbose);
									if(!mudoEventLogAccess.Open())
									{
										ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The event log: " + this.mudoEventLogAccess.LogName + " could not be opened. No event log entries will be read from it, but this thread will attempt to open it later",TraceLevel.Error);
										// This skips to the next cycle, which sleeps again first,
										// so a log that cannot be opened is retried about once per
										// sleep interval.
										continue;
									}
									else
									{
										ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The event log: " + this.mudoEventLogAccess.LogName + " was opened successfully",TraceLevel.Verbose);
									}
								}

								//Get the record number of the first event log entry to retrieve
								try
								{
									// This is worked out again on every outer cycle, because the
									// log may have been cleared, overwritten or reopened since the
									// last batch.
									lntLastRecordFromWhereToReadEventLogEntries=GetRecordNumberOfFirstEventLogEntryToRead(theEventLogWasClearedAtLeastOnce, lastRecordProcessed);
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The record number of the first event log entry to read from the event log: " + this.mudoEventLogAccess.LogName + " is: " + lntLastRecordFromWhereToReadEventLogEntries,TraceLevel.Verbose);
								}
								catch(Exception ex)
								{
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Error while trying to retrieve the record number of the first event log entry to read from the event log: " + this.mudoEventLogAccess.LogName + ". Exception: " + ex.ToString() + ". Will try again later",TraceLevel.Error);
									continue;
								}

								//get the record number of the newest event log entry:
								try
								{                            
									lntNewestRecordNumber=this.mudoEventLogAccess.GetNewestRecordNumber();
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The newest event log entry for the event log: " + this.mudoEventLogAccess.LogName + " is: " + lntNewestRecordNumber,TraceLevel.Verbose);
								}
								catch(Exception ex)
								{
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Error while attempting to retrieve the newest event log entry for the event log: " + this.mudoEventLogAccess.LogName + ". Exception: " + ex.ToString(),TraceLevel.Error);
									continue;
								}

								// A newest record number of 0 is treated as "nothing readable".
								// Reading is retried on the next cycle instead of starting at
								// record 0.
								if(lntNewestRecordNumber==0)
								{
									//the newest event log entry is reported as record number 0,
									//which really should not be processed, so sleep
									//and let the thread cycle again:
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The record number of the newest event log entry could not be retrieved from the event log: " + this.mudoEventLogAccess.LogName + ". Will go to sleep and try again later",TraceLevel.Error);
									continue;
								}
								else if(lntNewestRecordNumber==lastRecordProcessed.RecordIndex && lastRecordProcessed.RecordIndex>0)
								{
									//there are no more event log entries to read from the event log, so
									//go to sleep and check again later:
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The newest event log entry for the event log: " + this.mudoEventLogAccess.LogName + " is the last one we read before, so go to sleep and try again later",TraceLevel.Verbose);
									continue;
								}
								else if(lntLastRecordFromWhereToReadEventLogEntries>lntNewestRecordNumber)
								{
									//it's alright to get lntLastRecordFromWhereToReadEventLogEntries
									//to be equal to lntNewestRecordNumber, but if it's greater, then that
									//indicates that the event log entries are being overwritten in the
									//event log or that it has been cleared:
									ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The number of the event log entry to read from the event log: " + this.mudoEventLogAccess.LogName + ": " + lntLastRecordFromWhereToReadEventLogEntries + " is greater than the newest one: " + lntNewestRecordNumber + ". This uses to happen when the event log entries are being overwritten in the event log or when it has been cleared. Will go to sleep and try again later",TraceLevel.Verbose);
									// After this reset, the next call chooses the newest record,
									// or the oldest one when the cleared flag is set.
									lastRecordProcessed.RecordIndex=-1;
									continue;
								}
								else
								{
									// Each pass through this loop handles one batch. Between
									// batches the loop checks for a stop request and sleeps for
									// the configured interval.
									while(lntLastRecordFromWhereToReadEventLogEntries<=lntNewestRecordNumber)
									{
										//process all the event log entries, 100 at a time to avoid
										//getting into memory shortage, where less entries are processed
										//at a time

										//check if the thread is being asked to stop execution.
										//If it's being asked to stop, it will go to its Finally block
										//so that any cleanup code is performed and the thread will
										//stop:
										if(mblnStopWasRequested)
										{
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The thread has been asked to stop",TraceLevel.Verbose);
											break;
										}

										ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Trying to read the event log entries between: " + lntLastRecordFromWhereToReadEventLogEntries + " and: " + lntNewestRecordNumber + " from the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

										ludoEventLogEntries=null;

										long lngReadUpToThisEventRecord;
										// Both ends of the window are inclusive, so one batch can
										// hold up to EVENT_LOG_ENTRIES_TO_READ + 1 records. For
										// example, with a start of 250 and a newest record of 400,
										// this batch reads 250 to 350 (101 records). With a start
										// of 390, it is capped at 400 and reads 11 records.
										if(lntLastRecordFromWhereToReadEventLogEntries+EVENT_LOG_ENTRIES_TO_READ>lntNewestRecordNumber)
											lngReadUpToThisEventRecord=lntNewestRecordNumber;
										else
											lngReadUpToThisEventRecord=lntLastRecordFromWhereToReadEventLogEntries+EVENT_LOG_ENTRIES_TO_READ;

										ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Will read event log entries from: " + lntLastRecordFromWhereToReadEventLogEntries + " to: " + lngReadUpToThisEventRecord + " from the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
										//Read event log entries lntLastRecordFromWhereToReadEventLogEntries through lngReadUpToThisEventRecord:
										try
										{
											//initialize the var where the number
											//of event log entries has been read from
											//the event log would get assigned:
											lntLastIndexRead=-1;	
											// The ref argument comes back as the zero-based index
											// of the last entry in the returned array, not as a
											// count. A value of 4 means five entries were read,
											// and -1 means none. That is why the logs add 1 to it.
											ludoEventLogEntries=this.mudoEventLogAccess.ReadEventLogRecords(lntLastRecordFromWhereToReadEventLogEntries,lngReadUpToThisEventRecord,ref lntLastIndexRead);
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: " + (lntLastIndexRead+1) +  " event log entries were read from the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
										}
										catch(Exception ex)
										{
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Error while trying to read: " + (lngReadUpToThisEventRecord-lntLastRecordFromWhereToReadEventLogEntries+1).ToString()  + " records , starting at the event log entry: " + lntLastRecordFromWhereToReadEventLogEntries  + " from the event log: " + this.mudoEventLogAccess.LogName + ". Will go to sleep and will try again later. Exception: " + ex.ToString(),TraceLevel.Error);
											// A read error ends only this batch loop. The outer
											// loop sleeps and starts again from the last saved
											// position.
											break;
										}

										// Only a negative index means nothing was read. An index
										// of 0 still means one entry.
										if(lntLastIndexRead<0)
										{
											//no event log entries were read, so go to sleep
											//and try again later:
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: No event log entries were read from the event log: " + this.mudoEventLogAccess.LogName + ", while trying to read: " + (lngReadUpToThisEventRecord-lntLastRecordFromWhereToReadEventLogEntries+1).ToString()  + " records , starting at the event log entry: " + lntLastRecordFromWhereToReadEventLogEntries + ". Will go to sleep and will try again later",TraceLevel.Error);
											break;
										}

										//process the event log entries that were read.
										//Only do this if there is infact at least one event log
										//entry read:
										try
										{
											//Get the TimeGenerated of the last record read:
											lastRecordProcessed.RecordUtcDateTime=ludoEventLogEntries[lntLastIndexRead].TimeGenerated.ToUniversalTime();

											//Get the record number of the last event log read (this is what lntLastIndexRead variable holds);
											//this value is used as the start record for the next iteration:
											lastRecordProcessed.RecordIndex=ludoEventLogEntries[lntLastIndexRead].RecordNumber;

											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The record number of the last event log entry read from the event log: " + this.mudoEventLogAccess.LogName + " is: " + lastRecordProcessed.RecordIndex + ". This event log entry was generated at: " + lastRecordProcessed.RecordUtcDateTime.ToLocalTime().ToString(),TraceLevel.Verbose);
										}
										catch(Exception ex)
										{
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Error while trying to access the event log entry in the offset: " + lntLastIndexRead + " of the ludoEventLogEntries array. Exception: " + ex.ToString(),TraceLevel.Error);

											//advance the record number of the last record processed
											//by the offset of the last record read:
											lastRecordProcessed.RecordIndex=lastRecordProcessed.RecordIndex+lntLastIndexRead;

											//since there was an error trying to access the ludoEventLogEntries,
											//reset the date&time of the last event log entry processed:
											lastRecordProcessed.RecordUtcDateTime=new DateTime();

											break;
										}

										//check if this is the profile of security logs, to turn on
										//the "Process unread events"
										if(IsProcessUnreadEvents)
										{
											//Make sure that the event log is the security log.
											if(mudoEventLogAccess.LogName.ToLower().Trim() == "security")
											{
												string strLastEventRecordXmlFilePath;
												//log the last evt record
												//This is the path of XML file maintains the readed info for security events.
												strLastEventRecordXmlFilePath = Application.StartupPath+@"\"+"LastevtRecord.xml";
												try
												{
													if(File.Exists(strLastEventRecordXmlFilePath))
													{
														//Update the last evt file
														ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: LastevtRecord File exists so updating LastevtRecord file.",TraceLevel.Error);
														XmlDocument ludoXMLDocument=new XmlDocument();
														// With no resolver, no external DTDs or entities are
														// fetched while the file loads.
														ludoXMLDocument.XmlResolver=null;
														ludoXMLDocument.Load(strLastEventRecordXmlFilePath);

														//Update the document with the details
														//1. Update the last record index
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordIndex").InnerText = lastRecordProcessed.RecordIndex.ToString();
														//2. Update the year
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Year").InnerText = lastRecordProcessed.RecordUtcDateTime.Year.ToString();
														//3. Update the month
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Month").InnerText = lastRecordProcessed.RecordUtcDateTime.Month.ToString();
														//4. update the Day
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Day").InnerText = lastRecordProcessed.RecordUtcDateTime.Day.ToString();
														//5. update the Hours
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Hour").InnerText =lastRecordProcessed.RecordUtcDateTime.Hour.ToString();
														//6. Update Minutes
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Minute").InnerText =lastRecordProcessed.RecordUtcDateTime.Minute.ToString();
														//7. Update Seconds
														ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Second").InnerText =lastRecordProcessed.RecordUtcDateTime.Second.ToString();
														
														ludoXMLDocument.Save(strLastEventRecordXmlFilePath);
														ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: LastevtRecord file updated successfully.",TraceLevel.Error);
													}
													else
													{
														//Create the last evt file and do update
														ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: LastevtRecord File not exists so creating LastevtRecord file.",TraceLevel.Error);
														
														//Create the XML file
														XmlTextWriter ludoXmlTextWriter= new XmlTextWriter(strLastEventRecordXmlFilePath,null);//this is a neater way to create xml document
														ludoXmlTextWriter.Formatting=Formatting.Indented;

														ludoXmlTextWriter.WriteStartElement("LastEventRecordDetail");
														ludoXmlTextWriter.WriteElementString("LastEventRecordIndex",lastRecordProcessed.RecordIndex.ToString());
														//add the LastEventRecordUTCDateTime child element and create its child elements:
														ludoXmlTextWriter.WriteStartElement("LastEventRecordUTCDateTime");
														// Only whole seconds are stored. Any finer part of
														// the time is lost when the value is read back.
														ludoXmlTextWriter.WriteElementString("Year",lastRecordProcessed.RecordUtcDateTime.Year.ToString());
														ludoXmlTextWriter.WriteElementString("Month",lastRecordProcessed.RecordUtcDateTime.Month.ToString());
														ludoXmlTextWriter.WriteElementString("Day",lastRecordProcessed.RecordUtcDateTime.Day.ToString());
														ludoXmlTextWriter.WriteElementString("Hour",lastRecordProcessed.RecordUtcDateTime.Hour.ToString());
														ludoXmlTextWriter.WriteElementString("Minute",lastRecordProcessed.RecordUtcDateTime.Minute.ToString());
														ludoXmlTextWriter.WriteElementString("Second",lastRecordProcessed.RecordUtcDateTime.Second.ToString());

														ludoXmlTextWriter.WriteEndElement();
														ludoXmlTextWriter.WriteEndElement();

														ludoXmlTextWriter.Flush();
														ludoXmlTextWriter.Close();
														
														ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: LastevtRecord file created successfully.",TraceLevel.Error);
													}
												}
												catch(Exception e)
												{
													ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: ProcessUnreadEvents is enabled.Error: "+e.Message,TraceLevel.Error);
												}
											}
										}
										//Send the recently read event log entries to the
										//consumer of the event log, i.e. the object that will
										//process the event log entries
										ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: " + ludoEventLogEntries.Length + " event log entries were sent to the consumer of the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
										// The push must come before Set, so the consumer finds the
										// batch once it wakes.
										this.mudoEventsCollection.Push(ludoEventLogEntries);
										mNotifyCallerEvent.Set();//call the consumer of the event log on its reference:

										// The next batch starts right after the record number
										// taken from the last entry actually returned, not after
										// lngReadUpToThisEventRecord. Gaps in the record numbers
										// therefore do not skip entries.
										lntLastRecordFromWhereToReadEventLogEntries=lastRecordProcessed.RecordIndex + 1;
										
										//make this loop sleep a bit to give the OS time to work between iterations
										if(PELNETOEventLogManager.ReaderThreadWhileLoopSleepIntervalInMilliseconds>0)
										{
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The loop inside the EventLogReaderThread thread will sleep for " + PELNETOEventLogManager.ReaderThreadWhileLoopSleepIntervalInMilliseconds.ToString() + " miliseconds.",TraceLevel.Verbose);
											Thread.Sleep(PELNETOEventLogManager.ReaderThreadWhileLoopSleepIntervalInMilliseconds);
										}
										else
										{
											ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: The loop inside the EventLogReaderThread thread will not sleep.",TraceLevel.Verbose);
										}
									
									}//end while loop
								}//end else
							}//end else the reader can send events to the consumer
						}
					}//end conditional checking for mblnStopWasRequested
				}//end while loop
			}
			finally
			{
				//Make sure the event log is closed, so that it
				//can be deleted by the event log archive management thread later down the line:
				if(mudoEventLogAccess!=null && mudoEventLogAccess.IsOpen())
				{
					ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Will close the event log: " + mudoEventLogAccess.LogName,TraceLevel.Verbose);
					try
					{
						mudoEventLogAccess.Close();
					}
					catch(Exception ex)
					{
						ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Error while trying to close the event log: " + mudoEventLogAccess.LogName + ". Exception: " + ex.ToString(),TraceLevel.Error);
					}
				}
				// These run whatever way the thread ends, so Stop is never left waiting on
				// mmreTheEvtLogReaderThreadHasStopped.
				mblnTheEventLogReaderThreadIsActive=false;
				this.mmreTheEvtLogReaderThreadHasStopped.Set();
				// This wakes anyone waiting for the reader to stop sending, even if the thread
				// ended in the middle of sending a batch.
				this.mareTheReaderHasStoppedSendingEvtsToConsumer.Set();//in case the thread was stopped while it was sending event log entries to the consumer, make this method exit its waiting state

				ELMLog.Log("PELNETOEventLogReader::EventLogReaderThread: Exiting the method",TraceLevel.Verbose);
			}			
		}

		/// <summary>
		/// Checks if the event log needs to be archived becuase its size
		/// has exceeded the configured threshold, and if it exceeds
		/// it then it backs it up and launches another thread which will
		/// read the event log entries of the backup file.
		/// </summary>
		/// <param name="numberOfLastEventLogRecordReadAndProcessed"></param>
		/// <returns></returns>
		private bool ArchiveEventLogIfExceedingThreshold(int numberOfLastEventLogRecordReadAndProcessed)
		{
			string ststrArchivedEventLogName;
			stEventLogStruct ludoTheEventLogStructToPush;

			bool blnMethodResult=false;

			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: Entered the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

			//check if the thread is being asked to stop execution.
			//If it's being asked to stop, it will go to the EventLogReaderThread
			//function finally block where cleanup will happen
			//and it will stop:
			if(mblnStopWasRequested)
			{
				ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The thread has been requested to stop",TraceLevel.Verbose);
				return false;
			}

			//check if the threshold has been exceeded for the current file size limit
			//of the event log, if it has, then take its backup, remove all records
			//from it (clear it) and queue a thread pool thread to read the records
			//of the backup .evt file.

			//only if a threshold for the event log has been set
			//should this code be ran:
			if(mintThreshold<=0)
				return false;
			
			// This log divides by EventLogMaxSize, so a maximum size of 0 would throw here before
			// the comparison is made.
			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The threshold for the event log: " + this.mudoEventLogAccess.LogName + " is: " + this.mintThreshold.ToString() + " and it is currently at the: " + (mudoEventLogAccess.EventLogCurrentSize*100/mudoEventLogAccess.EventLogMaxSize) + " % of its capacity",TraceLevel.Verbose);
			
			// Integer arithmetic, with the multiply done before the divide. For example, a maximum
			// size of 20,000,000 with a threshold of 80 gives 16,000,000, and a current size at or
			// above that triggers the backup.
			if(mudoEventLogAccess.EventLogCurrentSize>=mudoEventLogAccess.EventLogMaxSize*(mintThreshold)/100)
			{
				// The timestamp in the file name keeps successive backups of the same log apart.
				// The zip step later reuses this name without its extension.
				ststrArchivedEventLogName=mstrNativeEventLogsFolder  + "\\" + mudoEventLogAccess.LogName + PELNETODateTimeHelper.ToDateTimeString(DateTime.Now)+ ".evt";
				ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: Will backup the event log: " + this.mudoEventLogAccess.LogName + " to: " + ststrArchivedEventLogName,TraceLevel.Verbose);
				blnMethodResult=mudoEventLogAccess.BackupAndClear(ststrArchivedEventLogName);
				if(blnMethodResult)
				{
					ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The event log: " + this.mudoEventLogAccess.LogName + " was successfully backed up to: " + ststrArchivedEventLogName + ". It will be put in the list of backup files to be processed",TraceLevel.Verbose);

					ludoTheEventLogStructToPush=new stEventLogStruct();
					// The last record already sent is stored with the backup. The archive reader
					// then starts after it and does not send anything twice.
					ludoTheEventLogStructToPush.stintLastEventLogRecord=numberOfLastEventLogRecordReadAndProcessed;
					ludoTheEventLogStructToPush.ststrArchivedEventLogName=ststrArchivedEventLogName;
					//save the stEventLogStruct value in a linked list which will
					//be processed by the backup event log reader thread:
					mudoArchivedEventLogFiles.Push(ludoTheEventLogStructToPush);
				}
				else
					ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: An error occurred while trying to backup the event log: " + this.mudoEventLogAccess.LogName + ". It could not be backed up to: " + ststrArchivedEventLogName,TraceLevel.Error);
				
				// The close and reopen happen only after a successful backup and clear, so the
				// handle then points at the emptied log.
				if(blnMethodResult)
				{
					//Close the event log and open it again, so that the new
					//event log entries can be retrieved from it:
					if(mudoEventLogAccess.Close())
					{
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The event log: " + this.mudoEventLogAccess.LogName + " was closed successfully",TraceLevel.Verbose);

						//The event log was closed successfully, so it can be opened again,
						//so that the new event log entries can be retrieved from it:
						if(mudoEventLogAccess.Open())
							ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The event log: " + this.mudoEventLogAccess.LogName + " was opened successfully",TraceLevel.Verbose);
						else
							ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The event log: " + this.mudoEventLogAccess.LogName + " could not be opened",TraceLevel.Error);
					}
					else
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: The event log: " + this.mudoEventLogAccess.LogName + " could not be closed",TraceLevel.Error);

					//Launch a thread to read the backed up event log entries,
					//if the archive reader thread is not already active:
					if(!this.mblnTheArchiveEventLogReaderThreadIsActive)
					{
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: Will launch a thread to read from the backup files for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
						ThreadPool.QueueUserWorkItem(new WaitCallback(EventLogArchiveReaderThread));
					}
				}
			}//end if(mudoEventLogAccess.EventLogCurrentSize>=mudoEventLogAccess.EventLogMaxSize*(mintThreshold)/100)
			
			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogIfExceedingThreshold: Exiting the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

			return blnMethodResult;
		}

		/// <summary>
		/// Checks if the event log needs to be archived becuase its size
		/// is reaching to its max limit of the record number, and if it exceeding
		/// to its max limit (2147000000) then it backs the event log and clears it
		/// and launches another thread which will read the event log entries of the backup file.
		/// </summary>
		/// <param name="numberOfLastEventLogRecordReadAndProcessed"></param>
		/// <returns></returns>
		private bool ArchiveEventLogBeforeExceedingRecNoOverLimit(int numberOfLastEventLogRecordReadAndProcessed)
		{
			long lngNewestRecordNumber = 0; // NewestRecordNumber of the event log
			string strBackedEventLogName;
			stEventLogStruct ludoTheEventLogStructToPush;

			bool blnMethodResult=false;

			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: Entered the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

			//check if the thread is being asked to stop execution.
			//If it's being asked to stop, it will go to the EventLogReaderThread
			//function finally block where cleanup will happen
			//and it will stop:
			if(mblnStopWasRequested)
			{
				ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The thread has been requested to stop",TraceLevel.Verbose);
				return false;
			}

			//check if the record is approaching to its max limit, if it does then takes its backup,
			//clear it and queue a thread pool thread to read the records of the backup .evt file.

			lngNewestRecordNumber = mudoEventLogAccess.GetNewestRecordNumber();
			// A newest record number of 0 is treated as "unknown", and nothing is archived.
			if (lngNewestRecordNumber == 0) return false;

			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit:  Newest record number of " + mudoEventLogAccess.LogName + " event log is : " + lngNewestRecordNumber.ToString(), System.Diagnostics.TraceLevel.Verbose);

			// The limit is just below Int32.MaxValue (2,147,483,647). That leaves 483,647 record
			// numbers of headroom, and values read back through int conversions stay in range.
			if (MAX_EVT_RECNO_TO_RESET <= lngNewestRecordNumber)
			{
				EventLog.WriteEntry("LT Auditor+", "PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: " + mudoEventLogAccess.LogName + " event log is reaching to it's max limit. Taking the backup and clearing the event log.", EventLogEntryType.Warning);
				strBackedEventLogName=PELNETOEventLogReader.mstrNativeEventLogsFolder + "\\" + mudoEventLogAccess.LogName + PELNETODateTimeHelper.ToDateTimeString(DateTime.Now)+ ".evt";
				ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: Will backup the event log: " + mudoEventLogAccess.LogName + " to: " + strBackedEventLogName,TraceLevel.Verbose);
				blnMethodResult=mudoEventLogAccess.BackupAndClear(strBackedEventLogName);
				if(blnMethodResult)
				{
					ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The event log: " + mudoEventLogAccess.LogName + " was successfully backed up to: " + strBackedEventLogName + ". It will be put in the list of backup files to be processed.",TraceLevel.Verbose);

					ludoTheEventLogStructToPush=new stEventLogStruct();
					ludoTheEventLogStructToPush.stintLastEventLogRecord=numberOfLastEventLogRecordReadAndProcessed ;
					ludoTheEventLogStructToPush.ststrArchivedEventLogName=strBackedEventLogName;
					//save the stEventLogStruct value in a linked list which will
					//be processed by the backup event log reader thread:
					mudoArchivedEventLogFiles.Push(ludoTheEventLogStructToPush);
				}
				else
					ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: An error occurred while trying to backup the event log: " + mudoEventLogAccess.LogName + ". It could not be backed up to: " + strBackedEventLogName,TraceLevel.Error);
				
				if(blnMethodResult)
				{
					//Close the event log and open it again, so that the new
					//event log entries can be retrieved from it:
					if(mudoEventLogAccess.Close())
					{
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The event log: " + mudoEventLogAccess.LogName + " was closed successfully.",TraceLevel.Verbose);

						//The event log was closed successfully, so it can be opened again,
						//so that the new event log entries can be retrieved from it:
						if(mudoEventLogAccess.Open())
							ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The event log: " + mudoEventLogAccess.LogName + " was opened successfully.",TraceLevel.Verbose);
						else
							ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The event log: " + mudoEventLogAccess.LogName + " could not be opened.",TraceLevel.Error);
					}
					else
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: The event log: " + mudoEventLogAccess.LogName + " could not be closed.",TraceLevel.Error);

					//Launch a thread to read the backed up event log entries,
					//if the archive reader thread is not already active:
					if(!this.mblnTheArchiveEventLogReaderThreadIsActive)
					{
						ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: Will launch a thread to read from the backup files for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
						ThreadPool.QueueUserWorkItem(new WaitCallback(EventLogArchiveReaderThread));
					}
				}
			}//end if(MAX_EVT_RECNO_TO_RESET <= lngNewestRecordNumber)
			
			ELMLog.Log("PELNETOEventLogReader::ArchiveEventLogBeforeExceedingRecNoOverLimit: Exiting the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);

			return blnMethodResult;
		}

		/// <summary>
		/// Reads event log entries from .evt backup/archived file of the event log.
		/// </summary>
		/// <param name="state">Not used</param>
		private void EventLogArchiveReaderThread(object state)
		{
			long lntNewestRecordNumber = 0;
			long lntLastIndexRead = -1;
			long lntLastRecordFromWhereToReadEventLogEntries = 0;

			ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: Entered the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
			try
			{
				// The flag is set inside the thread, not when it is queued. Until this line runs,
				// the live reader and the archiving methods still see the archive reader as
				// inactive.
				mblnTheArchiveEventLogReaderThreadIsActive=true;
				//Report the thread ID to performance counters
				PELNETOPerformanceCounters.ReportThreadID("Archive event log file reader for event log: " + mudoEventLogAccess.LogName,Thread.CurrentThread.ManagedThreadId);

				//Loop while the mudoArchivedEventLogFiles has a record to process:
				while(mudoArchivedEventLogFiles.Count>0)
				{
					//check if the thread is being asked to stop execution.
					//If it's being asked to stop, it will go to its Finally block
					//so that any cleanup code is performed and the thread will
					//stop:
					if(mblnStopWasRequested)
					{
						ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been requested to stop.",TraceLevel.Verbose);
						break;
					}

					// This blocks until sending is allowed again or Stop is called. The stop check
					// at the top of the next pass handles the Stop case.
					if(!PELNETOEventLogManager.CanSendEventsToConsumer)
					{
						ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been requested to stop sending events to the consumer. It will sleep until requested to stop or allowed to keep sending events to the consumer",TraceLevel.Verbose);

						//signal that this thread has stopped sending event log entries to the consumer of the event log:
						this.mareTheReaderHasStoppedSendingEvtsToConsumer.Set();
						//wait until the reader is allowed to send event log entries to the consumer:
						WaitHandle.WaitAny(mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer);

						ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been awoken",TraceLevel.Verbose);
					}

					// The item is removed before the backup is opened. If the open fails, the
					// backup is dropped from the queue, and its file is neither read nor deleted.
					stEventLogStruct ludoEventLogStruct=(stEventLogStruct)mudoArchivedEventLogFiles.Pop();

					PELNETOEventLogAccess ludoArchivedPELNETOEventLogAccess=new PELNETOEventLogAccess();
					//set the right event log name to the event log:
					ludoArchivedPELNETOEventLogAccess.LogName=this.mudoEventLogAccess.LogName;
					//if the backup file has been opened successfully, then
					//read the event log entries contained in it:
					if(ludoArchivedPELNETOEventLogAccess.OpenBackup(ludoEventLogStruct.ststrArchivedEventLogName))
					{
						TELLENOREventLogEntry[] ludoEventLogEntries=null;

						lntLastRecordFromWhereToReadEventLogEntries=ludoArchivedPELNETOEventLogAccess.GetOldestRecordNumber();

						//if the oldest event log record in the backup file is
						//less than or equal to the last event record number
						//that was read by this reader from the current event log
						//the we take the last event record number that was
						//read and sent to the event log consumer and change
						//that to be the record number from where we should start
						//reading, since it is useless to read events that were already
						//read and sent to the consumer before:
						if(lntLastRecordFromWhereToReadEventLogEntries<=ludoEventLogStruct.stintLastEventLogRecord)
							lntLastRecordFromWhereToReadEventLogEntries=ludoEventLogStruct.stintLastEventLogRecord+1;
						
						lntNewestRecordNumber=ludoArchivedPELNETOEventLogAccess.GetNewestRecordNumber();
						// The index is reset per file, so a value left from the previous file
						// cannot pass as a successful read.
						lntLastIndexRead = -1;
						//while there are more records to read, do the following:
						while(lntLastRecordFromWhereToReadEventLogEntries<=lntNewestRecordNumber && !mblnStopWasRequested)
						{
							//pause this thread while the reader thread is not allowed to
							//send more event log entries to the consumer:
							if(!PELNETOEventLogManager.CanSendEventsToConsumer)
							{
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been requested to stop sending events to the consumer. It will sleep until requested to stop or allowed to keep sending events to the consumer",TraceLevel.Verbose);
								
								//signal that this thread has stopped sending event log entries to the consumer of the event log:
								this.mareTheReaderHasStoppedSendingEvtsToConsumer.Set();
								//wait until the reader is allowed to send event log entries to the consumer:
								WaitHandle.WaitAny(mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer);
								
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been awoken",TraceLevel.Verbose);
							}

							// This is checked again after the wait, because the wait also ends
							// when Stop is called.
							if(mblnStopWasRequested)
							{
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread for the event log: " + this.mudoEventLogAccess.LogName + " has been requested to stop.",TraceLevel.Verbose);
								break;
							}

							long lngReadUpToThisEventRecord;
							if(lntLastRecordFromWhereToReadEventLogEntries+EVENT_LOG_ENTRIES_TO_READ>lntNewestRecordNumber)
								lngReadUpToThisEventRecord=lntNewestRecordNumber;
							else
								lngReadUpToThisEventRecord=lntLastRecordFromWhereToReadEventLogEntries+EVENT_LOG_ENTRIES_TO_READ;
							
							//get records to read:
							try
							{
								ludoEventLogEntries=ludoArchivedPELNETOEventLogAccess.ReadEventLogRecords(lntLastRecordFromWhereToReadEventLogEntries,lngReadUpToThisEventRecord,
									ref lntLastIndexRead);
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: The Event Log Archive Reader thread has read: " + (lntLastIndexRead+1).ToString() + " records from: " + ludoEventLogStruct.ststrArchivedEventLogName,TraceLevel.Verbose);
							}
							catch(Exception ex)
							{
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread::Error while trying to read records from: " + lntLastRecordFromWhereToReadEventLogEntries + " to: " + lngReadUpToThisEventRecord + " from the event log backup file: " + ludoEventLogStruct.ststrArchivedEventLogName + ". Exception: " + ex.ToString(),TraceLevel.Error);
								ludoEventLogEntries=null;
								break;
							}

							// A batch is pushed only when at least one entry came back. An empty
							// read still moves the window forward.
							if(lntLastIndexRead>=0 && ludoEventLogEntries!=null)
							{
								//Send the recently read event log entries to the
								//consumer of the event log, i.e. the object that will
								//process the event log entries
								this.mudoEventsCollection.Push(ludoEventLogEntries);
								mNotifyCallerEvent.Set();//call the consumer of the event log on its reference:
							}							

							//read the next event log record:
							lntLastRecordFromWhereToReadEventLogEntries=lngReadUpToThisEventRecord+1;
						}//end while

						//delete the backup event log file:
						if(!mblnStopWasRequested)
						{						
							try
							{
								//close the backup .evt file, since it has been read completely,
								//so it can be erased from disk:
								ludoArchivedPELNETOEventLogAccess.Close();

								//only if the threshold fot the event log has been set in the registry,
								//should this code be ran
								//in order to avoid unnecessarily using CPU and memory resources:
								if(mintThreshold>0)
								{
									//Finally, zip the file and delete it so that it
									//can be processed by the file archive management system:
									ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread::Will zip up the event log backup file: " + ludoEventLogStruct.ststrArchivedEventLogName,TraceLevel.Verbose);

									//Generate the zip file path of the zipped file:
									string zipFilePath=PELNETOEventLogReader.mstrNativeEventLogsFolder + @"\" + Path.GetFileNameWithoutExtension(ludoEventLogStruct.ststrArchivedEventLogName) + ".zip";

									//Generate the base directory to create a relative
									//directory with:
									string baseDirectory;
									bool applyBaseDirectory;
									bool includeBaseFolder;
									string[] fileDirsOrFiles;				
							
									//Being the Native Event Logs folder the folder to create the
									//zip file within:
									baseDirectory= PELNETOEventLogReader.mstrNativeEventLogsFolder;
									applyBaseDirectory=true;
									includeBaseFolder=false;
									// Only the file name is passed, so the entry is stored
									// relative to baseDirectory instead of with a full path.
									fileDirsOrFiles=new string[]{System.IO.Path.GetFileName(ludoEventLogStruct.ststrArchivedEventLogName)};

									//Generate the zip file:
									BLDFileHandler.Zip(zipFilePath, baseDirectory, applyBaseDirectory, includeBaseFolder, fileDirsOrFiles);
								}
								else
								{
									ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread:: Will not zip up the event log backup file: " + ludoEventLogStruct.ststrArchivedEventLogName + " because there is no threshold for that event log",TraceLevel.Verbose);
								}
							}
							catch(Exception ex)
							{
								ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread::Error while trying to close the event log backup file: " + ludoEventLogStruct.ststrArchivedEventLogName + ". Exception: " + ex.ToString(),TraceLevel.Error);
							}
							finally
							{
								// The backup is deleted even when closing or zipping fails, so a
								// failed zip loses the .evt file.
								try
								{
									File.Delete(ludoEventLogStruct.ststrArchivedEventLogName);
								}
								catch(Exception ex)
								{
									ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread::Error while trying to delete the event log backup file: " + ludoEventLogStruct.ststrArchivedEventLogName + ". Exception: " + ex.ToString(),TraceLevel.Error);
								}								
							}
						}
					}//end if backup file opened successfully
				}//end while there are archived evt files to process
			}
			finally
			{
				// These run on every exit, including exceptions, so Stop and the live reader never
				// see a stale active flag.
				mblnTheArchiveEventLogReaderThreadIsActive=false;
				this.mareTheReaderHasStoppedSendingEvtsToConsumer.Set();//in case the thread was stopped while it was sending event log entries to the consumer, make this method exit its waiting state
				this.mmreTheArchiveEvtLogReaderThreadHasStopped.Set();

				ELMLog.Log("PELNETOEventLogReader::EventLogArchiveReaderThread: Exiting the method for event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
			}
		}

		/// <summary>
		/// Finds the first event log record to read from the event log.
		/// </summary>
		private long GetRecordNumberOfFirstEventLogEntryToRead(bool theEventLogWasClearedAtLeastOnce, LastRecordProcessed lastRecordProcessed)
		{
			long lngFirstRecordNumberToRead=0;
			long lngLastIndexRead=0;
			TELLENOREventLogEntry[] ludoEventLogEntries=null;

			ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: Entered the method",TraceLevel.Verbose);

			//check if this is the profile of security logs, to turn on
			//the "Process unread events"
			if(IsProcessUnreadEvents)
			{
				//Make sure that the event log is the security log.
				if(mudoEventLogAccess.LogName.ToLower().Trim() == "security")
				{
					// A missing or malformed position file is logged and ignored, and the caller's
					// current position is used instead.
					try
					{
						string strLastEventRecordXmlFilePath;
						//log the last evt record
						//This is the path of XML file maintains the readed info for security events.
						strLastEventRecordXmlFilePath = Application.StartupPath+@"\"+"LastevtRecord.xml";

						if(File.Exists(strLastEventRecordXmlFilePath))
						{
							ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: LastevtRecord File exists so reading LastevtRecord file.",TraceLevel.Error);
							XmlDocument ludoXMLDocument;
							ludoXMLDocument=new XmlDocument();
							ludoXMLDocument.XmlResolver=null;
							ludoXMLDocument.Load(strLastEventRecordXmlFilePath);

							// Convert.ToInt32 throws on values above Int32.MaxValue. The catch
							// below then ignores the whole file.
							lastRecordProcessed.RecordIndex=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordIndex").InnerText);
							int lngYear=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Year").InnerText);
							int lngMonth=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Month").InnerText);
							int lngDay=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Day").InnerText);
							int lngHour=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Hour").InnerText);
							int lngMinute=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Minute").InnerText);
							int lngSecond=Convert.ToInt32(ludoXMLDocument.SelectSingleNode("/LastEventRecordDetail/LastEventRecordUTCDateTime/Second").InnerText);

							// The stored time is built with an Unspecified kind. DateTime
							// comparisons use ticks only, so it still matches values from
							// ToUniversalTime.
							lastRecordProcessed.RecordUtcDateTime=new DateTime(lngYear,lngMonth,lngDay, lngHour, lngMinute, lngSecond);

							ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: LastevtRecord file read successfully.",TraceLevel.Error);
						}
					}
					catch(Exception ex)
					{
						ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: ProcessUnreadEvents is enabled.Error: "+ex.Message,TraceLevel.Error);
					}
				}
			}
			
			// A value of 0 or less means no position. Without a clear, reading starts at the
			// newest record, so older entries already in the log are not sent.
			if(lastRecordProcessed.RecordIndex<=0)
			{
				if(theEventLogWasClearedAtLeastOnce)
				{
					ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: lastRecordProcessed.RecordIndex has not been assigned yet, and the event log has already been backed up and cleared at least once, so assign it the oldest record number in the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
					lngFirstRecordNumberToRead=this.mudoEventLogAccess.GetOldestRecordNumber();
				}
				else
				{
					ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: lastRecordProcessed.RecordIndex has not been assigned and the event log has not been backed up and cleared yet, so assign it the newest record number in the event log: " + this.mudoEventLogAccess.LogName,TraceLevel.Verbose);
					lngFirstRecordNumberToRead=this.mudoEventLogAccess.GetNewestRecordNumber();		
				}

				//finaly, return the new event record number from where to start reading:
				return lngFirstRecordNumberToRead;
			}		

			//since there already is a datetime and a record number of the
			//last read event log entry, we need to check that the record
			//with the same record number as lastRecordProcessed still has the same datetime
			//as the last event log read and sent to the consumer.
			//Since event log entries can be overwritten,
			//it might just happen that a new event log entry has ALREADY OVERWRITTEN
			//the last event log entry read and sent to the consumer,
			//and if this has ever happened, then lastRecordProcessed is invalid,
			//so this method needs to compare datetimes to make sure lastRecordProcessed
			//is still valid:
			lngFirstRecordNumberToRead=lastRecordProcessed.RecordIndex + 1;
			try
			{				
				// This reads back just the last processed record, to compare its generation time
				// with the saved one.
				ludoEventLogEntries=this.mudoEventLogAccess.ReadEventLogRecords(lastRecordProcessed.RecordIndex, lastRecordProcessed.RecordIndex,ref lngLastIndexRead);
				if(lngLastIndexRead>=0)
				{
					DateTime objTimeGenerated=ludoEventLogEntries[0].TimeGenerated;
					// A different time at the same record number means the numbering was reused,
					// so the saved position no longer points at the entry that was sent.
					if(objTimeGenerated.ToUniversalTime()!=lastRecordProcessed.RecordUtcDateTime)
					{
						//here we know that lastRecordProcessed has been
						//overwritten

						//free up the memory of this TELLENOREventLogEntry;
						ludoEventLogEntries[0].DelReference();
						PELNETOMemory.FreeUp(ludoEventLogEntries);

						//close the event log and open it again before
						//retrieving the oldest record number:
						if(!mudoEventLogAccess.Close())
							return 0;

						if(!mudoEventLogAccess.Open())
							return 0;

						//get the oldest event log on the event log:
						long lngOldestRecordNumber=this.mudoEventLogAccess.GetOldestRecordNumber();

						//read the oldest event log record in the event log:
						ludoEventLogEntries=this.mudoEventLogAccess.ReadEventLogRecords(lngOldestRecordNumber, lngOldestRecordNumber,ref lngLastIndexRead);
						if(lngLastIndexRead>=0)
						{
							//get the DateTimeGenerated from the oldest record
							//so that it can be compared against the
							//DateTimeGenerated of lastRecordProcessed:
							DateTime objDateTimeGenerated=ludoEventLogEntries[0].TimeGenerated;

							//If the oldest event log entry in the event
							//log has a DateTime value greater than or equal to the
							//DateTimeGenerated value passed by parameter,
							//then assign the first record number to be read from
							//the event log the oldest event log entry in the event log:
							if(objDateTimeGenerated.ToUniversalTime() >= lastRecordProcessed.RecordUtcDateTime)
							{
								// Events start again from the oldest record, and a status entry
								// records that the log was cleared.
								lngFirstRecordNumberToRead=lngOldestRecordNumber;

								//report that the event log has been cleared:
								PELNETOEventLogStatusWriter.WriteEntry("LT Auditor+",  "The " + ludoEventLogEntries[0].LogName + " event log has been cleared and the system time has been modified. LT Auditor+ would start reading the events from this time.", EventLogEntryType.Information, 9000);
							}

							ludoEventLogEntries[0].DelReference();
						}

						PELNETOMemory.FreeUp(ludoEventLogEntries);
					}
					else
					{
						//in order to free up the scope of the ludoEventLogEntries variable
						//so that it doesn't end up taking a lot of memory after this method runs, free it up:
						ludoEventLogEntries[0].DelReference();
						PELNETOMemory.FreeUp(ludoEventLogEntries);
					}
				}
				else
				{
					//in order to free up the scope of the ludoEventLogEntries variable
					//so that it doesn't end up taking a lot of memory after this method runs, free it up:
					PELNETOMemory.FreeUp(ludoEventLogEntries);

					//The record could not be read, so get the oldest record number
					//and compare its datetime with lastRecordProcessed:
					long lngTempFirstRecordNumberToRead=this.mudoEventLogAccess.GetOldestRecordNumber();

					//close the event log and open it again before reading:
					if(!mudoEventLogAccess.Close())
						return 0;

					if(!mudoEventLogAccess.Open())
						return 0;

					//go ahead anyway and read the signalled record number
					//to see if a datetime was achieved:
					ludoEventLogEntries=this.mudoEventLogAccess.ReadEventLogRecords(lngTempFirstRecordNumberToRead,lngTempFirstRecordNumberToRead,ref lngLastIndexRead);
					if(lngLastIndexRead>=0)
					{
						//if the date&time of the oldest record number in the event log
						//is younger than the DateTimeGenerated value of the lastRecordProcessed,
						//then don't assign the oldest record number:
						if(ludoEventLogEntries[0].TimeGenerated.ToUniversalTime()>=lastRecordProcessed.RecordUtcDateTime)
						{
							lngFirstRecordNumberToRead=lngTempFirstRecordNumberToRead;
						}
						else
						{
							//close the event log so that the newest record can be read:
							if(!mudoEventLogAccess.Close())
								return 0;

							if(!mudoEventLogAccess.Open())
								return 0;

							//Read the newest record in the event log:
							lngFirstRecordNumberToRead=this.mudoEventLogAccess.GetNewestRecordNumber();
						}

						//free up the memory of this TELLENOREventLogEntry;
						ludoEventLogEntries[0].DelReference();
						PELNETOMemory.FreeUp(ludoEventLogEntries);
					}
					else
					{
						PELNETOMemory.FreeUp(ludoEventLogEntries);

						//the oldest record could not be read either, so start
						//reading from the newest event log record:
						lngFirstRecordNumberToRead=this.mudoEventLogAccess.GetNewestRecordNumber();
					}
				}
			}
			catch(Exception ex)
			{
				// The error is logged and reading goes on from the record chosen so far (after the
				// last record processed), not from record 0, the start of the log.
				ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: Error while checking the last record processed: " + lastRecordProcessed.RecordIndex + " of the event log: " + this.mudoEventLogAccess.LogName + ". Will read from the record: " + lngFirstRecordNumberToRead + ". Exception: " + ex.ToString(),TraceLevel.Error);
			}
			finally
			{
				//in order to free up the scope of the ludoEventLogEntries variable
				//so that it doesn't end up taking a lot of memory after this method runs, free it up:
				ludoEventLogEntries=null;
			}

			ELMLog.Log("PELNETOEventLogReader::GetRecordNumberOfFirstEventLogEntryToRead: Exiting the method",TraceLevel.Verbose);

			return lngFirstRecordNumberToRead;
		}

		/// <summary>
		/// Being a struct, LastRecordProcessed is copied when passed as a method parameter. Fields
		/// assigned by the callee change only the callee's copy; the caller sees only what the
		/// callee returns.
		/// </summary>
		private struct LastRecordProcessed
		{
			public LastRecordProcessed(DateTime recordUtcDateTime, long recordIndex)
			{
				RecordUtcDateTime = recordUtcDateTime;
				RecordIndex = recordIndex;
			}

			public DateTime RecordUtcDateTime;
			public long RecordIndex;
		}
		#endregion

		#region private function variables
		/// <summary>
		/// The batch span also bounds memory per push. The inclusive window makes the real maximum
		/// 101 records.
		/// </summary>
		private const int EVENT_LOG_ENTRIES_TO_READ = 100; //number of records to read at a time
		
		/// <summary>
		/// This must stay at or below Int32.MaxValue, because record positions are stored and
		/// reloaded as int in places.
		/// </summary>
		private const int MAX_EVT_RECNO_TO_RESET = 2147000000;

		//Contains an instance of the PELNETOEventLogAccess object, which is the one
		//that will be reading from the event log:
		private PELNETOEventLogAccess mudoEventLogAccess = new PELNETOEventLogAccess(); 
	
		//the record number of the last entry handled before this start (-1: none):
		private long mlngResumeAfterRecord=-1;

		//flag to tell the thread to kill itself:
		private bool mblnStopWasRequested=false;
	
		/// <summary>
		/// Set and cleared only by the archive thread. The live reader and Stop read it to avoid
		/// reading out of order and to decide whether to wait.
		/// </summary>
		private bool mblnTheArchiveEventLogReaderThreadIsActive=false;//indicates if the thread that reads archived backups of the event logs is active

		private bool mblnTheEventLogReaderThreadIsActive=false;//indicates if the thread that reads the event log is active

		//the thread which checks for new records in the event log
		private Thread mthrEventLogReaderThread=null;

		//the collection where the read event log entries are pushed
		private PELNETOThreadSafeLinkList mudoEventsCollection=null;

		//Set to true if the Event Description (i.e. the Event Message) should be retrieved.
		private bool mblnGetMessage=false;//set to true in order to get the event messages (not getting them is uch faster)

		//Set to true if the replacement strings of the event messages
		//should be translated.
		private bool mblnTranslateReplacementStrings=true;

		//This event will tell the object that's reading the event log
		//to go check back with the readers.
		private AutoResetEvent mNotifyCallerEvent=null;

		//ManualResetEvent objects used to signal when a given
		//thread has stopped execution:
		private	ManualResetEvent mmreTheThreadHasBeenRequestedToStop = new ManualResetEvent(false);
		private	ManualResetEvent mmreTheArchiveEvtLogReaderThreadHasStopped = new ManualResetEvent(false);
		private	ManualResetEvent mmreTheEvtLogReaderThreadHasStopped = new ManualResetEvent(false);
		
		//Stores the archived (backed up) event log files to be read,
		//together with the last record this reader read from the event log:
		private PELNETOThreadSafeLinkList mudoArchivedEventLogFiles=new PELNETOThreadSafeLinkList();

		/// <summary>
		/// Static, so turning this on applies to every reader instance. Only the one reading the
		/// security log acts on it.
		/// </summary>
		static private bool mIsProcessUnreadEvents=false;//if this is true, after all the events are read store the lastevt record and when next agent run read the events after that event only

		/// <summary>
		/// This is shared by all instances and set once per process by the static constructor. It
		/// stays empty if the folder could not be recreated.
		/// </summary>
		static private string mstrNativeEventLogsFolder = string.Empty;

		//Contains the threshold, if any, configured for the event log.
		//If it's 0 or less, then no events will be archived.
		//Otherwise, the event log will be archived once it increases to the configured threshold
		//percentage.
		private int mintThreshold=-1;

		//Contains the two events that can abort the waiting of the thread which is trying
		//to send event log entries to the consumer of the event log:
		private WaitHandle [] mwhTheThreadWasRequestedToStopOrWasAllowedToSendEvtsToConsumer;
	
		//Signals that the archive event log entries reader thread or the event log reader thread
		//has stopped sending event log entries of the event log to its consumer:
		private AutoResetEvent mareTheReaderHasStoppedSendingEvtsToConsumer = new AutoResetEvent(false);
		#endregion
	}
}
