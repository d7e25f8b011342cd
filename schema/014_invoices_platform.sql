-- Tables of the Unibase platform stand-in that 014's InvoiceManager reads: sync settings of the
-- integration sources and the permissions of an installed app.
CREATE TABLE IF NOT EXISTS unibase_syncsettings (
    syncsettingid bigserial PRIMARY KEY, sourcename varchar(200), sourceid bigint, sourcecode varchar(200), refid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_apppermissions (
    permissionid bigserial PRIMARY KEY, installedappid bigint, permissionname varchar(200), description varchar(500), settingname varchar(200), permissionlevelid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_sources (
    sourceid bigserial PRIMARY KEY, sourcename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
