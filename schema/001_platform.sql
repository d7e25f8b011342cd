-- Tables of the Unibase platform stand-in (stubs/): installed apps, stages, doc types, followers,
-- numbering series and the API log.
CREATE TABLE IF NOT EXISTS unibase_installedapps (
    installedappid bigserial PRIMARY KEY, uniquename varchar(200) NOT NULL, apptitle varchar(200), tablename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_stagestatus (
    stagestatusid bigserial PRIMARY KEY, refstatusid int NOT NULL, stagestatusname varchar(100));
CREATE TABLE IF NOT EXISTS unibase_stages (
    stageid bigserial PRIMARY KEY, installedappid bigint, stagename varchar(100), stageindex int DEFAULT 0, stagestatusid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_doctypes (
    doctypeid bigserial PRIMARY KEY, doctypename varchar(200), tablename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_followers (
    followerid bigserial PRIMARY KEY, followid bigint, refguid varchar(50), contactid bigint, issystemgenerated boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_series (
    seriesid bigserial PRIMARY KEY, seriesname varchar(100), prefix varchar(50) DEFAULT '', nextnumber bigint DEFAULT 1, padding int DEFAULT 4,
    tenantid bigint);
CREATE TABLE IF NOT EXISTS unibase_apilogs (
    apilogid bigserial PRIMARY KEY, apiname varchar(200), iserror boolean, statuscode int, refguid varchar(50), refid bigint,
    stacktrace text, responseobject text, requestobject text, tenantid bigint, createddate timestamp);
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS tablename varchar(200);
CREATE TABLE IF NOT EXISTS unibase_templates (
    templateid bigserial PRIMARY KEY, templatename varchar(200), providername varchar(200), templatetext text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A form whose document is kept in two tables sharing its key (an invoice is a journal) names the parent table the form save writes first.
CREATE TABLE IF NOT EXISTS unibase_forms (
    formid bigserial PRIMARY KEY, uniquename varchar(200), tablename varchar(200), pkcolumn varchar(100), forminstalledappid bigint, industry varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, parenttablename varchar(200), parentpkcolumn varchar(100));
CREATE TABLE IF NOT EXISTS unibase_connectedtenants (
    connectedtenantid bigserial PRIMARY KEY, parenttenantid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_importcolumns (
    importcolumnid bigserial PRIMARY KEY, portabilityid bigint, columnname varchar(200), docpropertyname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_dataapilogs (
    dataapilogid bigserial PRIMARY KEY, apiname varchar(200), apitypeid int, statuscode int, totalcount int, errorcount int,
    refcolumnname1 varchar(200), refcolumnvalue1 text, refcolumnname2 varchar(200), refcolumnvalue2 text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_dataapilogitems (
    dataapilogitemid bigserial PRIMARY KEY, dataapilogid bigint, apiname varchar(200), apitypeid int, statuscode int, errorcount int, tenantname varchar(200),
    refguid varchar(50), refid bigint, refcolumnname1 varchar(200), refcolumnvalue1 text, refcolumnname2 varchar(200), refcolumnvalue2 text,
    errorcode varchar(100), requestobject text, responseobject text, exceptionmessage text, innerexception text, stacktrace text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A form action and the form it belongs to: its actions run after the form is saved (FormManager.SaveDynFormAsync).
CREATE TABLE IF NOT EXISTS unibase_formactions (
    formactionid bigserial PRIMARY KEY, formactionname varchar(200), controllerclass varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, formid bigint);
-- The level each permission role gives on an app permission (read into the signed-in user's settings).
CREATE TABLE IF NOT EXISTS unibasepermissions_rolepermissions (
    rolepermissionid bigserial PRIMARY KEY, roleid bigint, permissionid bigint, permissionlevelid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Conversion rates between two currencies from a date (CurrencyConversion Info; the latest one from the
-- user's base currency is an organization's rate).
CREATE TABLE IF NOT EXISTS unibase_currencyconversion (
    currencyconversionid bigserial PRIMARY KEY, fromcurrencyid bigint, tocurrencyid bigint, fromcurrencyvalue numeric(18,4) DEFAULT 0,
    tocurrencyvalue numeric(18,4) DEFAULT 0, exchangevalue numeric(18,4) DEFAULT 0, effectivedate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The database's own code and each table's identity number, which the setval of given SQL (009's purchase plan details and
-- calculations) reads to start a table's ids in a range of its own: the database's code x 10^10 + the table's identity x 10^7.
CREATE TABLE IF NOT EXISTS _db (dbcode bigint PRIMARY KEY);
CREATE TABLE IF NOT EXISTS _tableidentity (tableidentityid bigserial PRIMARY KEY, tablename varchar(200));
