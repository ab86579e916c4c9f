/*
 * Carries one filer's settings together with a copy of the common settings;
 * BLBDBInfoConfig.GetNASLocalSettings returns filers in this form and InsertUpdateNASLocalSettings
 * stores them. Utility.TestConnection reuses it for the database connection fields only, which
 * frmSettings.GetDatabaseSettings fills. The public static fields hold the defaults frmSettings
 * gives a new filer and missing common settings. They are not constants, so an assignment anywhere
 * changes the default for every later use.
 */
using System;
using System.Collections;

namespace BrateVio
{
    public class Settings
    {
        #region "Private Variables"
        private string _ServerName;
        private string _DBName;
        /// <summary>
        /// Holds a BLMDBConSQL.enumConType value cast to short: 1 for Windows and 2 for SQL Server
        /// authentication.
        /// </summary>
        private short _ConnectionType;
        private string _UserName;
        private string _Password;
        private string _IPAddress;
        private int _MajorVersion;
        private int _MinorVersion;
        private string _LocalUserName;
        /// <summary>
        /// frmSettings stores the output of GetEncryptedString here before saving and decrypts it
        /// with GetDecryptedString when editing; ReadFilerEditor and NetAppConnectionTest see the
        /// plain text.
        /// </summary>
        private string _LocalPassword;
        private int _MatchTimeDiff;
        private bool _LogForService;
        private bool _LogForEVT;
        private bool _LogForWatcher;
        private bool _LogForDB;
        private Int64 _LogLifeCycle;
        private int _ArchiveUnmatchedInterval;
        private int _DeleteUnmatchedInterval;
        private int _EventReaderDelay;
        private Int64 _LocalSettingsID;
        /// <summary>
        /// ArrayList of string[] rows {set ID, shared path, mount point}; frmSettings rebuilds it
        /// from the editor grid or from marrSharedPaths before each save.
        /// </summary>
        private ArrayList _MountPointSettings;
        private string _EvtLogPath;
        private Int64 _EventLogReader;
        private Int64 _FileWatcher;
        private bool _HasRows;
        /// <summary>
        /// Backs the MachineName property only; the public MachineNameCellera field below is
        /// separate storage.
        /// </summary>
        private string _CellerraMachineName ;
        private string _FilerType;
        private char _ActionToBeTaken;
        /// <summary>
        /// 0 for a filer that is not yet stored; frmSettings tags shared path rows with this ID as
        /// text.
        /// </summary>
        private Int64 _IndividualSetID;
        /// <summary>
        /// Key into the filer system names, which frmSettings holds with the ID as text; it stays 0
        /// when no type matched.
        /// </summary>
        private int _FilerSystemID;
        private int _DaysToKeepEvtFiles;
        private int _ReaderThreadSleepIntervalInMilliseconds;
        private int _ReaderThreadWhileLoopSleepIntervalInMilliseconds;
        private bool _cisAuditing;
        #endregion

        #region "Public Properties"
        /// <summary>
        /// frmSettings reads HasRows only on CommonSettings, not here.
        /// </summary>
        public bool HasRows
        {
            get { return _HasRows; }
            set { _HasRows = value; }
        }

        public string ServerName
        {
            get { return _ServerName; }
            set { _ServerName = value; }
        }
        public string DBName
        {
            get { return _DBName; }
            set { _DBName = value; }
        }
        public short ConnectionType
        {
            get { return _ConnectionType; }
            set { _ConnectionType = value; }
        }
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public string IPAddress
        {
            get { return _IPAddress; }
            set { _IPAddress = value; }
        }

        public int MajorVersion
        {
            get { return _MajorVersion; }
            set { _MajorVersion = value; }
        }
        public int MinorVersion
        {
            get { return _MinorVersion; }
            set { _MinorVersion = value; }
        }
        public string LocalUsername
        {
            get { return _LocalUserName; }
            set { _LocalUserName = value; }
        }

        public string LocalPassword
        {
            get { return _LocalPassword; }
            set { _LocalPassword = value; }
        }
        public int MatchTimeDiff
        {
            get { return _MatchTimeDiff; }
            set { _MatchTimeDiff = value; }
        }
        public bool LogForService
        {
            get { return _LogForService; }
            set { _LogForService = value; }
        }
        public bool LogForEVT
        {
            get { return _LogForEVT; }
            set { _LogForEVT = value; }
        }
        public bool LogForWatcher
        {
            get { return _LogForWatcher; }
            set { _LogForWatcher = value; }
        }
        public bool LogForDB
        {
            get { return _LogForDB; }
            set { _LogForDB = value; }
        }

        public Int64 LogLifeCycle
        {
            get { return _LogLifeCycle; }
            set { _LogLifeCycle = value; }
        }

        public int ArchiveUnmatchedInterval
        {
            get { return _ArchiveUnmatchedInterval; }
            set { _ArchiveUnmatchedInterval = value; }
        }

        public int DeleteUnmatchedInterval
        {
            get { return _DeleteUnmatchedInterval; }
            set { _DeleteUnmatchedInterval = value; }
        }

        public int EventReaderDelay
        {
            get { return _EventReaderDelay; }
            set { _EventReaderDelay = value; }
        }

        public Int64 LocalSettingsID
        {
            get { return _LocalSettingsID; }
            set { _LocalSettingsID = value; }
        }

        public ArrayList MountPointSettings
        {
            get { return _MountPointSettings; }
            set { _MountPointSettings = value; }
        }

        public string EvtLogPath
        {
            get { return _EvtLogPath; }
            set { _EvtLogPath = value; }
        }
        public Int64 EventLogReader
        {
            get { return _EventLogReader; }
            set { _EventLogReader = value; }
        }
        public Int64 FileWatcher
        {
            get { return _FileWatcher; }
            set { _FileWatcher = value; }
        }

        /// <summary>
        /// Reads and writes _CellerraMachineName; assigning MachineNameCellera does not change this
        /// value.
        /// </summary>
        public string MachineName
        {
            get { return _CellerraMachineName; }
            set { _CellerraMachineName = value; }
        }

        public string FilerType
        {
            get { return _FilerType; }
            set { _FilerType = value; }
        }

        public char ActionToBeTaken
        {
            get { return _ActionToBeTaken; }
            set { _ActionToBeTaken = value; }
        }
        public Int64 IndividualSetID
        {
            get { return _IndividualSetID; }
            set { _IndividualSetID = value; }
        }

        public int FilerSystemID
        {
            get { return _FilerSystemID; }
            set { _FilerSystemID = value; }
        }

        public int DaysToKeepEvtFiles
        {
            get { return _DaysToKeepEvtFiles; }
            set { _DaysToKeepEvtFiles = value; }
        }

        public int ReaderThreadSleepIntervalInMilliseconds
        {
            get { return _ReaderThreadSleepIntervalInMilliseconds; }
            set { _ReaderThreadSleepIntervalInMilliseconds = value; }
        }
        public int ReaderThreadWhileLoopSleepIntervalInMilliseconds
        {
            get { return _ReaderThreadWhileLoopSleepIntervalInMilliseconds; }
            set { _ReaderThreadWhileLoopSleepIntervalInMilliseconds = value; }
        }

        public bool IsAuditing
        {
            get { return _cisAuditing; }
            set { _cisAuditing = value; }
        }

        #endregion

        
        /// <summary>
        /// frmSettings.ReadFilerEditor fills these two fields from the editor, while the filer list
        /// shows the IPAddress and MachineName properties; the two pairs do not share storage.
        /// </summary>
        public string MachineNameCellera = string.Empty;
        public string IpAddressCellera = string.Empty;
        public static string NETAPP_IP_ADDRESS = string.Empty;
        /// <summary>
        /// Defaults for a filer created with Add in frmSettings. They are read at each use, so
        /// changing one at run time takes effect on the next Add.
        /// </summary>
        public static int NETAPPS_MAJOR_VERSION = 1;
        public static int NETAPPS_MINOR_VERSION = 7;
        public static string NETAPPS_USER_NAME = string.Empty;
        public static string NETAPPS_PASSWORD = string.Empty;
        public static int NETAPPS_MATCH_TIME_DIFFERENCE = 10;
        public static bool NETAPPS_LOG_FOR_SERVICE = false;
        public static bool NETAPPS_LOG_FOR_WATCHER = false;
        public static bool NETAPPS_LOG_FOR_EVT = false;
        public static bool NETAPPS_LOG_FOR_DB = false;
        /// <summary>
        /// Common-settings defaults that LoadSettings shows when GetCommonSettings finds no row:
        /// life cycle 20, archive interval 4, delete interval 100, and 100 for both thresholds
        /// below.
        /// </summary>
        public static Int32 NETAPPS_LOG_LIFE_CYCLE = 20;
        public static Int32 NETAPPS_ARCHIVE_UNMATCHED_RECORDS = 4;
        public static Int32 NETAPS_DELETE_UNMATCHED_RECORDS = 100;
        public static Int32 NETAPPS_EVENT_READER_DELAY = 2;
        /// <summary>
        /// With C# escaping undone, the stored text is \etc$\log, with single backslashes.
        /// </summary>
        public static string NETAPP_EVENT_LOG_PATH = "\\etc$\\log";
        public static Int64 NETAPP_THRESHOLD_FOR_EVT_RECORDS = 100;
        public static Int64 NETAPP_THRESHOLD_FOR_WATCHER_PROCESS = 100;
        /// <summary>
        /// Add fills Days To Keep Evt Files and the two reader sleep fields with these three
        /// values.
        /// </summary>
        public static Int32 NAS_DAYS_TO_KEEP_EVT_FILE = 180;
        public static Int32 NAS_READER_THRESHOLD_SLEEP_INT = 4;
        public static Int32 NAS_READER_THRESHOLD_WHILE_LOOP_SLEEP_INT = 4;
    }
}
