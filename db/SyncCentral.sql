-- Schema of the central sync configuration database for the SQLite stand-in of SQL Server (see stubs/SqlClient); only the tables and columns the code uses.
CREATE TABLE tPA_SyncManagerUsers (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acFirstName VARCHAR(50), acLastName VARCHAR(50),
  acUsername VARCHAR(50) NOT NULL UNIQUE, acPasswordSalt VARBINARY, acPasswordKey VARBINARY);
CREATE TABLE tPA_SyncManagerRoles (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acRoleName VARCHAR(50) NOT NULL UNIQUE);
CREATE TABLE tPA_SyncManagerUsersRoles (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, anUserId INT NOT NULL, anRoleId INT NOT NULL, UNIQUE (anUserId, anRoleId));
CREATE TABLE tPA_SyncUsers (
  acUserName VARCHAR(50) NOT NULL PRIMARY KEY, acPasswordSalt VARBINARY, acPasswordKey VARBINARY, acDataLink VARCHAR(1000));
CREATE TABLE tPA_SyncServer (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acDatabaseName VARCHAR(128), acDocType VARCHAR(4), acDatabaseServer VARCHAR(128),
  acDatabaseUserName VARCHAR(128), acDatabaseUserPassword VARCHAR(128), abIsSyncEnabled BIT);
CREATE TABLE tPA_SetDocType (
  acDocType VARCHAR(4) NOT NULL PRIMARY KEY, acName VARCHAR(80), acIssuer VARCHAR(30), acReceiver VARCHAR(30), acDept VARCHAR(30),
  acType CHAR(1), acPayOrdCurr VARCHAR(3));
CREATE TABLE tPA_SyncTable (
  anId INTEGER PRIMARY KEY AUTOINCREMENT, acTableName VARCHAR(128) NOT NULL, acPrerequisites VARCHAR(1000),
  acPrimaryKey VARCHAR(500), acPrimaryKeyUpdateTable VARCHAR(128), acPrimaryKeyDeleteTable VARCHAR(128), acLinkTables VARCHAR(1000),
  acTransferColumns VARCHAR(4000), acCyclicColumnUpdateConfiguration VARCHAR(1000), acRecursiveColumnUpdateConfiguration VARCHAR(1000),
  acIsDeviceSpecific BIT, acDeviceColumn VARCHAR(128), acSyncTableOrderCode VARCHAR(50), acAlternativePrimaryKey VARCHAR(500),
  acPrimaryKeyUpdateProcedureName VARCHAR(128), acPrimaryKeyDeleteProcedureName VARCHAR(128), acTimeColumnName VARCHAR(128),
  acOrderColumnName VARCHAR(128), abDisableIntegrityTriggers BIT);
CREATE TABLE tPA_SyncTableStatus (
  anId INTEGER PRIMARY KEY AUTOINCREMENT, anDeviceId INT NOT NULL, anTableId INT NOT NULL, abIsSyncEnabled BIT,
  acTransferDirection VARCHAR(10), adLastSuccessfulTransferTime DATETIME);
-- A device's tables: what tPA_SyncTable defines for a table, with the device's own switch, direction and last transfer.
CREATE VIEW tPA_SyncTableConfiguration AS
  SELECT s.anDeviceId, s.anTableId, s.abIsSyncEnabled, s.acTransferDirection, s.adLastSuccessfulTransferTime, t.acTableName, t.acPrerequisites,
    t.acPrimaryKey, t.acPrimaryKeyUpdateTable, t.acPrimaryKeyDeleteTable, t.acLinkTables, t.acTransferColumns, t.acCyclicColumnUpdateConfiguration,
    t.acRecursiveColumnUpdateConfiguration, t.acIsDeviceSpecific, t.acDeviceColumn, t.acSyncTableOrderCode, t.acAlternativePrimaryKey,
    t.acPrimaryKeyUpdateProcedureName, t.acPrimaryKeyDeleteProcedureName, t.acTimeColumnName, t.acOrderColumnName, t.abDisableIntegrityTriggers
  FROM tPA_SyncTableStatus s JOIN tPA_SyncTable t ON t.anId = s.anTableId;
CREATE TABLE tPA_SyncCycle (
  acId VARCHAR(36) NOT NULL PRIMARY KEY, anDeviceId INT NOT NULL, adStarted DATETIME, adEnded DATETIME,
  adFromParameter DATETIME, adToParameter DATETIME, acStatus VARCHAR(50), acData VARCHAR(4000));
CREATE TABLE tPA_SyncFilterColumnValue (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acSourceTableName VARCHAR(128), acSourceColumnName VARCHAR(128), acValue VARCHAR(500),
  acType VARCHAR(20), acDocType VARCHAR(4), anDeviceId INT, acCriteria VARCHAR(50), abActive BIT);
CREATE TABLE tPA_SyncFilterReferencedTable (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acSourceTableName VARCHAR(128), acSourceColumnName VARCHAR(128),
  acReferencedTableName VARCHAR(128), acReferencedColumnName VARCHAR(128), acReferencedDocTypeColumnName VARCHAR(128),
  acCondition VARCHAR(500), abActive BIT);
CREATE TABLE tPA_SyncSchedule (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acName VARCHAR(100), anSequence INT, abActive BIT, abIsDefault BIT,
  adSyncStartTime DATETIME, anTimePeriod INT);
CREATE TABLE tPA_SyncServerSchedule (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, anScheduleId INT NOT NULL, acDocType VARCHAR(4), adSyncStartTime DATETIME,
  adNextSyncTime DATETIME, anTimePeriod INT);
CREATE TABLE tPA_SyncSegmentTable (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, anTableId INT NOT NULL, anScheduleId INT NOT NULL);
CREATE TABLE tPA_SysParamSys (anBuildNo INT NOT NULL, anRevision INT);
CREATE TABLE tPA_SyncBuild (anBuildNo INT NOT NULL);
CREATE TABLE tPA_SyncDatabaseSchemaHash (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acDatabaseVersion VARCHAR(50), acDatabaseSchemaHash VARCHAR(128));

INSERT INTO tPA_SyncManagerRoles (anQId, acRoleName) VALUES (1, 'Datalab'), (2, 'Telbevia'), (3, 'Administrator');
INSERT INTO tPA_SysParamSys (anBuildNo, anRevision) VALUES (170000, 0);
INSERT INTO tPA_SyncBuild (anBuildNo) VALUES (170000);
-- The first manager: user "admin", password "Admin#2026" (PBKDF2 as PasswordEncrypt makes it), roles Datalab and Administrator.
INSERT INTO tPA_SyncManagerUsers (anQId, acFirstName, acLastName, acUsername, acPasswordSalt, acPasswordKey)
VALUES (1, 'First', 'Manager', 'admin', X'5061737361676520746F2050616E7468656F6E21', X'0BB19D11591059889CAD73DE9B9619562A41E8EC');
INSERT INTO tPA_SyncManagerUsersRoles (anUserId, anRoleId) VALUES (1, 1), (1, 3);
