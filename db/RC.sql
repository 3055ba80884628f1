-- Schema of the RC cash-register database for the SQLite stand-in of SQL Server (see stubs/SqlClient); only the tables and columns the code uses.
CREATE TABLE tRA_ComSite (site_id INTEGER PRIMARY KEY AUTOINCREMENT, site_uid VARCHAR(64) NOT NULL UNIQUE);
CREATE TABLE tRA_SetCountry (anCountryId INTEGER PRIMARY KEY AUTOINCREMENT, acCountry VARCHAR(50), acCountryCode VARCHAR(3));
CREATE TABLE tRA_SetSubj (
  partner_id INTEGER PRIMARY KEY AUTOINCREMENT, partner_uid VARCHAR(64), site_id INT NOT NULL, oib VARCHAR(20), name VARCHAR(255),
  first_name VARCHAR(100), last_name VARCHAR(100), street VARCHAR(255), street_num VARCHAR(20), zip_code VARCHAR(13), town VARCHAR(100),
  region VARCHAR(100), is_vat CHAR(1), margin FLOAT, code VARCHAR(30), is_active CHAR(1), email VARCHAR(255), acBuyer CHAR(1),
  acSupplier CHAR(1), acWarehouse CHAR(1), acDept CHAR(1), anCountryId INT, version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetPayMet (
  payment_type_id INTEGER PRIMARY KEY AUTOINCREMENT, payment_type_uid VARCHAR(64), site_id INT NOT NULL, payment_method VARCHAR(50),
  name VARCHAR(100), discount_factor FLOAT, picture_id INT, code VARCHAR(30), pantheon_code VARCHAR(30), version_uts DATETIME,
  system_version_uts DATETIME);
CREATE TABLE tRA_SetItemType (
  setItemType_id INTEGER PRIMARY KEY AUTOINCREMENT, setItemType_uid VARCHAR(64), site_id INT NOT NULL, acName VARCHAR(40), acSetOfItem VARCHAR(3), acType CHAR(1),
  version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetItemCateg (
  product_category_id INTEGER PRIMARY KEY AUTOINCREMENT, product_category_uid VARCHAR(64), product_group_id INT, site_id INT NOT NULL,
  code VARCHAR(30), name VARCHAR(100), version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetUM (
  measure_id INTEGER PRIMARY KEY AUTOINCREMENT, measure_uid VARCHAR(64), measure_ref VARCHAR(64), site_id INT NOT NULL, name VARCHAR(50),
  unit VARCHAR(10), quantity FLOAT, code VARCHAR(30), pantheon_code VARCHAR(30), version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetTax (
  tax_id INTEGER PRIMARY KEY AUTOINCREMENT, tax_uid VARCHAR(64), tax_ref VARCHAR(64), site_id INT NOT NULL, code VARCHAR(30),
  pantheon_code VARCHAR(30), tax_type VARCHAR(20), factor FLOAT, factor_old FLOAT, version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetTaxGroup (
  tax_group_id INTEGER PRIMARY KEY AUTOINCREMENT, tax_group_uid VARCHAR(64), tax_group_ref VARCHAR(64), site_id INT NOT NULL,
  code VARCHAR(30), pantheon_code VARCHAR(30), is_active CHAR(1), version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetTaxGroupTax (tax_group_id INT NOT NULL, tax_id INT NOT NULL, PRIMARY KEY (tax_group_id, tax_id));
CREATE TABLE tRA_SetItem (
  product_id INTEGER PRIMARY KEY AUTOINCREMENT, product_uid VARCHAR(64), site_id INT NOT NULL, code VARCHAR(30), name VARCHAR(100),
  measure_id INT, tax_group_id INT, product_category_id INT, setItemType_id INT, picture_id INT, price FLOAT, price_fee FLOAT,
  price_with_tax FLOAT, price_commission FLOAT, anPrice DECIMAL(19,6), min_stock FLOAT, default_quantity FLOAT, upc_code VARCHAR(50),
  is_active CHAR(1), is_scale CHAR(1), is_whole CHAR(1), is_composite CHAR(1), is_for_sale CHAR(1), is_track_warehouse CHAR(1),
  version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_SetProdSt (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, product_id INT NOT NULL, product_child_id INT NOT NULL,
  quantity DECIMAL(19,6), measure_id INT, version_uts DATETIME, system_version_uts DATETIME);
CREATE TABLE tRA_Stock (
  warehouse_item_id INTEGER PRIMARY KEY AUTOINCREMENT, warehouse_item_uid VARCHAR(64), site_id INT NOT NULL, warehouse_id INT NOT NULL,
  product_id INT NOT NULL, quantity DECIMAL(19,6), version_uts DATETIME);
CREATE TABLE tRA_SetDocType (
  anDocTypeId INTEGER PRIMARY KEY AUTOINCREMENT, anDevice_id INT, acDocType VARCHAR(4), acType CHAR(1));
CREATE TABLE tRA_CashReg (
  journal_id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, anDocTypeId INT, anJournalNum INT, start_uts DATETIME,
  end_uts DATETIME, total_revenue FLOAT, version_uts DATETIME);
CREATE TABLE tRA_Move (
  invoice_id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, device_id INT, journal_id INT, partner_id INT,
  invoice_type CHAR(1), invoice_ref VARCHAR(50), invoice_uts DATETIME, total_amount FLOAT, total_tax FLOAT,
  total_amount_with_tax FLOAT, zki_code VARCHAR(100), jir_code VARCHAR(100), canceled_by_invoice_id INT, is_canceled CHAR(1),
  version_uts DATETIME);
CREATE TABLE tRA_MoveItem (
  invoice_item_id INTEGER PRIMARY KEY AUTOINCREMENT, invoice_id INT NOT NULL, product_id INT, product_name VARCHAR(100),
  quantity FLOAT, measure_ref VARCHAR(64), tax_group_id INT, price FLOAT, price_with_tax FLOAT, original_price_with_tax FLOAT,
  original_price_fee FLOAT, discount_factor FLOAT);
CREATE TABLE tRA_MoveCash (
  invoice_payment_type_id INTEGER PRIMARY KEY AUTOINCREMENT, invoice_id INT NOT NULL, payment_type_id INT, amount FLOAT, return_amount FLOAT);
CREATE TABLE tRA_SyncDataMapping (
  id INTEGER PRIMARY KEY AUTOINCREMENT, table_name VARCHAR(128) NOT NULL, local_id INT NOT NULL, pantheon_id INT NOT NULL);
CREATE TABLE tRA_SyncTaxesMapping (
  id INTEGER PRIMARY KEY AUTOINCREMENT, tax_id INT, tax_group_id INT, pantheon_code VARCHAR(30));
CREATE TABLE tRA_SyncConceptStatus (
  id INTEGER PRIMARY KEY AUTOINCREMENT, site_id INT NOT NULL, concept VARCHAR(50) NOT NULL, last_successful_transfer_time DATETIME,
  is_initialized BIT);
