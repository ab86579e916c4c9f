namespace WelneBex
{
    public class NASAppSettings
    {
        #region Constants
        /// <summary>
        /// Comma-separated list of security event IDs to watch; keep the values separated by commas
        /// with no spaces if the list is split on commas.
        /// </summary>
        public const string NAS_REGISTERED_EVENT_IDS = "560,563";
        #endregion

        #region Others
        public static bool NAS_LOG_FOR_SERVICE = false;
        public static bool NAS_LOG_FOR_WATCHER = false;
        public static bool NAS_LOG_FOR_EVT = false;
        public static bool NAS_LOG_FOR_DB = false;
        #endregion

        #region Global Variables
        public static int NAS_LOG_LIFE_CYCLE = 20;
        public static string NAS_NFAFILTER_CONFIG_PATH = string.Empty;
        public const string NAS_FILTER_FILE_NAME = "NASFilters.xml";
        public const string NAS_DATABASE_FILE_NAME = "DBConfig.cfg";
        /// <summary>
        /// Begins with a backslash, so it is a relative path that goes after a device or share
        /// root, not a full path.
        /// </summary>
        public static string NAS_EVENT_LOG_PATH = @"\etc$\log";		//Source path from where .evt file has to be read.
        /// <summary>
        /// A pass reads at most this many records, so a larger value means fewer but bigger reads.
        /// </summary>
        public static long NAS_THRESHOLD_FOR_EVT_RECORDS = 10;		// no of records have to be read in a single pass.
        public static long NAS_THRESHOLD_FOR_WATCHER_PROCESS = 10;		//Threshold value for number of record to be written into database
        /// <summary>
        /// Null until configured; code that loops over it has to allow for no watcher paths.
        /// </summary>
        public static string[] NAS_EVENT_WATCHER_PATH = null;			// single or multiple watcher path configured for monitoring
        /// <summary>
        /// Archiving at 4 days comes before deletion at 7; keep archive days below delete days.
        /// </summary>
        public static int NAS_ARCHIVE_UNMATCHED_RECORDS = 4;			// Days to archive
        public static int NAS_DELETE_UNMATCHED_RECORDS = 7;		// Days to delete
        public static string NAS_ASSEMBLY_PATH = string.Empty;		// Assembly Path
        public const string NAS_EVENT_LOG_SOURCE_NAME = "NASAUDITING";
        //Capture the current NASAUDITING Security Log name
        public static string NAS_LOG_NAME = "security";
        #endregion
    }
}
