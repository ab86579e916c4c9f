/*
 * Holds the settings that all filers share, as BLBDBInfoConfig.GetCommonSettings returns them.
 * frmSettings.LoadSettings copies each value into its fields and falls back to the Settings
 * defaults when HasRows is false.
 */
using System;

namespace BrateVio
{
    public class CommonSettings
    {
        #region "Private Variables"
        private bool _LogForService;
        private bool _LogForEVT;
        private bool _LogForWatcher;
        private bool _LogForDB;
        /// <summary>
        /// Int64, while the two intervals below are int. frmSettings casts the intervals from long
        /// with (int), which keeps only the low 32 bits of larger values.
        /// </summary>
        private Int64 _LogLifeCycle;
        private int _ArchiveUnmatchedInterval;
        private int _DeleteUnmatchedInterval;
        /// <summary>
        /// The value shown as Evt Log Reader Threshold; when no row exists, the form shows 100 from
        /// Settings.NETAPP_THRESHOLD_FOR_EVT_RECORDS instead.
        /// </summary>
        private Int64 _EventLogReader;
        private Int64 _FileWatcher;
        private bool _HasRows;
        private Int64 _CommonSetID;



        #endregion

        #region "Public Properties"


        /// <summary>
        /// false when no stored row was found. The other fields then hold their type defaults
        /// (false or 0), and frmSettings shows the Settings defaults in their place.
        /// </summary>
        public bool HasRows
        {
            get { return _HasRows; }
            set { _HasRows = value; }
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

        public Int64 CommonSetID
        {
            get { return _CommonSetID; }
            set { _CommonSetID = value; }
        }



        #endregion
    }
}
