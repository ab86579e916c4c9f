/*
 * Abstract base holding a database type that subclasses set and callers read through the read-only
 * ConnectionType property.
 */
namespace DatabaseConInfoSetup
{
    public abstract class BLMDBConInfo
    {
        #region member variables
        protected Enumerations.TELLENOREnumDBType menumType;
        #endregion

        #region Properties
        public Enumerations.TELLENOREnumDBType ConnectionType
        {
            get
            {
                return menumType;
            }
        }
        #endregion
    }
}
