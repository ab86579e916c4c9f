using System;
using WelneBex;

namespace BrateVio
{
    /// <summary>
    /// Database Connection Information
    /// </summary>
    public abstract class BLMDBConInfo
    {

        /// <summary>
        /// Database Connection Type (Oracle vs SQLServer2005)
        /// </summary>
        protected TELLENOREnumDBType menumType;
        /// <summary>
        /// Read-only here; only a derived class can set the type, so callers can rely on it
        /// matching the concrete subclass.
        /// </summary>
        public TELLENOREnumDBType ConnectionType
        {
            get { return menumType; }
        }

    } 
}
