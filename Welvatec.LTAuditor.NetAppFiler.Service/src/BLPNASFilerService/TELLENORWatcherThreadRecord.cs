using System.Collections;
using WelneBex;


using LorlaZa;


using System.IO;
using LannoVia;
using System.Xml.Schema;

namespace Welvatec.LTAuditor.NetAppFiler.Service.BLPNASFilerService
{
    /// This class wraps metadata about the watcher object. 
    // Used by the watchers themselves and the audit
    public class TELLENORWatcherThreadRecord
    {
        /// <summary>
        /// Property holds if all operation are to be watched. If true auditing will be done for all Operations
        /// </summary>
        public bool AllOperations { get { return mblnAllOperations; } set { mblnAllOperations = value; } }
        ///Returns the Operation List property
        public ArrayList OperationsList
        {
            // Returns the live list, so callers edit it in place; it cannot be replaced.
            get { return malOperationsList; }
        }

        /// Property holds the string value for the path of the directory to watch. 
        public string Path
        {
            get { return mstrPath; }
            set { mstrPath = value; }
        }


        /// Property tells if sub folders must be watched.This can have only two values. True or False
        public bool IsIncludeSubfolder
        {
            get { return mblnIsIncludeSubfolder; }
            set { mblnIsIncludeSubfolder = value; }
        }

        /// Returns the ArrayList of all watcher objects being watched.
        public ArrayList WatcherObjects { get { return marlWatcherObjects; } set { marlWatcherObjects = value; } }

        #region "Private"

        ArrayList malOperationsList = new ArrayList();
        bool mblnAllOperations;
        string mstrPath;
        ArrayList marlWatcherObjects;
        bool mblnIsIncludeSubfolder;

        #endregion
    }
}
