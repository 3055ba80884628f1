-- Schema of the RC master (sync control) database for the SQLite stand-in of SQL Server (see stubs/SqlClient); only the tables and columns the code uses.
CREATE TABLE tRA_SyncDatalinks (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, build INT, revision INT, data_source VARCHAR(255),
  initial_catalog VARCHAR(128), db_user_id VARCHAR(128), db_password VARCHAR(255), created DATETIME);
CREATE TABLE vRA_LastSyncStatus (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, site_uid VARCHAR(64), build INT, revision INT,
  pantheon_data_source VARCHAR(255), pantheon_initial_catalog VARCHAR(128), pantheon_db_user_id VARCHAR(128), pantheon_db_password VARCHAR(255),
  rc_data_source VARCHAR(255), rc_initial_catalog VARCHAR(128), rc_db_user_id VARCHAR(128), rc_db_password VARCHAR(255),
  last_sync_id INT, last_sync_started DATETIME, last_sync_ended DATETIME, last_sync_is_success BIT, last_sync_status_message VARCHAR(4000),
  is_enabled BIT, sync_starting_date DATETIME, api_username VARCHAR(50), api_password VARCHAR(255));
CREATE TABLE tRA_SyncCycle (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, started DATETIME, ended DATETIME, is_success BIT,
  status_message VARCHAR(4000), created DATETIME);
CREATE TABLE tRA_SyncErrorLog (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT, exceptionMessage VARCHAR(4000), data VARCHAR(4000), created DATETIME);
CREATE TABLE tRA_SyncErrorData (
  site_id INT NOT NULL, referred_id INT, type VARCHAR(20), message VARCHAR(500), data VARCHAR(4000), created DATETIME);
CREATE TABLE tRA_SyncConceptStatus (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, concept VARCHAR(50) NOT NULL, last_successful_transfer_time DATETIME,
  is_initialized BIT);
