/*
 * Acts as an overflow buffer for one subsystem's event collection. Push hands entries to a
 * dedicated writer thread, which moves them straight into the shared subsystem collection while it
 * holds fewer than the configured maximum, and otherwise serializes them with BinaryFormatter into
 * data files under a PendingData folder. Once diverting starts, every later entry goes to disk
 * until ReadEventLogFiles has drained the files, so direct pushes do not resume while entries are
 * still on disk. The consumer calls Pop, which reads one file back into the collection once it has
 * fallen to 20% of the maximum; when no sealed file is left, it seals the active ".da~" file,
 * reads it and ends diverting. A Mutex keeps the writer's per-entry work apart from the file-list
 * and sealing steps of reading, and StopThread must run before Dispose, which closes that mutex
 * and the stream the thread uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Threading;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;

namespace LannoVia
{
    /// <summary>
    /// Each instance owns one folder under PendingData, one writer thread and at most one active
    /// file at a time, all keyed by the subsystem name given to the constructor.
    /// </summary>
    public class PELNETOThreadSafeFileQueue : PELNETODisposableObject
    {
            #region Member Variables

            /// <summary>
            /// Cleared after the first InitializeFile call made from SerializeExcessEventLogEntry;
            /// from then on only an empty mstrFileName makes it create a file.
            /// </summary>
            bool mblnIsFirstTime = true;
            /// <summary>
            /// The subsystem collection shared with the consumer. Both the writer thread and
            /// ProcessTheFile add to it with PushEx, and its Count drives both the divert decision
            /// and the refill decision.
            /// </summary>
            private PELNETOThreadSafeLinkListEx mudoEventList = null;
            /// <summary>
            /// Signalled after every entry pushed into the subsystem collection and after every
            /// entry written to disk.
            /// </summary>
            private AutoResetEvent mareEventToNotifyArm = null;
            /// <summary>
            /// Full paths of data files waiting to be read, sorted by name. Index 0 is the next one
            /// OpenDataFile tries, and the list is refilled from the folder only once it is empty.
            /// </summary>
            private ArrayList marlEventLogFilesToRead = new ArrayList();
            /// <summary>
            /// Files that could not be deleted, once read or once found unreadable. GetFilesToRead
            /// leaves them out, so they are neither read again nor looped on.
            /// </summary>
            private ArrayList marlUndeletableFiles = new ArrayList();
            /// <summary>
            /// Stream of the active ".da~" file. InitializeFile opens it in append mode, and it is
            /// closed when the file is sealed or the object is disposed.
            /// </summary>
            private FileStream mfstreamWriter = null;
            private string mstrSubsystem = string.Empty;
            /// <summary>
            /// Full path of the active file, or empty when no file is open. GetFilesToRead compares
            /// against it so that the file still being written is skipped.
            /// </summary>
            private string mstrFileName = string.Empty;
            /// <summary>
            /// Number of entries in the active file. It is -1 until the first file exists and is
            /// reset to 0 by InitializeFile, and MakeActiveFileToConcreteFile seals a file only
            /// when it is above 0.
            /// </summary>
            private int mintRecordCounter = -1;
            /// <summary>
            /// Used only on the writing side; ProcessTheFile creates its own formatter for reading.
            /// </summary>
            private BinaryFormatter mbinaryFormatter = new BinaryFormatter();
            private string mstrSubsystemFilePath = string.Empty;
            /// <summary>
            /// Holds the value last computed by MaxRecordCountsInFile, which recomputes it on every
            /// read.
            /// </summary>
            private int mintMaxRecordCountsInFile = -1;
            /// <summary>
            /// Holds the value last computed by ThresholdPercent20, which recomputes it on every
            /// read.
            /// </summary>
            private int mint20PrcentThreashold = -1;
            /// <summary>
            /// Numbers the files made during a run, so two files created within the same hundredth
            /// of a second still get different names.
            /// </summary>
            private long mintFileCounter = 1;
            /// <summary>
            /// An unnamed mutex, so it is local to this instance. The writer thread holds it for
            /// each entry, and ReadEventLogFiles holds it while rebuilding the file list or sealing
            /// the active file, so a file is never sealed in the middle of a write. A Mutex must be
            /// released by the thread that took it, and each user does this in a finally block.
            /// </summary>
            private Mutex mMutex = new Mutex();
            /// <summary>
            /// Hand-off list from Push to the writer thread, which lets Push return without
            /// touching disk.
            /// </summary>
            private PELNETOThreadSafeLinkList mudoExcessEvenLogEntrytList = new PELNETOThreadSafeLinkList();
            /// <summary>
            /// Set by StopThread. The writer thread checks it after waking and before and after
            /// each entry.
            /// </summary>
            bool mblnIsRequestedToStop = false;
            /// <summary>
            /// Auto-reset, so one Set wakes the writer once. The writer then drains the whole list,
            /// so entries from several Push calls made between wakes are all handled.
            /// </summary>
            private AutoResetEvent mareExcessEventLogEntryAvailable = new AutoResetEvent(false);
            /// <summary>
            /// Manual-reset, so StopThread's wait returns at once whenever it is called after the
            /// thread has exited or after the constructor has failed.
            /// </summary>
            private ManualResetEvent mareExcessEventLogEntryWriterThreadHasStopped = new ManualResetEvent(false);
            /// <summary>
            /// True while entries are being diverted to disk. The writer thread sets it when the
            /// collection reaches its maximum, and only ReadEventLogFiles clears it, once no files
            /// remain.
            /// </summary>
            private bool mblnIsWritingInExcessCollection = false;
            private Thread mthrdExcessEventLogEntryWriterThread;
            /// <summary>
            /// Manual-reset, so it stays signalled and every later WaitAny returns at once.
            /// </summary>
            private ManualResetEvent mmreExcessEventLogEntryWriterThreadRequestedToStop = new ManualResetEvent(false);

            #endregion Member Variables

            #region Constructors & Destructors

            /// <summary>
            /// Any failure here is only logged. The object can then exist without a folder path or
            /// a running writer thread (and StopThread then returns at once).
            /// </summary>
            public PELNETOThreadSafeFileQueue(
                                     string pstrSubsystem,
                                     PELNETOThreadSafeLinkListEx pudoEventList,
                                     AutoResetEvent pareEventToNotifyArm
                                 )
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::PELNETOThreadSafeFileQueue: [" + pstrSubsystem + "] Entered the method.", TraceLevel.Verbose);
                
                try
                {
                    mudoEventList = pudoEventList;
                    mstrSubsystem = pstrSubsystem;
                    mareEventToNotifyArm = pareEventToNotifyArm;
                    // The folder must be resolved before DeleteExistingDatFiles empties it and
                    // before the thread starts, since every data file name is built on it.
                    mstrSubsystemFilePath = GetDataFilePath();
                    // Files left from an earlier run are removed rather than read back, so any
                    // entries they held are dropped.
                    DeleteExistingDatFiles();

                    mthrdExcessEventLogEntryWriterThread = new Thread(ExcessEventLogEntryWriterThread);
                    mthrdExcessEventLogEntryWriterThread.Name = "ExcessEventLogEntryWriterThread[" + mstrSubsystem + "]";
                    mthrdExcessEventLogEntryWriterThread.Priority = ThreadPriority.Highest;
                    // Started last, after every field the thread reads has been set.
                    mthrdExcessEventLogEntryWriterThread.Start();
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::PELNETOThreadSafeFileQueue: Error occured in the constructor for the subsystem " + mstrSubsystem + ". Error: " + err.ToString(), TraceLevel.Error);
                    // The writer thread did not start, so StopThread has no thread to wait for.
                    mareExcessEventLogEntryWriterThreadHasStopped.Set();
                }
                
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::PELNETOThreadSafeFileQueue: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Passes false, so only the base class cleanup runs; the stream and the mutex are
            /// released only by an explicit Dispose call.
            /// </summary>
            ~PELNETOThreadSafeFileQueue()
            {
                Dispose(false);
            }

            #region IDisposable Members
            /// <summary>
            /// Closes the active file without renaming it, so a ".da~" file can be left behind
            /// until DeleteExistingDatFiles removes it at the next construction. The writer thread
            /// uses mMutex and mfstreamWriter, which are closed here, so StopThread has to complete
            /// first.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && !this.IsDisposed)
                {
                    if (mfstreamWriter != null)
                    {
                        mfstreamWriter.Close();
                    }

                    if (mbinaryFormatter != null)
                    {
                        mbinaryFormatter = null;
                    }

                    if (marlEventLogFilesToRead != null)
                    {
                        marlEventLogFilesToRead.Clear();
                        marlEventLogFilesToRead = null;
                    }

                    if (mMutex != null)
                    {
                        mMutex.Close();
                        mMutex = null;
                    }
                }

                base.Dispose(disposing);
            }
            #endregion IDisposable Members
           

            #endregion Constructors & Destructors

            #region Public Methods

            /// <summary>
            /// Called by the EventLog Manager thread to Stop the thread execution.
            /// </summary>
            public void StopThread()
            {
                // The flag is set before the event, so the writer sees it as soon as it wakes, and
                // a drain loop that is already running sees it at its next check.
                mblnIsRequestedToStop = true;
                mmreExcessEventLogEntryWriterThreadRequestedToStop.Set();
                // Blocks until the writer thread reaches its last line. The writer may first
                // finish the entry it holds under the mutex.
                mareExcessEventLogEntryWriterThreadHasStopped.WaitOne();
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::StopThread: Stopped the ExcessEventLogWriterThread.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Called by the EventWriter thread to Push the EventLogEntry object to the inner 
            /// collection & signalling to write it to the file.
            /// </summary>
            /// <param name="e">The Received EventLogEntry object.</param>
            public void Push(object e)
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::Push: [" + mstrSubsystem + "]  Entered the method.", TraceLevel.Verbose);
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::Push: [" + mstrSubsystem + "]  Pusing the eventlog entry to EventWriter thread collection and signalling the thread.", TraceLevel.Verbose);
                // Only enqueues the entry. The writer thread decides later whether it goes to the
                // collection or to disk.
                mudoExcessEvenLogEntrytList.Push(e);
                mareExcessEventLogEntryAvailable.Set();
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::Push: [" + mstrSubsystem + "]  Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Called by the EventLogManager thread to Pop the object when it is ready 
            /// to process the object by any EventLogEntry.
            /// </summary>
            public void Pop()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] mblnIsWritingInExcessCollection = " + mblnIsWritingInExcessCollection, TraceLevel.Verbose);

                try
                {
                    // Removes nothing from the collection and does nothing unless entries are
                    // being diverted. With a maximum of 1000, reading starts only when the
                    // collection holds 200 or fewer, and each call reads at most one file of up to
                    // 800 entries, which brings the collection back to at most 1000.
                    if (mblnIsWritingInExcessCollection)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] Threshold20% count for subsytem is: " + ThresholdPercent20.ToString(), TraceLevel.Verbose);
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] Subsystem collection count is: " + mudoEventList.Count.ToString(), TraceLevel.Verbose);

                        if (mudoEventList.Count <= ThresholdPercent20)
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] Subsystem collection count <=  20% of subsystem threshold limit and there are some pending EventLog Files to process so reading the data from the PendingData files.", TraceLevel.Verbose);
                            ReadEventLogFiles();
                        }
                    }
                }
                catch (Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] Error occured while popping the EventLogEntry object. Error : " + err.ToString(), TraceLevel.Error);
                }
                
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::Pop: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Calculates the MaxRecordCountsInFile in the EventLog DataFile
            /// </summary>
            private int MaxRecordCountsInFile
            {
                get
                {
                    // Integer arithmetic truncates the result: a maximum of 1000 gives 800, and a
                    // maximum of 7 gives 560 / 100 = 5.
                    mintMaxRecordCountsInFile = Convert.ToInt32((PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm * 80) / 100);
                    return mintMaxRecordCountsInFile;
                }
            }

            /// <summary>
            /// Calculates the ThresholdPercentage for an Arm(eg: MSExchange).
            /// </summary>
            private int ThresholdPercent20
            {
                get
                {
                    // A maximum of 1000 gives 200, and a maximum of 7 gives 140 / 100 = 1. Because
                    // the value is recomputed on each read, a changed maximum takes effect at the
                    // next Pop.
                    mint20PrcentThreashold = Convert.ToInt32((PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm * 20) / 100);
                    return mint20PrcentThreashold;
                }
            } 

            /// <summary>
            /// Read without the mutex, so the value can change right after it is returned.
            /// </summary>
            public bool IsWritingInExcessCollection
            {
                get
                {
                    return mblnIsWritingInExcessCollection;
                }
            }

            #endregion Public Methods

            #region Private Methods
            /// <summary>
            /// To Convert the Active file to concrete file ie to make readily available to read.
            /// </summary>
            private string ConvertActiveFileToConcreteFile()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ConvertActiveFileToConcreteFile: Entered the method.", TraceLevel.Verbose);

                string pstrConfiguredFileName = string.Empty;

                try
                {                    
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ConvertActiveFileToConcreteFile: Trying to convert the " + mstrFileName + " file into a concrete file.", TraceLevel.Verbose);                    
                    // File.Open without a share argument opens the file exclusively, so the writer
                    // must be closed before File.Move can rename it.
                    if (mfstreamWriter != null)
                    {
                        mfstreamWriter.Flush();
                        mfstreamWriter.Close();
                    }

                    // Every "~" in the path becomes "t", which turns the ".da~" extension into
                    // ".dat"; for example, "Sys" followed by the timestamp and "1.da~" becomes the
                    // same name ending in "1.dat".
                    pstrConfiguredFileName = mstrFileName.Replace("~", "t");
                    File.Move(mstrFileName, pstrConfiguredFileName);
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ConvertActiveFileToConcreteFile: Successfully converted the '.da~' file to a concrete file:" + pstrConfiguredFileName, TraceLevel.Verbose);
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ConvertActiveFileToConcreteFile: Error occured while converting the active file '" + mstrFileName + "' to concrete file. Error : " + err.ToString(), TraceLevel.Error);
                }
                finally
                {
                    // The name is cleared even if the move fails, so the next InitializeFile
                    // always starts a new file; a file left as ".da~" is read by GetFilesToRead
                    // all the same.
                    mstrFileName = string.Empty;
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ConvertActiveFileToConcreteFile: Exiting the method.", TraceLevel.Verbose);

                // Returns the computed new name even when the move itself failed, and an empty
                // string if Flush or Close threw before the name was computed.
                return pstrConfiguredFileName;
            }


            /// <summary>
            /// To delete the DataFile after reading its contents thoroughly
            /// </summary>
            /// <param name="pstrFileName">The File Name which needs to be deleted.</param>
            private void DeleteDataFile(string pstrFileName)
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile : [" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);

                bool blnFileIsDeleted = false;
                int intAttemptCounter = 0;
                
                // Allows up to five failed attempts, with no delay between them. The counter moves
                // only on a failure and a success leaves the loop at once; File.Delete does not
                // throw for a file that is already gone, so such a file counts as deleted.
                while (intAttemptCounter < 5)
                {
                    try
                    {
                        File.Delete(pstrFileName);
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile: Successfully DELETED the file: " + pstrFileName, TraceLevel.Verbose);
                        blnFileIsDeleted = true;
                    }
                    catch (System.Exception err)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile: Deletion of the file: " + pstrFileName + " failed. Exception: " + err.ToString(), TraceLevel.Error);
                        intAttemptCounter++;
                    }

                    if (blnFileIsDeleted)
                    {
                        break;
                    }
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile: Removing the file: " + pstrFileName + " from marlEventLogFilesToRead collection.", TraceLevel.Verbose);
                // The entry is removed from the pending list even when the file could not be
                // deleted, and such a file is kept out of every later GetFilesToRead. This keeps
                // the reader from looping on it or reading it twice.
                if (!blnFileIsDeleted)
                {
                    marlUndeletableFiles.Add(pstrFileName);
                }
                // Removes the first entry equal to the given string. The names passed in are
                // always taken from this list, so they match.
                marlEventLogFilesToRead.Remove(pstrFileName);
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile: Removed the file: " + pstrFileName + " from marlEventLogFilesToRead collection.", TraceLevel.Verbose);

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteDataFile: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Opens a Volume file for reading.
            /// </summary>
            /// <param name="pstrFileName">Returns the name of the file opened for reading.</param>
            /// <returns>An open FileStream for reading, or null if there is no file to read.</returns>
            private Stream OpenDataFile(out string pstrFileName)
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::OpenDataFile[" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);

                FileStream pfstream = null;

                // Loops until a file opens or no candidate is left. Only index 0 is tried on each
                // pass; a file that fails three opens is deleted (or marked undeletable) and
                // dropped from the list, so the next pass tries the following name.
                do
                {
                    if (marlEventLogFilesToRead.Count > 0)
                    {
                        pstrFileName = marlEventLogFilesToRead[0] as string;

                        bool blnIsOpenedSuccessfullyForReading = false;
                        int intAttemptCounter = 0;

                        do
                        {
                            try
                            {
                                intAttemptCounter++;
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::OpenDataFile: [" + mstrSubsystem + "] Trying to open the file for reading. File: " + pstrFileName, TraceLevel.Verbose);
                                // FileMode.Open with no share argument asks for exclusive access,
                                // so the open fails while any other handle to the file is open;
                                // this is why it is retried.
                                pfstream = File.Open(pstrFileName, FileMode.Open);
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::OpenDataFile: [" + mstrSubsystem + "] Opened the file successfully for reading from PendingData folder.", TraceLevel.Verbose);
                                blnIsOpenedSuccessfullyForReading = true;
                            }
                            catch (System.Exception err)
                            {
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::OpenDataFile: [" + mstrSubsystem + "] Failed to open the file at:" + intAttemptCounter.ToString() + "st attempt. Error: " + err.ToString(), TraceLevel.Error);
                                // Waits 10 ms after each failure, so three failed attempts take
                                // about 30 ms.
                                Thread.Sleep(10);
                            }
                        } while (intAttemptCounter < 3  && (!blnIsOpenedSuccessfullyForReading));

                        // A file that cannot be opened is discarded together with its entries
                        // rather than kept for later.
                        if (!blnIsOpenedSuccessfullyForReading)
                        {
                            DeleteDataFile(pstrFileName);
                            pfstream = null;
                            pstrFileName = string.Empty;
                        }
                    }
                    else
                    {
                        pstrFileName = string.Empty;
                        break;
                    }
                        
                    // The list is refilled from the folder only when it is exhausted. If the
                    // folder is empty as well, the next pass takes the else branch and the method
                    // returns null with an empty name.
                    if (marlEventLogFilesToRead.Count <= 0)
                    {
                        marlEventLogFilesToRead = GetFilesToRead();
                    }
                } while (pfstream == null);
               
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::OpenDataFile[" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
                return pfstream;
            }

            /// <summary>
            /// Reads the Unaudited EventLog entries from the DataFile and pushes to the EventLogManager stack
            /// </summary>
            private void ProcessTheFile()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);

                Stream pfstream = null;
                string pstrFilePathName = string.Empty;
                BinaryFormatter pBinaryFormatter = null;
                object pobjDesrializedEventLogEntryFromFile = null;
                TELLENOREventLogEntry pEvent = null;

                try
                {
                    // Reads only when ReadEventLogFiles has left names in the list, and each call
                    // handles at most one file.
                    if (marlEventLogFilesToRead.Count > 0)
                    {
                        pfstream = OpenDataFile(out pstrFilePathName);

                        if (pfstream != null)
                        {
                            // This formatter is separate from mbinaryFormatter, which the writer
                            // thread can be using at the same moment when this method runs outside
                            // the mutex.
                            pBinaryFormatter = new BinaryFormatter();

                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Started reading and pushing the unaudited event log entries from the file : " + pstrFilePathName, TraceLevel.Verbose);

                            // Records follow one another with no separator, since the writer
                            // appends one Serialize call per entry; each Deserialize call reads
                            // one record and advances Position. For an empty file the body runs
                            // once and the loop stops, because Position and Length are both 0.
                            do
                            {
                                try
                                {
                                    if (pfstream.Length > 0)
                                    {
                                        pobjDesrializedEventLogEntryFromFile = pBinaryFormatter.Deserialize(pfstream);
                                        // Records of any other type are read past and discarded.
                                        pEvent = pobjDesrializedEventLogEntryFromFile as TELLENOREventLogEntry;
                                        if (pEvent != null)
                                        {
                                            // Restores a reference for the entry;
                                            // SerializeExcessEventLogEntry dropped one with
                                            // DelReference when the entry went to disk.
                                            pEvent.AddReference(1);
                                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Pusing the eventlog entry to subsystem collection and notifying the subsystem thread.", TraceLevel.Verbose);
                                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] The popped eventlog entry = " + pEvent.ToString(), TraceLevel.Verbose);
                                            // Each entry is pushed and the consumer signalled one
                                            // at a time, so the consumer can take entries while
                                            // the rest of the file is still being read.
                                            mudoEventList.PushEx(pEvent);
                                            mareEventToNotifyArm.Set();
                                        }
                                    }
                                }
                                catch (System.Exception err)
                                {
                                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Error occured while calling the Deserialize. Error : " + err.ToString(), TraceLevel.Error);
                                    pobjDesrializedEventLogEntryFromFile = null;
                                }
                            } while (pfstream.Position != pfstream.Length);

                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] COMPLETED reading and pushing operation of the unaudited event log entries from the file : " + pstrFilePathName, TraceLevel.Verbose);

                            // The file is closed before DeleteDataFile, because the open exclusive
                            // handle would make every delete attempt fail.
                            pfstream.Close();
                            pfstream = null;
                            pBinaryFormatter = null;
                            
                            ELMFileStream.Log("PELNETOThreadSafeLinkListEx::ProcessTheFile(): [" + mstrSubsystem + "] Deleting the file: " + pstrFilePathName, TraceLevel.Verbose);
                            DeleteDataFile(pstrFilePathName);
                        }
                    }
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Error occured in ReadFromFileToCollection(). Error : " + err.ToString(), TraceLevel.Error);
                }
                finally
                {
                    // The stream is still open here only if reading threw outside the per-record
                    // catch. The file is then neither deleted nor removed from the list, so it
                    // stays at index 0 and is tried again on the next call.
                    if (pfstream != null)
                    {
                        pfstream.Close();
                    }
                    if (pBinaryFormatter != null)
                    {
                        pBinaryFormatter = null;
                    }
                }
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ProcessTheFile: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }


            /// <summary>
            /// Reads the DataFile which is not empty
            /// </summary>                     
            private void ReadEventLogFiles()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);

                try
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] Retrieving the files from the PendingData folder.", TraceLevel.Verbose);
                    try
                    {
                        // Holding the mutex keeps the writer from appending to a file or starting
                        // a new one while the list is rebuilt and the active file is sealed.
                        // mstrFileName, which GetFilesToRead reads, changes only while this mutex
                        // is held.
                        mMutex.WaitOne();
                        if (marlEventLogFilesToRead.Count <= 0)
                        {
                            marlEventLogFilesToRead = GetFilesToRead();
                        }

                        // No sealed files remain, so the only entries left on disk are those in
                        // the active file.
                        if (marlEventLogFilesToRead.Count <= 0)
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] There are " + marlEventLogFilesToRead.Count + "  pending EventLog files to read from PendingData folder.", TraceLevel.Verbose);

                            // Seals the active file only if it holds records, and then opens a
                            // fresh empty file for the writer.
                            MakeActiveFileToConcreteFile();
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] The active file is now made concrete. So reading the files from the PendingData folder again.", TraceLevel.Verbose);

                            marlEventLogFilesToRead = GetFilesToRead();
                            if (marlEventLogFilesToRead.Count > 0)
                            {
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] The active file contains some records so processing it now...", TraceLevel.Verbose);
                                // The file that was just sealed is read while the mutex is still
                                // held, so the writer cannot add entries to disk before diverting
                                // ends.
                                ProcessTheFile();
                            }
                            else
                            {
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] The active file does not contain any records in it.", TraceLevel.Verbose);
                            }

                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles:  [" + mstrSubsystem + "]  Reseting the flag mblnIsWritingInExcessCollection = FALSE.", TraceLevel.Verbose);
                            // Diverting ends only here, when no files are left and the mutex is
                            // held. The writer's next entry is then routed by the collection's
                            // count again.
                            SetIsWritingInCollection(false);
                            // The finally block still runs on this return and releases the mutex.
                            return;
                        }
                    }
                    catch (System.Exception err)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] Error occured in GetFilesToRead(). Error : " + err.ToString(), TraceLevel.Error);
                    }
                    finally
                    {
                        mMutex.ReleaseMutex();
                    }

                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] There are " + marlEventLogFilesToRead.Count + "  pending EventLog files to read from PendingData folder.", TraceLevel.Verbose);
                    // When sealed files are pending, the next one is read after the mutex has been
                    // released, so the writer keeps diverting to the active file in the meantime.
                    ProcessTheFile();
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] Error occured. Error: " + err.ToString(), TraceLevel.Error);
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ReadEventLogFiles: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// Writes the excess EventLogEntry objects to the PendingData folder, or pushes
            /// them straight to the subsystem collection while it is below its limit.
            /// </summary>
            private void ExcessEventLogEntryWriterThread()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Started the thread.", TraceLevel.Verbose);
                object pobjExcessEventLogEntryObject = null;
                try
                {

                    while (!mblnIsRequestedToStop)
                    {
                        //Wait if none of the event is signalled
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Entered the while loop and sleeping till further events are required to process.", TraceLevel.Verbose);
                        // The stop event is at index 0, so WaitAny reports it first when both
                        // events are signalled; either way, the flag check below decides whether
                        // to stop.
                        WaitHandle[] pWaitHandles = new WaitHandle[2];
                        pWaitHandles[0] = mmreExcessEventLogEntryWriterThreadRequestedToStop;
                        pWaitHandles[1] = mareExcessEventLogEntryAvailable;
                        WaitHandle.WaitAny(pWaitHandles);
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] The thread has been awoken.", TraceLevel.Verbose);
                        
                        if (mblnIsRequestedToStop)
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Thread is requested to stop so stopping it.", TraceLevel.Verbose);
                            break;
                        }

                        // Drains the list one entry per mutex hold, which lets ReadEventLogFiles
                        // take the mutex between entries.
                        while (mudoExcessEvenLogEntrytList.Count > 0)
                        {
                            mMutex.WaitOne();

                            try
                            {
                                if (mblnIsRequestedToStop)
                                {
                                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Thread is requested to stop so stopping it.", TraceLevel.Verbose);
                                    // Leaving from inside the try still runs the finally block, so
                                    // the mutex is released before the loop exits.
                                    break;
                                }

                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] mblnIsWritingInExcessCollection = " + mblnIsWritingInExcessCollection, TraceLevel.Verbose);

                                // While diverting, every entry goes to disk whatever the
                                // collection's count, until ReadEventLogFiles clears the flag.
                                if (mblnIsWritingInExcessCollection)
                                {
                                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] mblnIsWritingInExcessCollection = TRUE. So poping the eventlog entry & serielizing it.", TraceLevel.Verbose);
                                    pobjExcessEventLogEntryObject = mudoExcessEvenLogEntrytList.Pop();
                                    SerializeExcessEventLogEntry(pobjExcessEventLogEntryObject);
                                }
                                else
                                {
                                    // Diverting starts when the collection reaches the maximum.
                                    // With a maximum of 1000 and 1000 entries already queued, this
                                    // entry and every later one go to disk.
                                    if (mudoEventList.Count >= PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm)
                                    {
                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Setting mblnIsWritingInExcessCollection = TRUE.", TraceLevel.Verbose);
                                        SetIsWritingInCollection(true);

                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] mudoEventList.Count(" + mudoEventList.Count + ") >= PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm(" + PELNETOEventLogManager.MaxPendingEventLogEntriesForAnArm + ").", TraceLevel.Verbose);

                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Poping the eventlog entry & serielizing it.", TraceLevel.Verbose);
                                        pobjExcessEventLogEntryObject = mudoExcessEvenLogEntrytList.Pop();
                                        SerializeExcessEventLogEntry(pobjExcessEventLogEntryObject);
                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Poping & serielizing eventlog entry is complete.", TraceLevel.Verbose);
                                    }
                                    else
                                    {
                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Setting mblnIsWritingInExcessCollection = FALSE.", TraceLevel.Verbose);
                                        // In this branch the flag is already false, and the entry
                                        // goes straight into the collection.
                                        SetIsWritingInCollection(false);

                                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] Pushing the entry in the subsystem collection directly instead of serializing it.", TraceLevel.Verbose);
                                        pobjExcessEventLogEntryObject = mudoExcessEvenLogEntrytList.Pop();
                                        try
                                        {
                                            // The cast is used only for logging; if the entry is
                                            // of another type the cast throws, the empty catch
                                            // swallows it, and the entry is still pushed.
                                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: [" + mstrSubsystem + "] The popped eventlog entry = " + ((TELLENOREventLogEntry)pobjExcessEventLogEntryObject).ToString(), TraceLevel.Verbose);
                                        }
                                        catch { }
                                        mudoEventList.PushEx(pobjExcessEventLogEntryObject);
                                        mareEventToNotifyArm.Set();
                                    }
                                }

                                if (mblnIsRequestedToStop)
                                {
                                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Thread is requested to stop so stopping it.", TraceLevel.Verbose);
                                    break;
                                }
                            }
                            catch (System.Exception err)
                            {
                                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Error occured in EventEntryWriter Thread's While block.. Error : " + err.ToString(), TraceLevel.Error);
                            }
                            finally
                            {
                                mMutex.ReleaseMutex();
                            }

                            // While diverting, the writer pauses briefly after each entry, with the
                            // mutex released, which gives the reader a chance to take it.
                            if (mblnIsWritingInExcessCollection)
                            {
                                Thread.Sleep(1);
                            }
                        }

                        // Stops the outer loop as well when the drain loop ended because of a stop
                        // request.
                        if (mblnIsRequestedToStop)
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Thread is requested to stop so stopping it.", TraceLevel.Verbose);
                            break;
                        }
                    }
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Error occured in EventEntryWriter Thread. Error : " + err.ToString(), TraceLevel.Error);
                }
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::ExcessEventLogEntryWriterThread: Exiting the method", TraceLevel.Verbose);
                // Reached after the loop ends or after an exception is caught, which releases
                // StopThread's wait.
                mareExcessEventLogEntryWriterThreadHasStopped.Set();
            }
		
            /// <summary>
            /// Called when we need to make the ActiveFile to be converted to a 
            /// concrete file, so that its records can be read.
            /// </summary>
            private void MakeActiveFileToConcreteFile()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile:  [" + mstrSubsystem + "]  Entered the method", TraceLevel.Verbose);

                try
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile: [" + mstrSubsystem + "] No. of Records in the file = " + mintRecordCounter, TraceLevel.Verbose);

                    // Both -1 (no file yet) and 0 (a fresh, empty file) skip sealing, so an empty
                    // file is never renamed for reading.
                    if (mintRecordCounter > 0)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile:  [" + mstrSubsystem + "]  Active file is requested to read so closing it to make it readable.", TraceLevel.Verbose);
                        ConvertActiveFileToConcreteFile();
                        // A new active file is opened at once, so the writer always has a file to
                        // append to after sealing.
                        InitializeFile();
                    }
                    else
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile: [" + mstrSubsystem + "] Since active file does not contain any records so not making it as concrete file.", TraceLevel.Verbose);
                    }
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile: [" + mstrSubsystem + "] Exception occured while making active file to concrete file. Error is: " + err.ToString(), TraceLevel.Error);
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::MakeActiveFileToConcreteFile:  [" + mstrSubsystem + "]  Entered the method", TraceLevel.Verbose);
            }

            /// <summary>
            /// Sets the writing is in excess collection or not
            /// </summary>
            private void SetIsWritingInCollection(bool pblnIsWritingInCollection)
            {
                mblnIsWritingInExcessCollection = pblnIsWritingInCollection;
            }

            /// <summary>
            /// Initializes the next file for writing.
            /// </summary>
            private void InitializeFile()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::InitializeFile: [" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);
                try
                {
                    // The counter is used before it is incremented, so the value long.MaxValue
                    // itself is never used; the counter restarts at 1 instead.
                    if (mintFileCounter >= long.MaxValue)
                    {
                        mintFileCounter = 1;
                    }

                    mintRecordCounter = 0;

                    // The name is the subsystem, a 16-digit timestamp, the counter and ".da~"; for
                    // subsystem "Sys" and counter 3 it is "Sys" followed by 16 digits and "3.da~".
                    // The "~" marks a file that is still being written.
                    mstrFileName = mstrSubsystem + DateTime.Now.ToString("yyyyMMddHHmmssff") + mintFileCounter + ".da~";
                    mintFileCounter++;

                    // mstrSubsystemFilePath already ends with a separator, so the full name
                    // contains a doubled one; this is why GetFilesToRead compares file names only.
                    mstrFileName = mstrSubsystemFilePath + "\\" + mstrFileName;

                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::InitializeFile: Creating a file in append mode for writing operation. File Name : " + mstrFileName, TraceLevel.Verbose);
                    // Append mode creates the file when it does not exist, and since the name is
                    // new, the file starts empty.
                    mfstreamWriter = File.Open(mstrFileName, FileMode.Append);
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::InitializeFile: Successfully created a file in append mode for writing operation. File Name : " + mstrFileName, TraceLevel.Verbose);
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::InitializeFile: Error while creating the file: " + mstrFileName  + " Error : " + err.ToString(), TraceLevel.Error);
                    // With an empty name, SerializeExcessEventLogEntry calls InitializeFile again
                    // for the next entry.
                    mstrFileName = string.Empty;

                    if (mfstreamWriter != null)
                    {
                        mfstreamWriter.Close();
                    }
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::InitializeFile: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// To Get all the Files to read. 
            /// </summary>
            private ArrayList GetFilesToRead()
            {
                // Returns an empty list rather than null when the folder cannot be listed, so
                // callers can test Count directly.
                ArrayList arlFilesToRead = new ArrayList();

                try
                {
                    string[] strFiles = Directory.GetFiles(mstrSubsystemFilePath);
                    foreach (string strFile in strFiles)
                    {
                        // The extension begins with ".", so a "~" can only appear at index 1 or
                        // later. A result of -1 means the name has no "~": sealed files pass, and
                        // so does a ".da~" file whose renaming failed; only the active file is
                        // left out, by its name (the folder is spelt differently in the two), and
                        // so are the files that could not be deleted.
                        if (((Path.GetExtension(strFile).IndexOf("~") <= 0) || (!Path.GetFileName(strFile).Equals(Path.GetFileName(mstrFileName)))) && !marlUndeletableFiles.Contains(strFile))
                        {
                            arlFilesToRead.Add(strFile);
                        }
                    }
                    // All names begin with the subsystem and a fixed-width timestamp, so sorting
                    // by name puts older files first.
                    arlFilesToRead.Sort();
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::GetFilesToRead(): Error occured. Error: " + err.ToString(), TraceLevel.Error);
                }

                return arlFilesToRead;
            }

            /// <summary>
            /// Deletes all the existing files in the subsystem's PendingData folder once the EventLog Agent Service is Restarted.
            /// </summary>
            private void DeleteExistingDatFiles()
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteExistingDatFiles: [" + mstrSubsystem + "] Entered the method.", TraceLevel.Verbose);

                DirectoryInfo pDi = new DirectoryInfo(mstrSubsystemFilePath);
                // If the folder is missing or its path is empty, this line throws and the
                // constructor's catch ends setup before the writer thread starts.
                FileInfo[] arrFiles = pDi.GetFiles();

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteExistingDatFiles: No. of existing files = " + arrFiles.Length, TraceLevel.Verbose);

                // Every file in the folder is removed, whatever its extension; a failure on one
                // file is logged and the remaining files are still deleted.
                foreach (FileInfo fi in arrFiles)
                {
                    try
                    {
                        fi.Delete();
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteExistingDatFiles: Deleted the file " + fi.Name + " successfully.", TraceLevel.Error);
                    }
                    catch (System.Exception err)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteExistingDatFiles: Error while deleting the file: " + fi.Name + ". Error: " + err.ToString() + "\nStackTrace = " + err.StackTrace, TraceLevel.Error);
                    }
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::DeleteExistingDatFiles: [" + mstrSubsystem + "] Exiting the method.", TraceLevel.Verbose);
            }

            /// <summary>
            /// To Get the DataFilePath beside the application's folder, creating it if needed.
            /// </summary>
            /// <returns>the path of the subsystem's PendingData folder.</returns>
            private string GetDataFilePath()
            {
                string strDataFilePath = string.Empty;

                try
                {
                    // Takes the parent of the executable's folder. For example, an executable in
                    // "...\App\Bin" with subsystem "Sys" gives "...\App\Agent\PendingData\Sys\",
                    // including the trailing separator.
                    string agentPath = Path.GetDirectoryName(Application.ExecutablePath);
                    strDataFilePath = agentPath.Substring(0, agentPath.LastIndexOf(Path.DirectorySeparatorChar, agentPath.Length - 1)) + "\\Agent\\PendingData\\" + mstrSubsystem + "\\";

                    if (!Directory.Exists(strDataFilePath))
                    {
                        Directory.CreateDirectory(strDataFilePath);
                    }
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::GetDataFilePath: Error occured. Error : " + err.ToString(), TraceLevel.Error);
                }

                // Empty if resolving or creating the folder failed.
                return strDataFilePath;
            }

            /// <summary>
            /// Serializes the ExcessEventLogEntry to the active data file.
            /// </summary>
            /// <param name="pobjExcessEventLogEntry">The ExcessEventLogEntry Object</param>
            private void SerializeExcessEventLogEntry(object pobjExcessEventLogEntry)
            {
                ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: ["+ mstrSubsystem +"]  Entered the method.", TraceLevel.Verbose);

                try
                {
                    if (pobjExcessEventLogEntry != null)
                    {
                        // The first active file is created lazily, so a subsystem that never
                        // overflows writes no file. While no active file is open (its creation
                        // failed), it is tried again for each entry.
                        if (mblnIsFirstTime || mstrFileName == string.Empty)
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "]  Initializing the stream writer object for the first time.", TraceLevel.Verbose);
                            InitializeFile();
                            mblnIsFirstTime = false;
                        }

                        if (mfstreamWriter != null)
                        {
                            // Appends one record to the active file, and ProcessTheFile reads the
                            // records back in the same order.
                            mbinaryFormatter.Serialize(mfstreamWriter, pobjExcessEventLogEntry);
                            // The consumer is signalled for entries written to disk as well as for
                            // entries pushed directly.
                            mareEventToNotifyArm.Set();
                            mintRecordCounter++;
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "]  mintRecordCounter = " + mintRecordCounter, TraceLevel.Verbose);
                        }
                        else
                        {
                            ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "]  The Stream object mstreamWriter is null for the file: " + mstrFileName, TraceLevel.Verbose);
                        }

                        TELLENOREventLogEntry pEvent = pobjExcessEventLogEntry as TELLENOREventLogEntry;
                        if (pEvent != null)
                        {
                            // The in-memory reference is dropped once the entry has been handled
                            // here, even if no stream was open and nothing was written.
                            // ProcessTheFile adds a reference back for each entry it reads.
                            pEvent.DelReference();
                        }
                    }
                    else
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "]  pobjExcessEventLogEntry = NULL. So not serializing the entry.", TraceLevel.Verbose);
                    }

                    // The file is sealed at 80% of the maximum: with a maximum of 1000, it is
                    // sealed after its 800th entry and a new file is opened, so no file holds more
                    // than one refill's worth. The check also runs when a null entry was passed.
                    if (mintRecordCounter >= MaxRecordCountsInFile)
                    {
                        ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "] mintRecordCounter >= MaxRecordCountsInFile so re-initializing the new file to write new evenylog entries.", TraceLevel.Verbose);
                        ConvertActiveFileToConcreteFile();
                        InitializeFile();
                    }
                }
                catch (System.Exception err)
                {
                    ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "] Exception occured while serialize eventlog entry. Error is: " + err.ToString(), TraceLevel.Error);
                }

                ELMFileStream.Log("PELNETOThreadSafeFileQueue::SerializeExcessEventLogEntry: [" + mstrSubsystem + "]  Exiting the method.", TraceLevel.Verbose);
            }

            #endregion Private Methods
        }
}
