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
        TakeOwnership = 12,
        /// <summary>
        /// The operations of watcher records and matched events, valued with the ids that
        /// BaseEvtReader.GetOperationId gives them (File and Directory have no id there).
        /// </summary>
        Move = 254,
        MoveFolder = 255,
        NewFile = 256,
        FileDeletion = 257,
        Renaming = 258,
        Modification = 259,
        NewFolder = 260,
        FolderDeletion = 261,
        FolderRenaming = 262,
        SecurityFileOrSecurityFolder = 263,
        AttributeChange = 265,
        File = 13,
        Directory = 14
    };

    public enum NASEnumChange
    {
        Created = 1,
        Changed = 2,
        Renamed = 3,
        Deleted = 4,
        /// <summary>
        /// The name BaseEvtReader maps for the watcher's Changed.
        /// </summary>
        ContentChanged = Changed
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
        None = 10,
        /// <summary>
        /// The watcher's filters, with the names BaseEvtReader maps for them.
        /// </summary>
        FileName = 11,
        File = FileName,
        DirectoryName = 12,
        Folder = DirectoryName,
        LastWriteTime = LastWrite,
        Undefined = 13
    };

    public enum NASEnumCFSType
    {
        NETAPP = 1,
        CELLERA = 2,
        VFILER = 3,
        VOLUME = 4,
        cfsePowerShell = 5,
        /// <summary>
        /// The names the service and the database layer compare with.
        /// </summary>
        cfseONTAP = NETAPP,
        BDCCelerra = CELLERA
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
        etypMSAccess = 7,
        /// <summary>
        /// The names the database layer switches on.
        /// </summary>
        SQL_SERVER = etypMSSQLServer2005,
        ORACLE = etypOracle,
        Oracle = etypOracle
    }

    public enum LTAEnumThreadType
    {
        ethtCFSAudit = 1
    }

    /// <summary>
    /// The events a share watcher raises, as bits of its watch flag.
    /// </summary>
    public enum NASEnumWatchFlag
    {
        IsModified = 1,
        IsCreated = 2,
        IsDeleted = 4,
        IsRenamed = 8
    }
}
