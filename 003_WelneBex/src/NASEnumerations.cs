namespace WelneBex
{
    public enum NASEnumOperation
    {
        /// <summary>
        /// Explicit values start at 1, so a default of 0 matches no operation; keep existing
        /// numbers unchanged if values are stored.
        /// </summary>
        AccessFile = 1,
        AccessDirectory = 2,
        CreateDirectory = 3,
        CreateFile = 4,
        DeleteFile = 5,
        DeleteFolder = 6,
        RenameFile = 7,
        RenameDirectory = 8,
        WriteDACL = 9,
        WriteAttributes = 10,
        WriteFile = 11,
        TakeOwnership = 12
    };

    public enum NASEnumChange
    {
        Created = 1,
        Changed = 2,
        Renamed = 3,
        Deleted = 4
    }

    public enum NASEnumChangeDetails
    {
        Attributes = 1,
        CreationTime = 2,
        DirectoryAction = 3,
        FileAction = 4,
        LastAccess = 5,
        LastWrite = 6,
        Security = 7,
        Size = 8,
        TakeOwnership = 9,
        /// <summary>
        /// None is 10, not 0, so a default value is not the same as None.
        /// </summary>
        None = 10
    };

    public enum NASEnumCFSType
    {
        NETAPP = 1,
        CELLERA = 2
    };

    /// <summary>
    /// Values start at 1 and are not in release order; add new types at the end rather than
    /// renumbering.
    /// </summary>
    public enum TELLENOREnumDBType
    {
        etypMSSQLServer2000 = 1,
        etypOracle = 2,
        etypMySQL = 3,
        etypMSDE = 4,
        etypMSSQLServer2005 = 5,
        etypMSSQLServer70 = 6,
        etypMSAccess = 7
    }
}
