using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace BLPFileManagement
{
    /// <summary>
    /// Reads the files of the folder LogToRead line by line and hands each complete line, as a
    /// TELLENORFileEntry, to every registered consumer; then keeps following the files for new lines
    /// and new files, once a second. Its position is kept in the TELLENORLogSend it was given (the
    /// one the forwarder saves as its checkpoint): FileName and RecordIndex name the last line sent
    /// (the forwarder sets them), ReadFrom the (UTC) start of the last pass at whose end every line
    /// handed over had been sent. On a start, a file with no write after ReadFrom counts as read,
    /// FileName goes on after line RecordIndex, any other file is read from its first line.
    /// </summary>
    public class PELNETOFileManager
    {
        #region | Instance Variables
        /// <summary>The format ReadFrom is kept in: UTC, to the tick, readable by Convert.ToDateTime.</summary>
        private const string READ_FROM_FORMAT = "yyyy-MM-dd HH:mm:ss.fffffff";

        private readonly BLPConfig.TELLENORLogSend mudoLogSend;
        private readonly ArrayList marlConsumers = new ArrayList();
        private readonly Hashtable mhtPositions = new Hashtable();
        private readonly ManualResetEvent mmreStopRequested = new ManualResetEvent(false);
        private Thread mThread;
        /// <summary>The last line handed over: its file and line number (none yet: null).</summary>
        private string mstrLastFile;
        private int mintLastLine;
        #endregion

        /// <summary>
        /// The position of one file: bytes and lines read so far.
        /// </summary>
        private class FilePosition
        {
            public long Offset;
            public int LineNumber;
        }

        public PELNETOFileManager(BLPConfig.TELLENORLogSend pudoLogSend)
        {
            mudoLogSend = pudoLogSend;
        }

        /// <summary>
        /// Adds a consumer: each line is pushed into pudoList and pareNotify is set. The first
        /// registration starts the reading thread.
        /// </summary>
        public void Register(PELNETOThreadSafeLinkList pudoList, AutoResetEvent pareNotify)
        {
            lock (marlConsumers)
            {
                marlConsumers.Add(new object[] { pudoList, pareNotify });
                if (mThread == null)
                {
                    mThread = new Thread(new ThreadStart(ReaderThread));
                    mThread.Name = "File Manager Reader Thread";
                    mThread.IsBackground = true;
                    mThread.Start();
                }
            }
        }

        /// <summary>
        /// Stops the reading thread; no line is handed over after it returns.
        /// </summary>
        public void StopSendingEventsToConsumers()
        {
            mmreStopRequested.Set();
            if (mThread != null)
            {
                mThread.Join();
            }
        }

        private void ReaderThread()
        {
            bool blnFirstPass = true;
            do
            {
                DateTime dtPassStart = DateTime.UtcNow;
                try
                {
                    ReadFolder(blnFirstPass);
                    blnFirstPass = false;
                    // Only once the last line handed over was sent do the files written before
                    // this pass hold no line still to be sent.
                    if (mstrLastFile == null || (mstrLastFile == mudoLogSend.FileName && mintLastLine.ToString() == mudoLogSend.RecordIndex))
                    {
                        mudoLogSend.ReadFrom = dtPassStart.ToString(READ_FROM_FORMAT);
                    }
                }
                catch
                {
                    // The folder could not be read this time: try again on the next pass.
                }
            }
            while (!mmreStopRequested.WaitOne(1000, false));
        }

        /// <summary>
        /// One pass over the folder, the files in the order they were last written.
        /// </summary>
        private void ReadFolder(bool pblnFirstPass)
        {
            // The checkpoint as it was before this pass (the pass moves it on).
            DateTime dtReadFrom = string.IsNullOrEmpty(mudoLogSend.ReadFrom) ? DateTime.MinValue : Convert.ToDateTime(mudoLogSend.ReadFrom);
            string strCheckpointFile = mudoLogSend.FileName;
            int intCheckpointLine = Convert.ToInt32(mudoLogSend.RecordIndex);
            string[] arrFiles = Directory.GetFiles(mudoLogSend.LogToRead);
            DateTime[] arrWritten = new DateTime[arrFiles.Length];
            for (int i = 0; i < arrFiles.Length; i++)
            {
                arrWritten[i] = File.GetLastWriteTimeUtc(arrFiles[i]);
            }
            Array.Sort(arrWritten, arrFiles);

            for (int i = 0; i < arrFiles.Length && !mmreStopRequested.WaitOne(0, false); i++)
            {
                string strName = Path.GetFileName(arrFiles[i]);
                FilePosition udoPosition = (FilePosition)mhtPositions[strName];
                if (udoPosition == null)
                {
                    udoPosition = new FilePosition();
                    mhtPositions[strName] = udoPosition;
                    if (pblnFirstPass && strName == strCheckpointFile)
                    {
                        SkipLines(arrFiles[i], udoPosition, intCheckpointLine);
                    }
                    else if (pblnFirstPass && arrWritten[i].Ticks <= dtReadFrom.Ticks)
                    {
                        SkipLines(arrFiles[i], udoPosition, int.MaxValue);
                    }
                }
                ReadNewLines(arrFiles[i], strName, udoPosition);
            }
        }

        /// <summary>
        /// Moves the position past the first plintLines complete lines of the file.
        /// </summary>
        private void SkipLines(string pstrPath, FilePosition pudoPosition, int plintLines)
        {
            using (FileStream udoStream = new FileStream(pstrPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                int intByte;
                long lngOffset = 0;
                while (pudoPosition.LineNumber < plintLines && (intByte = udoStream.ReadByte()) >= 0)
                {
                    lngOffset++;
                    if (intByte == '\n')
                    {
                        pudoPosition.LineNumber++;
                        pudoPosition.Offset = lngOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Hands over the complete lines written after the position (a last line without its newline
        /// waits for the next pass) and moves the position past them.
        /// </summary>
        private void ReadNewLines(string pstrPath, string pstrName, FilePosition pudoPosition)
        {
            byte[] arrBytes;
            using (FileStream udoStream = new FileStream(pstrPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (udoStream.Length < pudoPosition.Offset)
                {
                    // The file was truncated or replaced: read it again from its start.
                    pudoPosition.Offset = 0;
                    pudoPosition.LineNumber = 0;
                }
                udoStream.Position = pudoPosition.Offset;
                arrBytes = new byte[udoStream.Length - pudoPosition.Offset];
                int intRead = 0;
                while (intRead < arrBytes.Length)
                {
                    int intCount = udoStream.Read(arrBytes, intRead, arrBytes.Length - intRead);
                    if (intCount <= 0)
                    {
                        break;
                    }
                    intRead += intCount;
                }
            }

            int intLineStart = 0;
            bool blnHandedOver = false;
            for (int i = 0; i < arrBytes.Length; i++)
            {
                if (arrBytes[i] != '\n')
                {
                    continue;
                }
                TELLENORFileEntry udoEntry = new TELLENORFileEntry();
                udoEntry.FileName = pstrName;
                udoEntry.LineNumber = ++pudoPosition.LineNumber;
                udoEntry.LineData = Encoding.UTF8.GetString(arrBytes, intLineStart, i - intLineStart).TrimEnd('\r');
                intLineStart = i + 1;
                HandOver(udoEntry);
                blnHandedOver = true;
            }
            pudoPosition.Offset += intLineStart;
            if (blnHandedOver)
            {
                mstrLastFile = pstrName;
                mintLastLine = pudoPosition.LineNumber;
                lock (marlConsumers)
                {
                    foreach (object[] arrConsumer in marlConsumers)
                    {
                        ((AutoResetEvent)arrConsumer[1]).Set();
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the entry to every consumer, with one reference for each.
        /// </summary>
        private void HandOver(TELLENORFileEntry pudoEntry)
        {
            lock (marlConsumers)
            {
                pudoEntry.AddReference(marlConsumers.Count);
                foreach (object[] arrConsumer in marlConsumers)
                {
                    ((PELNETOThreadSafeLinkList)arrConsumer[0]).Push(pudoEntry);
                }
            }
        }
    }
}
