using System;
using WelneBex;

namespace BrateVio
{
    /// <summary>
    /// Oracle connection settings. The fields start as null and nothing checks them, so callers
    /// must set all three before use.
    /// </summary>
    public class BLMDBConOra : BLMDBConInfo
    {
        /// <summary>
        /// Server/Host Name for Database Connection
        /// </summary>
        private string mstrHostString;

        /// <summary>
        /// Username for Database Connection
        /// </summary>
        private string mstrUser;

        /// <summary>
        /// Password for Database Connection
        /// </summary>
        private string mstrPassword;


        /// <summary>
        /// Constructor - sets the Connection Type to Oracle
        /// </summary>
        public BLMDBConOra()
        {
            // Set in the constructor so ConnectionType reports Oracle before any other property is
            // assigned.
            menumType = TELLENOREnumDBType.Oracle;
        }


        /// <summary>
        /// Accessor/Mutator for Connection Information
        /// </summary>
        public string HostString
        {
            get
            {
                return mstrHostString;
            }
            set
            {
                mstrHostString = value;
            }
        }


        public string UserName
        {
            get
            {
                return mstrUser;
            }
            set
            {
                mstrUser = value;
            }
        }

        /// <summary>
        /// Kept and returned as plain text with no masking, so avoid logging this object's values.
        /// </summary>
        public string Password
        {
            get
            {
                return mstrPassword;
            }
            set
            {
                mstrPassword = value;
            }
        }

    } 
}
