-- Schema of the Pantheon ERP database, which is also the central sync configuration database (tPA_Sync*, manager users), for the SQLite stand-in of SQL Server (see stubs/SqlClient); only the tables and columns the code uses.
CREATE TABLE tPA_User (anUserId INT NOT NULL PRIMARY KEY, acUserId VARCHAR(30) NOT NULL UNIQUE);
CREATE TABLE tPA_SysParamSys (anBuildNo INT NOT NULL, anRevision INT);
CREATE TABLE tPA_SysParam (acPrimCurrency VARCHAR(3));
CREATE TABLE tPA_SetDocType (
  acDocType VARCHAR(4) NOT NULL PRIMARY KEY, acName VARCHAR(80), acIssuer VARCHAR(30), acReceiver VARCHAR(30), acDept VARCHAR(30),
  acType CHAR(1), acPayOrdCurr VARCHAR(3));
CREATE TABLE tHE_SetPayMet (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acPayMethod VARCHAR(3) NOT NULL UNIQUE, acName VARCHAR(50), acFiscalGroup VARCHAR(10),
  anCommissionFix DECIMAL(19,6), anCommission DECIMAL(19,6), anSlipMaxAmount DECIMAL(19,6), anSlipRow INT, anSlipCol INT,
  adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tHE_SetCountry (acCountry VARCHAR(30) NOT NULL PRIMARY KEY, acISOCode VARCHAR(3));
CREATE TABLE tHE_SetPostCode (acPost VARCHAR(13) NOT NULL PRIMARY KEY);
CREATE TABLE tHE_SetTax (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acVATCode VARCHAR(2) NOT NULL UNIQUE, acName VARCHAR(50), anVAT DECIMAL(19,6), adTimeChg DATETIME);
CREATE TABLE tHE_SetItemType (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acSetOfItem VARCHAR(3) NOT NULL UNIQUE, acType CHAR(1), acName VARCHAR(40), adTimeChg DATETIME);
CREATE TABLE tHE_SetItemCateg (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acClassif VARCHAR(16) NOT NULL UNIQUE, acName VARCHAR(80), adTimeChg DATETIME);
CREATE TABLE tHE_SetUm (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acUM VARCHAR(3) NOT NULL UNIQUE, acName VARCHAR(40), adTimeChg DATETIME);
CREATE TABLE tHE_SetItem (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acIdent VARCHAR(16) NOT NULL UNIQUE, acName VARCHAR(80), acUm VARCHAR(3), acVATCode VARCHAR(2),
  anVAT DECIMAL(19,6), acClassif VARCHAR(16), acSetOfItem VARCHAR(3), anRTPrice FLOAT, anSalePrice DECIMAL(19,6),
  anMinStock DECIMAL(19,6), acActive CHAR(1), adTimeChg DATETIME);
CREATE TABLE tHE_SetItemExtItemSubj (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acIdent VARCHAR(16) NOT NULL, acSubject VARCHAR(30), acType CHAR(1), acCode VARCHAR(50),
  acName VARCHAR(80), acDefault CHAR(1), adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tHE_SetProdSt (acIdent VARCHAR(16) NOT NULL, acIdentChild VARCHAR(16) NOT NULL, anQty DECIMAL(19,6), acUM VARCHAR(3));
CREATE TABLE tHE_Stock (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acWarehouse VARCHAR(30) NOT NULL, acIdent VARCHAR(16) NOT NULL, anStock DECIMAL(19,6),
  adTimeChg DATETIME, UNIQUE (acWarehouse, acIdent));
CREATE TABLE tHE_SetSubj (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acSubject VARCHAR(30) NOT NULL UNIQUE, acName2 VARCHAR(255), acAddress VARCHAR(255),
  acPost VARCHAR(13) NOT NULL DEFAULT '', acTownName VARCHAR(50), acCountry VARCHAR(30), acCode VARCHAR(30), acVatCodePrefix VARCHAR(2),
  acBuyer CHAR(1) NOT NULL DEFAULT 'F', acSupplier CHAR(1) NOT NULL DEFAULT 'F', acWarehouse CHAR(1) NOT NULL DEFAULT 'F',
  acDept CHAR(1) NOT NULL DEFAULT 'F', acActive CHAR(1) NOT NULL DEFAULT 'T', adTimeChg DATETIME, acWayOfSale CHAR(1));
CREATE TABLE tHE_Move (
  acKey VARCHAR(13) NOT NULL PRIMARY KEY, acDocType VARCHAR(4), adDate DATETIME, acReceiver VARCHAR(30), acIssuer VARCHAR(30),
  acDept VARCHAR(30), acReceiverStock CHAR(1), acIssuerStock CHAR(1), acWayOfSale CHAR(1), adDateInv DATETIME, acPriceRate CHAR(1),
  anDaysForPayment INT, adDateDue DATETIME, adDateVAT DATETIME, anValue DECIMAL(19,6), anVAT DECIMAL(19,6), anVATIn DECIMAL(19,6),
  anVATBase DECIMAL(19,6), anDiscount DECIMAL(19,6), anForPay DECIMAL(19,6), acVerifiedPrices CHAR(1), anCurrValue DECIMAL(19,6),
  anFXRate DECIMAL(19,6), acPosted CHAR(1), anRoundItem DECIMAL(19,6), anRoundValue DECIMAL(19,6), acFiscSalesBookSetNo VARCHAR(10),
  acFiscSalesBookSerNo VARCHAR(20), acFiscSalesBookDocNo VARCHAR(10), anRebate DECIMAL(19,6), anTransport DECIMAL(19,6),
  anDuty DECIMAL(19,6), anDirectCost FLOAT, anIncTax DECIMAL(19,6), anBnkAcctNo INT, anRoundItemFC DECIMAL(19,6),
  anRoundValueOC DECIMAL(19,6), anRoundPrice DECIMAL(19,6), anClerk INT, anNoteClerk INT, acCurrency VARCHAR(3));
CREATE TABLE tHE_MoveItem (
  acKey VARCHAR(13) NOT NULL, anNo INT NOT NULL, acIdent VARCHAR(16), acName VARCHAR(80), anQty DECIMAL(19,6), anQtyTemp DECIMAL(19,6),
  anQtyConverted DECIMAL(19,6), acUM VARCHAR(3), anPrice FLOAT, anRebate FLOAT, anRebate1 FLOAT, acVATCode VARCHAR(2), anVAT FLOAT,
  anRTPrice FLOAT, anSalePrice FLOAT, acVATCodeTR VARCHAR(2), anVATIn FLOAT, anInRTPrice FLOAT, anInSalePrice FLOAT,
  anRetailPrice DECIMAL(19,6), anPVForPay DECIMAL(19,6), anPVOCForPay DECIMAL(19,6), anPVDiscount DECIMAL(19,6),
  anPVOCDiscount DECIMAL(19,6), anPVVATBase DECIMAL(19,6), anPVOCVAT DECIMAL(19,6), anRebate2 FLOAT, anRebate3 FLOAT,
  anStockPrice FLOAT, anPriceCurrency FLOAT, anLnkNo INT, anTransport FLOAT, anDuty FLOAT, anDirectCost FLOAT, anIncTax FLOAT,
  anRTPriceP FLOAT, anWSPriceP FLOAT, anWSPrice FLOAT, anWSPrice2P FLOAT, anWSPrice2 FLOAT, anPackQty DECIMAL(19,6), anWarrenty INT,
  anExcise FLOAT, anExciseP FLOAT, anFixPriceDiff FLOAT, anVType INT, anDimVolume FLOAT, anDimWeight FLOAT, anDimWeightBrutto FLOAT,
  anInWSPrice2P FLOAT, anInWSPrice2 FLOAT, anInWSPriceP FLOAT, anInWSPrice FLOAT, anInRTPriceP FLOAT, anPurExciseE FLOAT,
  anPurExciseA FLOAT, anPurExciseT FLOAT, anBeatShare FLOAT, anPVVAT DECIMAL(19,6), anPVExcise DECIMAL(19,6), anPVValue DECIMAL(19,6),
  anPVOCExcise DECIMAL(19,6), anPVOCVATBase DECIMAL(19,6), anPVOCValue DECIMAL(19,6), anPVOCTransport DECIMAL(19,6),
  anPVOCDuty DECIMAL(19,6), anPVOCIncVAT DECIMAL(19,6), anPVOCDirectCost DECIMAL(19,6), anPVOCBeatShare DECIMAL(19,6),
  anPVOCNonBeatShare DECIMAL(19,6), anPVOCFixPriceDiff DECIMAL(19,6), anPVOCStockValue DECIMAL(19,6), anPVOCSuppExcise DECIMAL(19,6),
  anPVOCSuppExciseIncSV DECIMAL(19,6), anPVOCIncVATWoExc DECIMAL(19,6), anPVOCVATBaseWoExc DECIMAL(19,6),
  anPVOCForPayWoExc DECIMAL(19,6), anPVOCSuppExciseIncVB DECIMAL(19,6), anPVOCSuppExciseNonIncVB DECIMAL(19,6),
  anPVOCBeatShareWoExc DECIMAL(19,6), anPVOCNonBeatShareWoExc DECIMAL(19,6), anUMToUM3 DECIMAL(19,6), acDept VARCHAR(30),
  PRIMARY KEY (acKey, anNo));
CREATE TABLE tHE_MoveCash (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL, anNo INT NOT NULL, acPayMethod VARCHAR(3),
  anAmount DECIMAL(19,6), acCurrency VARCHAR(3), anAmountCurr DECIMAL(19,6), acName VARCHAR(50),
  adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT, UNIQUE (acKey, anNo));
CREATE TABLE tHE_MoveFiscalisation (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL, acDocType VARCHAR(4), acYearInv VARCHAR(4),
  acWorkPlace VARCHAR(20), anFiscalDevice INT, acFiscalDevice VARCHAR(20), anFiscalNumber INT, acZIK VARCHAR(100), acJIR VARCHAR(100),
  acError VARCHAR(4000), adFiscalDate DATETIME, adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tHE_LinkMoveMove (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL, anNo INT, acLnkKey VARCHAR(13), anLnkNo INT, acType CHAR(2),
  acTypeA CHAR(1), acTypeB CHAR(1), anFieldNA FLOAT, anFieldNB FLOAT, anUserId INT, adDate DATETIME, acValue VARCHAR(255),
  adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tHE_CashReg (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL UNIQUE, acDocType VARCHAR(4), acType CHAR(1), adDate DATETIME,
  acSubject VARCHAR(30), acDept VARCHAR(30), acPayMethod VARCHAR(3), anClerk INT, anValue DECIMAL(19,6), anPaid DECIMAL(19,6),
  anRefund DECIMAL(19,6), acDoc1 VARCHAR(35), adDateDoc1 DATETIME, acDoc2 VARCHAR(35), adDateDoc2 DATETIME, acCurrency VARCHAR(3),
  acLocked CHAR(1), acStatus CHAR(1), acNote VARCHAR(4000), adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tHE_CashRegItem (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL, anNo INT NOT NULL, acName VARCHAR(50), acPayMethod VARCHAR(3),
  anAmount DECIMAL(19,6), acLnkKey VARCHAR(15), acAcct VARCHAR(13), acCostDrv VARCHAR(16), acDept VARCHAR(30), anEventTypeID INT,
  acLinkDoc VARCHAR(35), acTrvlType CHAR(1), adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT, UNIQUE (acKey, anNo));
CREATE TABLE tHE_LinkMoveCashReg (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acKey VARCHAR(13) NOT NULL, anNo INT, acLnkKey VARCHAR(13), anLnkNo INT, acType CHAR(2),
  acTypeA CHAR(1), acTypeB CHAR(2), anFieldNA FLOAT, anFieldNB FLOAT, anUserId INT, adDate DATETIME, acValue VARCHAR(255),
  adTimeIns DATETIME, anUserIns INT, adTimeChg DATETIME, anUserChg INT);
CREATE TABLE tPA_PrimaryKeyStringChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL COLLATE NOCASE, OldKey VARCHAR(100), NewKey VARCHAR(100), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL COLLATE NOCASE, PrimaryKey VARCHAR(100), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyIntChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldKey INT, NewKey INT, Created DATETIME);
CREATE TABLE tPA_PrimaryKeyIntDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, PrimaryKey INT, Created DATETIME);
CREATE TABLE tPA_PrimaryKeyInt5xChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldIntKey1 INT, NewIntKey1 INT,
  ColumnName1 VARCHAR(128), OldIntKey2 INT, NewIntKey2 INT, ColumnName2 VARCHAR(128), OldIntKey3 INT, NewIntKey3 INT,
  ColumnName3 VARCHAR(128), OldIntKey4 INT, NewIntKey4 INT, ColumnName4 VARCHAR(128), OldIntKey5 INT, NewIntKey5 INT,
  ColumnName5 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyInt5xDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, IntKey1 INT, ColumnName1 VARCHAR(128),
  IntKey2 INT, ColumnName2 VARCHAR(128), IntKey3 INT, ColumnName3 VARCHAR(128), IntKey4 INT, ColumnName4 VARCHAR(128), IntKey5 INT,
  ColumnName5 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntDateTimeChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128),
  OldDateTimeKey1 DATETIME, NewDateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntDateTimeDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128), DateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntIntChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128),
  OldIntKey2 INT, NewIntKey2 INT, IntColumnName2 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringIntIntDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128), IntKey2 INT, IntColumnName2 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringDateTimeChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldDateTimeKey1 DATETIME, NewDateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringDateTimeDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), DateTimeKey1 DATETIME,
  DateTimeColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringIntChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringIntDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldStringKey3 VARCHAR(100), NewStringKey3 VARCHAR(100), StringColumnName3 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringDateTimeChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldStringKey3 VARCHAR(100), NewStringKey3 VARCHAR(100), StringColumnName3 VARCHAR(128),
  OldDateTimeKey1 DATETIME, NewDateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringDateTimeDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), StringKey3 VARCHAR(100),
  StringColumnName3 VARCHAR(128), DateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), StringKey3 VARCHAR(100),
  StringColumnName3 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringIntDateTimeChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldStringKey3 VARCHAR(100), NewStringKey3 VARCHAR(100), StringColumnName3 VARCHAR(128),
  OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128), OldDateTimeKey1 DATETIME, NewDateTimeKey1 DATETIME,
  DateTimeColumnName1 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringIntDateTimeDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), StringKey3 VARCHAR(100),
  StringColumnName3 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128), DateTimeKey1 DATETIME, DateTimeColumnName1 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringIntIntChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldStringKey3 VARCHAR(100), NewStringKey3 VARCHAR(100), StringColumnName3 VARCHAR(128),
  OldIntKey1 INT, NewIntKey1 INT, IntColumnName1 VARCHAR(128), OldIntKey2 INT, NewIntKey2 INT, IntColumnName2 VARCHAR(128),
  Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringIntIntDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), StringKey3 VARCHAR(100),
  StringColumnName3 VARCHAR(128), IntKey1 INT, IntColumnName1 VARCHAR(128), IntKey2 INT, IntColumnName2 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringStringChanges (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, OldStringKey1 VARCHAR(100),
  NewStringKey1 VARCHAR(100), StringColumnName1 VARCHAR(128), OldStringKey2 VARCHAR(100), NewStringKey2 VARCHAR(100),
  StringColumnName2 VARCHAR(128), OldStringKey3 VARCHAR(100), NewStringKey3 VARCHAR(100), StringColumnName3 VARCHAR(128),
  OldStringKey4 VARCHAR(100), NewStringKey4 VARCHAR(100), StringColumnName4 VARCHAR(128), OldStringKey5 VARCHAR(100),
  NewStringKey5 VARCHAR(100), StringColumnName5 VARCHAR(128), Created DATETIME);
CREATE TABLE tPA_PrimaryKeyStringStringStringStringDeletes (
  Id INTEGER PRIMARY KEY AUTOINCREMENT, anQId INT, TableName VARCHAR(128) NOT NULL, StringKey1 VARCHAR(100),
  StringColumnName1 VARCHAR(128), StringKey2 VARCHAR(100), StringColumnName2 VARCHAR(128), StringKey3 VARCHAR(100),
  StringColumnName3 VARCHAR(128), StringKey4 VARCHAR(100), StringColumnName4 VARCHAR(128), StringKey5 VARCHAR(100),
  StringColumnName5 VARCHAR(128), Created DATETIME);

INSERT INTO tPA_User (anUserId, acUserId) VALUES (1, 'sa');
INSERT INTO tPA_SysParamSys (anBuildNo, anRevision) VALUES (170000, 0);
INSERT INTO tPA_SysParam (acPrimCurrency) VALUES ('EUR');
INSERT INTO tHE_SetCountry (acCountry, acISOCode) VALUES ('', NULL);
CREATE TABLE sql_logins (
  name VARCHAR(128) NOT NULL PRIMARY KEY, password_hash VARBINARY, password_hash_algorithm INT, password_hashed BIT, password_must_change BIT,
  sid VARBINARY, default_database_name VARCHAR(128), default_language_name VARCHAR(128), is_expiration_checked BIT, is_policy_checked BIT,
  credential VARCHAR(128), type CHAR(1), certificate_name VARCHAR(128), asymmetric_key_name VARCHAR(128), acLoginScript VARCHAR(4000));
CREATE TABLE tHE_SetSubjContact (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acSubject VARCHAR(30) NOT NULL, acName VARCHAR(80), acPhone VARCHAR(30), acEMail VARCHAR(100));
CREATE TABLE tPA_SyncAdHoc (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acDocType VARCHAR(4), acTableName VARCHAR(128), acWhere VARCHAR(4000), abActive BIT);
-- Pantheon journals key changes and deletes by trigger; here for tHE_SetSubj (key acSubject).
CREATE TRIGGER tHE_SetSubj_PrimaryKeyChange AFTER UPDATE OF acSubject ON tHE_SetSubj WHEN OLD.acSubject <> NEW.acSubject
BEGIN
  INSERT INTO tPA_PrimaryKeyStringChanges (anQId, TableName, OldKey, NewKey, Created) VALUES (NEW.anQId, 'tHE_SetSubj', OLD.acSubject, NEW.acSubject, datetime('now', 'localtime'));
END;
CREATE TRIGGER tHE_SetSubj_PrimaryKeyDelete AFTER DELETE ON tHE_SetSubj
BEGIN
  INSERT INTO tPA_PrimaryKeyStringDeletes (anQId, TableName, PrimaryKey, Created) VALUES (OLD.anQId, 'tHE_SetSubj', OLD.acSubject, datetime('now', 'localtime'));
END;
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
CREATE TABLE tPA_SyncTable (
  anId INTEGER PRIMARY KEY AUTOINCREMENT, acTableName VARCHAR(128) NOT NULL, acPrerequisites VARCHAR(1000),
  acPrimaryKey VARCHAR(500), acPrimaryKeyUpdateTable VARCHAR(128), acPrimaryKeyDeleteTable VARCHAR(128), acLinkTables VARCHAR(1000),
  acTransferColumns VARCHAR(4000), acCyclicColumnUpdateConfiguration VARCHAR(1000), acRecursiveColumnUpdateConfiguration VARCHAR(1000),
  acIsDeviceSpecific BIT, acDeviceColumn VARCHAR(128), acSyncTableOrderCode VARCHAR(50), acAlternativePrimaryKey VARCHAR(500),
  acPrimaryKeyUpdateProcedureName VARCHAR(128), acPrimaryKeyDeleteProcedureName VARCHAR(128), acTimeColumnName VARCHAR(128),
  acOrderColumnName VARCHAR(128), abDisableIntegrityTriggers BIT);
CREATE TABLE tPA_SyncTableStatus (
  anId INTEGER PRIMARY KEY AUTOINCREMENT, anDeviceId INT NOT NULL, anTableId INT NOT NULL, abIsSyncEnabled BIT,
  acTransferDirection VARCHAR(10) NOT NULL, adLastSuccessfulTransferTime DATETIME);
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
CREATE TABLE tPA_SyncBuild (anBuildNo INT NOT NULL);
CREATE TABLE tPA_SyncDatabaseSchemaHash (
  anQId INTEGER PRIMARY KEY AUTOINCREMENT, acDatabaseVersion VARCHAR(50), acDatabaseSchemaHash VARCHAR(128));

INSERT INTO tPA_SyncManagerRoles (anQId, acRoleName) VALUES (1, 'Datalab'), (2, 'Telbevia'), (3, 'Administrator');
INSERT INTO tPA_SyncBuild (anBuildNo) VALUES (170000);
-- The first manager: user "admin", password "Admin#2026" (PBKDF2 as PasswordEncrypt makes it), roles Datalab and Administrator.
INSERT INTO tPA_SyncManagerUsers (anQId, acFirstName, acLastName, acUsername, acPasswordSalt, acPasswordKey)
VALUES (1, 'First', 'Manager', 'admin', X'5061737361676520746F2050616E7468656F6E21', X'0BB19D11591059889CAD73DE9B9619562A41E8EC');
INSERT INTO tPA_SyncManagerUsersRoles (anUserId, anRoleId) VALUES (1, 1), (1, 3);
