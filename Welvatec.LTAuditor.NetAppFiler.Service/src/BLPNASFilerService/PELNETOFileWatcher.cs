/*
 * Watches one directory with a FileSystemWatcher and turns each enabled file event into a record
 * pushed onto a list the caller supplies. The constructor's bit flags choose which events are
 * handled, and the notify filter is turned into one change detail that is stamped on every record.
 * Each record carries the UTC time the handler ran, the change type, the path under the watched
 * path, and the new path for renames or "-" otherwise. Dispose detaches the handlers and releases
 * the watcher.
 */
using System;
using System.IO;
using WelneBex;

using LorlaZa;

using LannoVia;
using Welvatec.LTAuditor.Windows.Auditing.Utilities.Memory;


namespace Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService
{
    /// <summary>
    /// This class implement the watcher object for files and folders
    /// </summary>
    public class PELNETOFileWatcher:PELNETODisposableObject
    {
        //Member Variables
        NASEnumChangeDetails menmChangeDetails;
        /// <summary>
        /// Supplied by the caller; this class only pushes records to it, from the watcher's event
        /// threads.
        /// </summary>
        PELNETOThreadSafeLinkList mudoWatcherRecordsList;
        FileSystemWatcher mWatcher;
        string mstrWatchedPath;

        public PELNETOFileWatcher(bool IncludeSubFolders, NotifyFilters flrNotifyFilter, string strFPath, PELNETOThreadSafeLinkList udoWatcherList, int pintFSAFileWatcherInternalBufferSize,int pintWatchFlag)
        {
            // Stored before the directory check, so a watcher for a missing directory still keeps
            // the list.
            mudoWatcherRecordsList = udoWatcherList;
            // For a missing path, or a file's, no watcher is created and mWatcher stays null. Dispose
            // still touches mWatcher, but its catch swallows the resulting error.
            if (!Directory.Exists(strFPath))
            {
                return;
            }
            // Mono's watcher does not map backslash (UNC) paths: it watches the full (mapped) path,
            // and ToWatchedPath gives each event's path back under the watched path, as on Windows.
            mstrWatchedPath = strFPath;
            mWatcher = new FileSystemWatcher(Path.GetFullPath(strFPath), "*.*");
            // Multiplies the watcher's default buffer size, e.g. the default 8192 bytes times 4
            // gives 32768.
            mWatcher.InternalBufferSize *= pintFSAFileWatcherInternalBufferSize;
            mWatcher.NotifyFilter = flrNotifyFilter;
            // Matches the filter exactly, so a combined filter such as FileName | LastWrite maps
            // to Undefined.
            menmChangeDetails = GetChangeInfo(flrNotifyFilter);
            // Each bit subscribes one handler, e.g. a value with only the created and deleted bits
            // set records no changes or renames.
            if ((pintWatchFlag & (int)NASEnumWatchFlag.IsModified) > 0)
            {
                mWatcher.Changed += new FileSystemEventHandler(FileChanged);
            }
            if ((pintWatchFlag & (int)NASEnumWatchFlag.IsCreated) > 0)
            {
                mWatcher.Created += new FileSystemEventHandler(FileCreated);
            }
            if ((pintWatchFlag & (int)NASEnumWatchFlag.IsDeleted) > 0)
            {
                mWatcher.Deleted += new FileSystemEventHandler(FileDeleted);
            }
            if ((pintWatchFlag & (int)NASEnumWatchFlag.IsRenamed) > 0)
            {
                mWatcher.Renamed += new RenamedEventHandler(FileReNamed);
            }
            mWatcher.IncludeSubdirectories = IncludeSubFolders;
            // Enabled last, so no event arrives before the handlers and options are in place.
            mWatcher.EnableRaisingEvents = true;
        }

        //Logs the Created Event
        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // The time is taken when the handler runs, not when the change happened.
                DateTime lUTCTimeNow = DateTime.Now.ToUniversalTime();
                CreateRecord(lUTCTimeNow, e.ChangeType, ToWatchedPath(e.FullPath),"-");
            }
            catch { }
        }
        //Logs the ReNamed Event

        private void FileReNamed(object sender, RenamedEventArgs e)
        {
            try
            {
                DateTime lUTCTimeNow = DateTime.Now.ToUniversalTime();
                // For renames the old path goes in FullPath and the new path in NewFileName.
                CreateRecord(lUTCTimeNow, e.ChangeType, ToWatchedPath(e.OldFullPath), ToWatchedPath(e.FullPath));
            }
            catch { }
        }

        //Logs the Deleted Event
        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                DateTime lUTCTimeNow = DateTime.Now.ToUniversalTime();
                CreateRecord(lUTCTimeNow, e.ChangeType, ToWatchedPath(e.FullPath),"-");
            }
            catch { }

        }

        //Logs the Changed Event
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            try
            {
                DateTime lUTCTimeNow = DateTime.Now.ToUniversalTime();
                CreateRecord(lUTCTimeNow, e.ChangeType, ToWatchedPath(e.FullPath),"-");
            }
            catch { }
        }

        private void CreateRecord(DateTime dtDateTime, WatcherChangeTypes pChangeType, string strFileName,string strNewFileName)
        {
            TELLENORWatcherRecord myFilerRecord = new TELLENORWatcherRecord();
            // Converts by member name, so every WatcherChangeTypes name received must exist in
            // NASEnumChange; otherwise Parse throws, the handler's catch swallows it, and the
            // event is lost.
            myFilerRecord.Change = (NASEnumChange)Enum.Parse(typeof(NASEnumChange), pChangeType.ToString());
            myFilerRecord.ChangeDetails = menmChangeDetails;
            myFilerRecord.DateTime = dtDateTime;
            myFilerRecord.FullPath = strFileName;
            myFilerRecord.NewFileName = strNewFileName;
            mudoWatcherRecordsList.Push(myFilerRecord);
        }

        //Returns an event's path under the watched path, with '\' between its parts
        private string ToWatchedPath(string strEventPath)
        {
            // Keeps the path text as the caller gave it, e.g. watched "\\srv\share" with event
            // "<full path>/a/b.txt" gives "\\srv\share\a\b.txt".
            return mstrWatchedPath + strEventPath.Substring(mWatcher.Path.Length).Replace('/', '\\');
        }

        //Returns the change filter applied to the object
        private NASEnumChangeDetails GetChangeInfo(NotifyFilters notifyFilter)
        {
            switch (notifyFilter)
            {
                case NotifyFilters.Attributes:
                    return NASEnumChangeDetails.Attributes;
                case NotifyFilters.CreationTime:
                    return NASEnumChangeDetails.CreationTime;
                case NotifyFilters.DirectoryName:
                    return NASEnumChangeDetails.DirectoryName;
                case NotifyFilters.FileName:
                    return NASEnumChangeDetails.FileName;
                case NotifyFilters.LastAccess:
                    return NASEnumChangeDetails.LastAccess;
                case NotifyFilters.LastWrite:
                    return NASEnumChangeDetails.LastWrite;
                case NotifyFilters.Security:
                    return NASEnumChangeDetails.Security;
                case NotifyFilters.Size:
                    return NASEnumChangeDetails.Size;
                default:
                    return NASEnumChangeDetails.Undefined;
            }
        }

        //IDispoable method on object Dispose
        protected override void Dispose(bool disposing)
        {
            // Runs once and only on an explicit dispose; the catch also covers a watcher that was
            // never created.
            if (disposing && !IsDisposed)
            {
                try
                {
                    mWatcher.EnableRaisingEvents = false;
                    mWatcher.Created -= new FileSystemEventHandler(FileCreated);
                    mWatcher.Renamed -= new RenamedEventHandler(FileReNamed);
                    mWatcher.Deleted -= new FileSystemEventHandler(FileDeleted);
                    mWatcher.Changed -= new FileSystemEventHandler(FileChanged);
                    mWatcher.Dispose();
                }
                catch { }
            }
            // The base class is called on every path so its own state is updated.
            base.Dispose(disposing);
        }
    }
}
