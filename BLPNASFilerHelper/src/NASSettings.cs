using System;
using System.Collections.Generic;
using System.IO;
using NetApp.Manage;
using WelneBex;

namespace BLPNASFilerHelper
{
    /// <summary>
    /// The settings of one filer, one object per row of the individual settings, filled by
    /// BrateVio.BLBDBInfoConfig.GetCommonSettingsFromDB and handed to the reader and the watcher.
    /// </summary>
    public class NASSettings
    {
        /// <summary>
        /// The individual settings row id (cisIndividualSetID), the first field of every data line.
        /// </summary>
        public int mintFilerSystemId;
        public string mstrIPAddress;
        public string mstrMachineName;
        /// <summary>
        /// The ONTAPI version the filer is called with.
        /// </summary>
        public int mintMajorVersion;
        public int mintMinorVersion;
        public int mintMatchTimeDifference;
        /// <summary>
        /// The filer's admin login, for its ONTAPI calls.
        /// </summary>
        public string mstrUserName;
        public string mstrPassword;
        /// <summary>
        /// Seconds the reader pauses between ranges of records.
        /// </summary>
        public int mintEventReaderDelay;
        /// <summary>
        /// The audit log folder: a local path ("C:\...") or one on the filer ("\etc$\log").
        /// </summary>
        public string mstrEvtLogPath;
        public NASEnumCFSType menmType;
        /// <summary>
        /// The reader class and the DLL it is loaded from.
        /// </summary>
        public string mstrClassId;
        public string mstrDllName;
        public int mintDeviceId;
        /// <summary>
        /// Share name -> mount point on the filer's volume. Share names are compared without case,
        /// as CIFS does.
        /// </summary>
        public Dictionary<string, string> mNASSharedPathDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public int mintEvtRecordsCounter;
        /// <summary>
        /// The newest audit log write time processed so far.
        /// </summary>
        public DateTime mdtLastEvtReadTime;
        /// <summary>
        /// Not set by the settings; only logged.
        /// </summary>
        public LTAEnumThreadType menmCollectType;
        public string mstrFolderName;
        public string mstrLogFileName;
        public string mstrBackupLogFileName;

        /// <summary>
        /// Fills the shared path collection with the filer's CIFS shares and their mount points,
        /// read through ONTAPI (cifs-share-list-iter-start/next/end). Throws when the filer cannot
        /// be reached, refuses the login or fails a call, so that the caller falls back to the
        /// shared paths kept in the database.
        /// </summary>
        public void ConvertPath()
        {
            NaServer objNaServer = new NaServer(mstrIPAddress, mintMajorVersion, mintMinorVersion);
            objNaServer.ServerType = NaServer.SERVER_TYPE.FILER;
            objNaServer.Port = 80;
            objNaServer.TransportType = NaServer.TRANSPORT_TYPE.HTTP;
            objNaServer.Style = NaServer.AUTH_STYLE.LOGIN_PASSWORD;
            objNaServer.SetAdminUser(mstrUserName, mstrPassword);

            NaElement objStart = objNaServer.Invoke("cifs-share-list-iter-start");
            string strTag = objStart.GetChildContent("tag");
            string strRecords = objStart.GetChildContent("records");
            mNASSharedPathDictionary.Clear();
            try
            {
                while (true)
                {
                    NaElement objNext = objNaServer.Invoke("cifs-share-list-iter-next", "tag", strTag, "maximum", strRecords);
                    NaElement objShares = objNext.GetChildByName("cifs-shares");
                    if (objNext.GetChildIntValue("records", 0) == 0 || objShares == null)
                    {
                        break;
                    }
                    foreach (NaElement objShare in objShares.GetChildren())
                    {
                        mNASSharedPathDictionary[objShare.GetChildContent("share-name")] = objShare.GetChildContent("mount-point");
                    }
                }
            }
            finally
            {
                objNaServer.Invoke("cifs-share-list-iter-end", "tag", strTag);
            }
        }

        /// <summary>
        /// Whether a path on the filer's volume ("/vol/vol0/data/dir", forward slashes) is a
        /// directory: the path is turned into the UNC path of the first share (not an admin share
        /// ending in "$") whose mount point holds it, and that is checked. False when no share
        /// holds it.
        /// </summary>
        public bool IsDirectory(string pstrPhysicalPath)
        {
            foreach (KeyValuePair<string, string> kvpShare in mNASSharedPathDictionary)
            {
                string strMountPoint = kvpShare.Value.TrimEnd('/');
                if (!kvpShare.Key.Trim().EndsWith("$") &&
                    (pstrPhysicalPath == strMountPoint || pstrPhysicalPath.StartsWith(strMountPoint + "/")))
                {
                    return Directory.Exists("\\\\" + mstrIPAddress + "\\" + kvpShare.Key + pstrPhysicalPath.Substring(strMountPoint.Length).Replace("/", "\\"));
                }
            }
            return false;
        }
    }
}
