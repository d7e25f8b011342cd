-- TM Targets (027): the tables TargetManager and the target action providers read and write.
CREATE TABLE IF NOT EXISTS galmeliotm_tenuretypes (
    tenuretypeid bigint PRIMARY KEY, tenuretypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_breakuptenures (
    breakuptenureid bigint PRIMARY KEY, breakuptenurename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_targetproviders (
    targetproviderid bigserial PRIMARY KEY, providername varchar(200), uniqueid varchar(200), tagcategoryid bigint, query text, updatetargetquery text,
    calculatedtype int, calculatedcolumn varchar(200), breakupdatecolumn varchar(200), targettype bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_targetdefinitions (
    targetdefinitionid bigserial PRIMARY KEY, targetdefinitionname varchar(200), providerid bigint, lobid bigint, tagparentid bigint, contacttagparentid bigint,
    allowothercontacts int, fromdate timestamp, todate timestamp, tenuretypeid bigint, breakuptenureid int, breakupcolumns text, breakupachievedcolumns text,
    stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_breakuptenuredates (
    breakuptenuredateid bigserial PRIMARY KEY, breakuptenureid int, breakuptenurename varchar(100), fromdate timestamp, todate timestamp,
    targetdefinitionid bigint, potentialdefinitionid bigint, refachievecolumn varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_contacttargets (
    contacttargetid bigserial PRIMARY KEY, tagid bigint, breakuptenureid int, targetdefinitionid bigint, targetvalue numeric(18,2), contactid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_targetsvsachieve (
    targetsvsachieveid bigserial PRIMARY KEY, targetdefinitionid bigint, salespersonid bigint, contactid bigint, tagid bigint,
    achieved1 numeric(18,2), achieved2 numeric(18,2), achieved3 numeric(18,2), achieved4 numeric(18,2), achieved5 numeric(18,2), achieved6 numeric(18,2), achieved7 numeric(18,2), achieved8 numeric(18,2), achieved9 numeric(18,2), achieved10 numeric(18,2), achieved11 numeric(18,2), achieved12 numeric(18,2), achieved13 numeric(18,2), achieved14 numeric(18,2), achieved15 numeric(18,2), achieved16 numeric(18,2), achieved17 numeric(18,2), achieved18 numeric(18,2), achieved19 numeric(18,2), achieved20 numeric(18,2), achieved21 numeric(18,2), achieved22 numeric(18,2), achieved23 numeric(18,2), achieved24 numeric(18,2), achieved25 numeric(18,2), achieved26 numeric(18,2), achieved27 numeric(18,2), achieved28 numeric(18,2), achieved29 numeric(18,2), achieved30 numeric(18,2), achieved31 numeric(18,2),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotm_aliasmanagers (
    aliasmanagerid bigserial PRIMARY KEY, contactid bigint, managerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Tags (the platform's): the tag trees the targets are set on.
CREATE TABLE IF NOT EXISTS unibasecmn_tags (
    tagid bigserial PRIMARY KEY, tagname varchar(200), shortcode varchar(50), parentid bigint, parentrootid bigint, tagcategoryid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The platform's tag groups (the employees of a line of business) and its permission roles (the admin
-- users the target trees start from), as the target manager's own SQL joins them.
CREATE TABLE IF NOT EXISTS unibasecmn_groupwisetags (
    groupwisetagid bigserial PRIMARY KEY, taggroupid bigint, tagid bigint, refid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasepermissions_roles (
    roleid bigserial PRIMARY KEY, rolename varchar(200), isadminrole boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasepermissions_userroles (
    userroleid bigserial PRIMARY KEY, userid bigint, roleid bigint, issysgenerated boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
