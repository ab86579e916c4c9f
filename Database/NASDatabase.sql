-- LT Auditor+ NAS database: the tables and stored procedures that the settings editor (NASUtility), the setup
-- wizard and the NAS auditing service call. Run once on a new, empty database (the setup wizard runs it batch by
-- batch, split on the GO lines). NASUpgrade.sql re-creates the procedures of an existing database.

-- Filer file-system types; cfsFileSystemName upper-cased is a WelneBex.NASEnumCFSType member, cfsBEClassID in
-- cfsBEDll is the reader class the service loads for filers of that type.
CREATE TABLE dbo.tblsysCfgFileSystem (
    cfsFileSystemID int NOT NULL PRIMARY KEY,
    cfsFileSystemName nvarchar(50) NOT NULL,
    cfsBEClassID nvarchar(255) NULL,
    cfsBEDll nvarchar(255) NULL
);
GO

INSERT INTO dbo.tblsysCfgFileSystem (cfsFileSystemID, cfsFileSystemName, cfsBEClassID, cfsBEDll)
VALUES (1, N'NetApp', N'CynoNia.JALTETRANetApp', N'CynoNia.dll');
INSERT INTO dbo.tblsysCfgFileSystem (cfsFileSystemID, cfsFileSystemName, cfsBEClassID, cfsBEDll)
VALUES (2, N'Cellera', NULL, NULL);
GO

-- One row per audited filer; cisDeviceID is assigned by usys_NASIndividualSettingsI.
CREATE TABLE dbo.tblsysCfgIndividualSet (
    cisIndividualSetID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cisFilerSystemID int NOT NULL,
    cisIPAddress nvarchar(50) NOT NULL,
    cisMachineName nvarchar(255) NOT NULL,
    cisMajorVersion int NOT NULL,
    cisMinorVersion int NOT NULL,
    cisUserName nvarchar(255) NOT NULL,
    cisPassword nvarchar(512) NOT NULL,
    cisMatchTimeDiff int NOT NULL,
    cisEventReaderDelay int NOT NULL,
    cisEvtLogPath nvarchar(512) NOT NULL,
    cisDaysToKeepEvtFiles int NOT NULL,
    cisReaderThreadSleepIntervalInMilliseconds int NOT NULL,
    cisReaderThreadWhileLoopSleepIntervalInMilliseconds int NOT NULL,
    cisAuditing bit NOT NULL,
    cisDeviceID int NULL
);
GO

-- The shares of a filer and their mount points on the filer's volumes.
CREATE TABLE dbo.tblsysCfgSharedPathList (
    csplSharedPathID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    csplIndividualSetID bigint NOT NULL,
    csplSharedPath nvarchar(512) NOT NULL,
    csplMountPoint nvarchar(512) NOT NULL
);
GO

-- The settings common to all filers: one row.
CREATE TABLE dbo.tblsysCfgCommonSet (
    ccsCommonSetID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ccsLogForService bit NOT NULL,
    ccsLogForEVT bit NOT NULL,
    ccsLogForWatcher bit NOT NULL,
    ccsLogForDB bit NOT NULL,
    ccsLogLifeCycle bigint NOT NULL,
    ccsArchiveUnmatchedInterval int NOT NULL,
    ccsDeleteUnmatchedInterval int NOT NULL,
    ccsEvtLogReaderThreshold bigint NOT NULL,
    ccsFileWatcherThreshold bigint NOT NULL
);
GO

-- The filers' audit events (560/563), loaded from the service's EvtLog data files.
CREATE TABLE dbo.tbldatEventLog (
    eldEventLogID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    eldIndividualSetID bigint NULL,
    eldGeneratedDateTime datetime NULL,
    eldEvtID int NULL,
    eldFileName1 nvarchar(1024) NULL,
    eldUserName nvarchar(255) NULL,
    eldNodeAddress nvarchar(255) NULL,
    eldMachineName nvarchar(255) NULL,
    eldUserSIDValue nvarchar(255) NULL,
    eldDomainName nvarchar(255) NULL,
    eldEntryType nvarchar(50) NULL,
    eldAccesses nvarchar(2048) NULL,
    eldDeviceID int NOT NULL,
    eldMatched bit NOT NULL,
    eldFileKey nvarchar(400) NULL
);
GO

CREATE INDEX IX_tbldatEventLog_File ON dbo.tbldatEventLog (eldDeviceID, eldFileKey, eldGeneratedDateTime);
GO

-- The share changes the service's watchers saw, loaded from its WatcherData data files; wtdEventLogID is the
-- audit event they were matched with. The file keys (eld, wtd) are the paths with slashes and case made alike
-- (their first 400 characters, within the length SQL Server indexes).
CREATE TABLE dbo.tbldatWatcherData (
    wtdWatcherDataID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    wtdIndividualSetID bigint NULL,
    wtdGeneratedDateTime datetime NULL,
    wtdOperation nvarchar(50) NULL,
    wtdOperationID int NULL,
    wtdPhysicalPath nvarchar(1024) NULL,
    wtdNewFileName nvarchar(1024) NULL,
    wtdFullPath nvarchar(1024) NULL,
    wtdDeviceID int NOT NULL,
    wtdEventLogID bigint NULL,
    wtdMatched bit NOT NULL,
    wtdFileKey nvarchar(400) NULL
);
GO

CREATE INDEX IX_tbldatWatcherData_Device ON dbo.tbldatWatcherData (wtdDeviceID, wtdMatched);
GO

CREATE PROCEDURE dbo.usys_NASIndividualSettingsI
    @cisIPAddress nvarchar(50),
    @cisMajorVersion int,
    @cisMinorVersion int,
    @cisUserName nvarchar(255),
    @cisPassword nvarchar(512),
    @cisMatchTimeDiff int,
    @cisEventReaderDelay int,
    @cisEvtLogPath nvarchar(512),
    @cisMachineName nvarchar(255),
    @cisFilerSystemID int,
    @cisDaysToKeepEvtFiles int,
    @cisReaderThreadSleepIntervalInMilliseconds int,
    @cisReaderThreadWhileLoopSleepIntervalInMilliseconds int,
    @cisAuditing bit
AS
SET NOCOUNT ON;
INSERT INTO dbo.tblsysCfgIndividualSet (cisFilerSystemID, cisIPAddress, cisMachineName, cisMajorVersion,
    cisMinorVersion, cisUserName, cisPassword, cisMatchTimeDiff, cisEventReaderDelay, cisEvtLogPath,
    cisDaysToKeepEvtFiles, cisReaderThreadSleepIntervalInMilliseconds,
    cisReaderThreadWhileLoopSleepIntervalInMilliseconds, cisAuditing)
VALUES (@cisFilerSystemID, @cisIPAddress, @cisMachineName, @cisMajorVersion,
    @cisMinorVersion, @cisUserName, @cisPassword, @cisMatchTimeDiff, @cisEventReaderDelay, @cisEvtLogPath,
    @cisDaysToKeepEvtFiles, @cisReaderThreadSleepIntervalInMilliseconds,
    @cisReaderThreadWhileLoopSleepIntervalInMilliseconds, @cisAuditing);
-- The device id of a filer is its settings row's id.
UPDATE dbo.tblsysCfgIndividualSet SET cisDeviceID = cisIndividualSetID
WHERE cisIndividualSetID = SCOPE_IDENTITY();
GO

CREATE PROCEDURE dbo.usys_NASIndividualSettingsU
    @cisIndividualSetID bigint,
    @cisIPAddress nvarchar(50),
    @cisMajorVersion int,
    @cisMinorVersion int,
    @cisUserName nvarchar(255),
    @cisPassword nvarchar(512),
    @cisMatchTimeDiff int,
    @cisEventReaderDelay int,
    @cisEvtLogPath nvarchar(512),
    @cisMachineName nvarchar(255),
    @cisFilerSystemID int,
    @cisDaysToKeepEvtFiles int,
    @cisReaderThreadSleepIntervalInMilliseconds int,
    @cisReaderThreadWhileLoopSleepIntervalInMilliseconds int,
    @cisAuditing bit
AS
SET NOCOUNT ON;
UPDATE dbo.tblsysCfgIndividualSet SET
    cisFilerSystemID = @cisFilerSystemID,
    cisIPAddress = @cisIPAddress,
    cisMachineName = @cisMachineName,
    cisMajorVersion = @cisMajorVersion,
    cisMinorVersion = @cisMinorVersion,
    cisUserName = @cisUserName,
    cisPassword = @cisPassword,
    cisMatchTimeDiff = @cisMatchTimeDiff,
    cisEventReaderDelay = @cisEventReaderDelay,
    cisEvtLogPath = @cisEvtLogPath,
    cisDaysToKeepEvtFiles = @cisDaysToKeepEvtFiles,
    cisReaderThreadSleepIntervalInMilliseconds = @cisReaderThreadSleepIntervalInMilliseconds,
    cisReaderThreadWhileLoopSleepIntervalInMilliseconds = @cisReaderThreadWhileLoopSleepIntervalInMilliseconds,
    cisAuditing = @cisAuditing
WHERE cisIndividualSetID = @cisIndividualSetID;
GO

CREATE PROCEDURE dbo.usys_NASIndividualSettingsS
AS
SET NOCOUNT ON;
SELECT cisIndividualSetID, cisFilerSystemID, cisIPAddress, cisMachineName, cisMajorVersion, cisMinorVersion,
    cisUserName, cisPassword, cisMatchTimeDiff, cisEventReaderDelay, cisEvtLogPath, cisDaysToKeepEvtFiles,
    cisReaderThreadSleepIntervalInMilliseconds, cisReaderThreadWhileLoopSleepIntervalInMilliseconds
FROM dbo.tblsysCfgIndividualSet
ORDER BY cisIndividualSetID;
GO

CREATE PROCEDURE dbo.usys_NASIndividualSettingsD
    @cisIndividualSetID bigint
AS
SET NOCOUNT ON;
DELETE FROM dbo.tblsysCfgIndividualSet WHERE cisIndividualSetID = @cisIndividualSetID;
GO

CREATE PROCEDURE dbo.usys_NetAppSharedPathI
    @csplIndividualSetID bigint,
    @SharedPath nvarchar(512),
    @MountPoint nvarchar(512)
AS
SET NOCOUNT ON;
INSERT INTO dbo.tblsysCfgSharedPathList (csplIndividualSetID, csplSharedPath, csplMountPoint)
VALUES (@csplIndividualSetID, @SharedPath, @MountPoint);
GO

CREATE PROCEDURE dbo.usys_NetAppSharedPathD
    @csplIndividualSetID bigint
AS
SET NOCOUNT ON;
DELETE FROM dbo.tblsysCfgSharedPathList WHERE csplIndividualSetID = @csplIndividualSetID;
GO

CREATE PROCEDURE dbo.usys_NetAppSharedPathS
AS
SET NOCOUNT ON;
SELECT csplSharedPathID, csplIndividualSetID, csplSharedPath, csplMountPoint
FROM dbo.tblsysCfgSharedPathList
ORDER BY csplSharedPathID;
GO

-- The common settings are one row: written the first time, updated after.
CREATE PROCEDURE dbo.usys_NASCommonSettingsI
    @ccsLogForService bit,
    @ccsLogForEVT bit,
    @ccsLogForWatcher bit,
    @ccsLogForDB bit,
    @ccsLogLifeCycle bigint,
    @ccsArchiveUnmatchedInterval int,
    @ccsDeleteUnmatchedInterval int,
    @ccsEvtLogReaderThreshold bigint,
    @ccsFileWatcherThreshold bigint
AS
SET NOCOUNT ON;
IF EXISTS (SELECT * FROM dbo.tblsysCfgCommonSet)
BEGIN
    UPDATE dbo.tblsysCfgCommonSet SET
        ccsLogForService = @ccsLogForService,
        ccsLogForEVT = @ccsLogForEVT,
        ccsLogForWatcher = @ccsLogForWatcher,
        ccsLogForDB = @ccsLogForDB,
        ccsLogLifeCycle = @ccsLogLifeCycle,
        ccsArchiveUnmatchedInterval = @ccsArchiveUnmatchedInterval,
        ccsDeleteUnmatchedInterval = @ccsDeleteUnmatchedInterval,
        ccsEvtLogReaderThreshold = @ccsEvtLogReaderThreshold,
        ccsFileWatcherThreshold = @ccsFileWatcherThreshold;
END
ELSE
BEGIN
    INSERT INTO dbo.tblsysCfgCommonSet (ccsLogForService, ccsLogForEVT, ccsLogForWatcher, ccsLogForDB,
        ccsLogLifeCycle, ccsArchiveUnmatchedInterval, ccsDeleteUnmatchedInterval, ccsEvtLogReaderThreshold,
        ccsFileWatcherThreshold)
    VALUES (@ccsLogForService, @ccsLogForEVT, @ccsLogForWatcher, @ccsLogForDB,
        @ccsLogLifeCycle, @ccsArchiveUnmatchedInterval, @ccsDeleteUnmatchedInterval, @ccsEvtLogReaderThreshold,
        @ccsFileWatcherThreshold);
END
GO

CREATE PROCEDURE dbo.usys_NASCommonSettingsS
AS
SET NOCOUNT ON;
SELECT ccsCommonSetID, ccsLogForService, ccsLogForEVT, ccsLogForWatcher, ccsLogForDB, ccsLogLifeCycle,
    ccsArchiveUnmatchedInterval, ccsDeleteUnmatchedInterval, ccsEvtLogReaderThreshold, ccsFileWatcherThreshold
FROM dbo.tblsysCfgCommonSet;
GO

CREATE PROCEDURE dbo.usys_NASGetFilerSystemNamesS
AS
SET NOCOUNT ON;
SELECT cfsFileSystemID, cfsFileSystemName
FROM dbo.tblsysCfgFileSystem
ORDER BY cfsFileSystemID;
GO

CREATE PROCEDURE dbo.usys_GetCommonSettings
AS
SET NOCOUNT ON;
SELECT ccsLogForService, ccsLogForWatcher, ccsLogForEVT, ccsLogForDB, ccsLogLifeCycle,
    ccsArchiveUnmatchedInterval, ccsDeleteUnmatchedInterval, ccsFileWatcherThreshold, ccsEvtLogReaderThreshold
FROM dbo.tblsysCfgCommonSet;
GO

CREATE PROCEDURE dbo.usys_GetIndividualSettings
AS
SET NOCOUNT ON;
SELECT i.cisIndividualSetID, i.cisIPAddress, i.cisMachineName, i.cisMajorVersion, i.cisMinorVersion,
    i.cisMatchTimeDiff, i.cisUserName, i.cisPassword, i.cisEventReaderDelay, i.cisEvtLogPath,
    f.cfsFileSystemName, f.cfsBEClassID, f.cfsBEDll, i.cisDeviceID
FROM dbo.tblsysCfgIndividualSet i
INNER JOIN dbo.tblsysCfgFileSystem f ON f.cfsFileSystemID = i.cisFilerSystemID
ORDER BY i.cisIndividualSetID;
GO

-- @FilerSystemID: the filer's settings row (cisIndividualSetID).
CREATE PROCEDURE dbo.usys_GetSharedPathList
    @FilerSystemID bigint
AS
SET NOCOUNT ON;
SELECT csplSharedPath, csplMountPoint
FROM dbo.tblsysCfgSharedPathList
WHERE csplIndividualSetID = @FilerSystemID
ORDER BY csplSharedPathID;
GO

-- A WatcherData file of the service: |setId|MM/dd/yyyy HH:mm:ss tt (UTC)|operation|operationId|physical path|
-- new name or -|UNC path
CREATE PROCEDURE dbo.usys_BulkInsertFilerData
    @dataFilePath nvarchar(1024),
    @DeviceID int
AS
SET NOCOUNT ON;
CREATE TABLE #WatcherDataStage (
    stLeading nvarchar(50) NULL,
    stIndividualSetID nvarchar(50) NULL,
    stGeneratedDateTime nvarchar(50) NULL,
    stOperation nvarchar(50) NULL,
    stOperationID nvarchar(50) NULL,
    stPhysicalPath nvarchar(1024) NULL,
    stNewFileName nvarchar(1024) NULL,
    stFullPath nvarchar(1024) NULL
);
DECLARE @sql nvarchar(2000);
SET @sql = N'BULK INSERT #WatcherDataStage FROM ''' + REPLACE(@dataFilePath, N'''', N'''''')
    + N''' WITH (FIELDTERMINATOR = ''|'', ROWTERMINATOR = ''\n'')';
EXEC (@sql);
INSERT INTO dbo.tbldatWatcherData (wtdIndividualSetID, wtdGeneratedDateTime, wtdOperation, wtdOperationID,
    wtdPhysicalPath, wtdNewFileName, wtdFullPath, wtdDeviceID, wtdEventLogID, wtdMatched, wtdFileKey)
SELECT stIndividualSetID, CONVERT(datetime, LEFT(stGeneratedDateTime, 19), 101), stOperation, stOperationID,
    stPhysicalPath, stNewFileName, stFullPath, @DeviceID, NULL, 0, LEFT(UPPER(REPLACE(stPhysicalPath, N'/', N'\')), 400)
FROM #WatcherDataStage;
DROP TABLE #WatcherDataStage;
GO

-- An EvtLog file of the service: |setId|MM/dd/yyyy HH:mm:ss tt (UTC)|event id|object name|user|node address|
-- machine|SID|domain|entry type|accesses (an empty one is written as "|")
CREATE PROCEDURE dbo.usys_BulkInsertEvtData
    @dataFilePath nvarchar(1024),
    @DeviceID int
AS
SET NOCOUNT ON;
CREATE TABLE #EventLogStage (
    stLeading nvarchar(50) NULL,
    stIndividualSetID nvarchar(50) NULL,
    stGeneratedDateTime nvarchar(50) NULL,
    stEvtID nvarchar(50) NULL,
    stFileName1 nvarchar(1024) NULL,
    stUserName nvarchar(255) NULL,
    stNodeAddress nvarchar(255) NULL,
    stMachineName nvarchar(255) NULL,
    stUserSIDValue nvarchar(255) NULL,
    stDomainName nvarchar(255) NULL,
    stEntryType nvarchar(50) NULL,
    stAccesses nvarchar(2048) NULL
);
DECLARE @sql nvarchar(2000);
SET @sql = N'BULK INSERT #EventLogStage FROM ''' + REPLACE(@dataFilePath, N'''', N'''''')
    + N''' WITH (FIELDTERMINATOR = ''|'', ROWTERMINATOR = ''\n'')';
EXEC (@sql);
INSERT INTO dbo.tbldatEventLog (eldIndividualSetID, eldGeneratedDateTime, eldEvtID, eldFileName1, eldUserName,
    eldNodeAddress, eldMachineName, eldUserSIDValue, eldDomainName, eldEntryType, eldAccesses, eldDeviceID,
    eldMatched, eldFileKey)
SELECT stIndividualSetID, CONVERT(datetime, LEFT(stGeneratedDateTime, 19), 101), stEvtID, stFileName1,
    stUserName, stNodeAddress, stMachineName, stUserSIDValue, stDomainName, stEntryType,
    REPLACE(stAccesses, N'|', N''), @DeviceID, 0, LEFT(UPPER(REPLACE(stFileName1, N'/', N'\')), 400)
FROM #EventLogStage;
DROP TABLE #EventLogStage;
GO

-- Pairs each unmatched watcher record of the device with the device's first unmatched audit event (560/563) on
-- the same file (slashes and case made alike) within the filer's cisMatchTimeDiff seconds, returns the pairs
-- (the columns CFSHelper reads by position) and marks both sides matched, so a pair is returned once.
CREATE PROCEDURE dbo.usys_GetMatchedRecord
    @DeviceID int
AS
SET NOCOUNT ON;
DECLARE @MatchTimeDiff int;
SET @MatchTimeDiff = (SELECT MAX(cisMatchTimeDiff) FROM dbo.tblsysCfgIndividualSet WHERE cisDeviceID = @DeviceID);
UPDATE dbo.tbldatWatcherData SET wtdEventLogID = (
    SELECT MIN(e.eldEventLogID) FROM dbo.tbldatEventLog e
    WHERE e.eldDeviceID = @DeviceID AND e.eldFileKey = tbldatWatcherData.wtdFileKey
        AND e.eldGeneratedDateTime >= DATEADD(second, -@MatchTimeDiff, tbldatWatcherData.wtdGeneratedDateTime)
        AND e.eldGeneratedDateTime <= DATEADD(second, @MatchTimeDiff, tbldatWatcherData.wtdGeneratedDateTime)
        AND e.eldMatched = 0 AND e.eldEvtID IN (560, 563))
WHERE wtdDeviceID = @DeviceID AND wtdMatched = 0 AND wtdEventLogID IS NULL;
SELECT e.eldGeneratedDateTime, w.wtdOperationID, w.wtdPhysicalPath, w.wtdNewFileName, e.eldUserName,
    e.eldNodeAddress, e.eldMachineName, w.wtdFullPath, e.eldUserSIDValue, e.eldDomainName, e.eldEntryType
FROM dbo.tbldatWatcherData w
INNER JOIN dbo.tbldatEventLog e ON e.eldEventLogID = w.wtdEventLogID
WHERE w.wtdDeviceID = @DeviceID AND w.wtdMatched = 0
ORDER BY w.wtdWatcherDataID;
UPDATE dbo.tbldatEventLog SET eldMatched = 1
WHERE eldEventLogID IN (SELECT wtdEventLogID FROM dbo.tbldatWatcherData WHERE wtdDeviceID = @DeviceID AND wtdMatched = 0);
UPDATE dbo.tbldatWatcherData SET wtdMatched = 1
WHERE wtdDeviceID = @DeviceID AND wtdMatched = 0 AND wtdEventLogID IS NOT NULL;
GO

-- Removes the device's matched records and its unmatched ones older than ccsDeleteUnmatchedInterval days.
CREATE PROCEDURE dbo.usys_DeleteOldWatcherAndEvtRecords
    @DeviceID int
AS
SET NOCOUNT ON;
DECLARE @Days int;
DECLARE @Before datetime;
SET @Days = (SELECT MAX(ccsDeleteUnmatchedInterval) FROM dbo.tblsysCfgCommonSet);
SET @Before = DATEADD(day, -@Days, GETUTCDATE());
DELETE FROM dbo.tbldatWatcherData
WHERE wtdDeviceID = @DeviceID AND (wtdMatched = 1 OR wtdGeneratedDateTime < @Before);
DELETE FROM dbo.tbldatEventLog
WHERE eldDeviceID = @DeviceID AND (eldMatched = 1 OR eldGeneratedDateTime < @Before);
GO
