-- LT Auditor+ NAS database upgrade: re-creates every stored procedure of an existing database to this version's;
-- the tables and their rows stay as they are. Run batch by batch, split on the GO lines, like NASDatabase.sql.

IF OBJECT_ID(N'dbo.usys_NASIndividualSettingsI', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASIndividualSettingsI;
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

IF OBJECT_ID(N'dbo.usys_NASIndividualSettingsU', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASIndividualSettingsU;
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

IF OBJECT_ID(N'dbo.usys_NASIndividualSettingsS', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASIndividualSettingsS;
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

IF OBJECT_ID(N'dbo.usys_NASIndividualSettingsD', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASIndividualSettingsD;
GO

CREATE PROCEDURE dbo.usys_NASIndividualSettingsD
    @cisIndividualSetID bigint
AS
SET NOCOUNT ON;
DELETE FROM dbo.tblsysCfgIndividualSet WHERE cisIndividualSetID = @cisIndividualSetID;
GO

IF OBJECT_ID(N'dbo.usys_NetAppSharedPathI', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NetAppSharedPathI;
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

IF OBJECT_ID(N'dbo.usys_NetAppSharedPathD', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NetAppSharedPathD;
GO

CREATE PROCEDURE dbo.usys_NetAppSharedPathD
    @csplIndividualSetID bigint
AS
SET NOCOUNT ON;
DELETE FROM dbo.tblsysCfgSharedPathList WHERE csplIndividualSetID = @csplIndividualSetID;
GO

IF OBJECT_ID(N'dbo.usys_NetAppSharedPathS', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NetAppSharedPathS;
GO

CREATE PROCEDURE dbo.usys_NetAppSharedPathS
AS
SET NOCOUNT ON;
SELECT csplSharedPathID, csplIndividualSetID, csplSharedPath, csplMountPoint
FROM dbo.tblsysCfgSharedPathList
ORDER BY csplSharedPathID;
GO

IF OBJECT_ID(N'dbo.usys_NASCommonSettingsI', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASCommonSettingsI;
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

IF OBJECT_ID(N'dbo.usys_NASCommonSettingsS', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASCommonSettingsS;
GO

CREATE PROCEDURE dbo.usys_NASCommonSettingsS
AS
SET NOCOUNT ON;
SELECT ccsCommonSetID, ccsLogForService, ccsLogForEVT, ccsLogForWatcher, ccsLogForDB, ccsLogLifeCycle,
    ccsArchiveUnmatchedInterval, ccsDeleteUnmatchedInterval, ccsEvtLogReaderThreshold, ccsFileWatcherThreshold
FROM dbo.tblsysCfgCommonSet;
GO

IF OBJECT_ID(N'dbo.usys_NASGetFilerSystemNamesS', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_NASGetFilerSystemNamesS;
GO

CREATE PROCEDURE dbo.usys_NASGetFilerSystemNamesS
AS
SET NOCOUNT ON;
SELECT cfsFileSystemID, cfsFileSystemName
FROM dbo.tblsysCfgFileSystem
ORDER BY cfsFileSystemID;
GO

IF OBJECT_ID(N'dbo.usys_GetCommonSettings', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_GetCommonSettings;
GO

CREATE PROCEDURE dbo.usys_GetCommonSettings
AS
SET NOCOUNT ON;
SELECT ccsLogForService, ccsLogForWatcher, ccsLogForEVT, ccsLogForDB, ccsLogLifeCycle,
    ccsArchiveUnmatchedInterval, ccsDeleteUnmatchedInterval, ccsFileWatcherThreshold, ccsEvtLogReaderThreshold
FROM dbo.tblsysCfgCommonSet;
GO

IF OBJECT_ID(N'dbo.usys_GetIndividualSettings', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_GetIndividualSettings;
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

IF OBJECT_ID(N'dbo.usys_GetSharedPathList', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_GetSharedPathList;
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

IF OBJECT_ID(N'dbo.usys_BulkInsertFilerData', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_BulkInsertFilerData;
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

IF OBJECT_ID(N'dbo.usys_BulkInsertEvtData', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_BulkInsertEvtData;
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

IF OBJECT_ID(N'dbo.usys_GetMatchedRecord', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_GetMatchedRecord;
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

IF OBJECT_ID(N'dbo.usys_DeleteOldWatcherAndEvtRecords', N'P') IS NOT NULL
    DROP PROCEDURE dbo.usys_DeleteOldWatcherAndEvtRecords;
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
