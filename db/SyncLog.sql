-- Schema of the local device log database for the SQLite stand-in of SQL Server (see stubs/SqlClient); only the tables and columns the code uses.
CREATE TABLE tPA_SyncTransferLog (
  anId INTEGER PRIMARY KEY AUTOINCREMENT, acTableName VARCHAR(128), acMessage VARCHAR(4000), acException VARCHAR(4000), acType VARCHAR(20),
  acData VARCHAR(4000), adCreated DATETIME, acClientId VARCHAR(50));
