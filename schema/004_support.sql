-- Support (004): the tables its jobs read and write.
CREATE TABLE IF NOT EXISTS galmeliosupport_levelmembers (
    levelmemberid bigserial PRIMARY KEY, levelmembertypeid int, installedappid bigint, levelid bigint, userid bigint, roleid bigint,
    designationid bigint, status bigint, levelgroupid bigint, isrole boolean, userinstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_ticketissues (
    ticketissueid bigserial PRIMARY KEY, ticketid bigint, installedappid bigint, issueid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_followerparents (
    followerparentid bigserial PRIMARY KEY, userid bigint, parentid bigint, statusid int DEFAULT 1, tenantid bigint, createdby bigint, createddate timestamp);
CREATE TABLE IF NOT EXISTS galmeliosupport_tickets (
    ticketid bigserial PRIMARY KEY, ticketno varchar(100), seriesid bigint, documentid bigint, description text, ticketgroupid bigint, photourl text,
    contactid bigint, priorityid bigint, installedappid bigint, levelid bigint, allocatedto bigint, acceptedby bigint, accepteddate timestamp,
    closedby bigint, closeddate timestamp, resolutiontext text, tagid bigint, code varchar(100), stageid bigint, stageupdateddate timestamp,
    latitude varchar(50), longitude varchar(50), latid varchar, lngid varchar, ownerid bigint, remoteid varchar, sourceid bigint, ipaddress varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_ticketgroups (
    ticketgroupid bigserial PRIMARY KEY, ticketgroupname varchar(200), appid bigint, parentgroupid bigint, tickettagid bigint, tagid bigint, tagcategoryid bigint,
    lobid bigint, seriesid bigint, description text, issuegroupid varchar(500), supportsettingid bigint, enablemap boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_settings (
    settingid bigserial PRIMARY KEY, settingname varchar(200), orgtypeid int, tagcategoryid bigint, taggroupid bigint, tagids varchar(500), tagids_text text,
    defaultticketgroupid bigint, rootparentid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_levels (
    levelid bigserial PRIMARY KEY, levelname varchar(200), levelgroupid bigint, roleids varchar(500), levelindex int, levelmembertypeid int, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_levelgroups (
    levelgroupid bigserial PRIMARY KEY, levelgroupname varchar(200), seriesid bigint, code varchar(100), issuegroupid bigint, description text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_issuegroups (
    issuegroupid bigserial PRIMARY KEY, issuegroupname varchar(200), code varchar(100), showtypeid int, seriesid bigint, description text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_issues (
    issueid bigserial PRIMARY KEY, issuename varchar(200), issuegroupid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_priorities (
    priorityid bigserial PRIMARY KEY, priorityname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosupport_servicecalls (
    servicecallid bigserial PRIMARY KEY, servicecallno varchar(100), integerpart int, ticketid bigint, calldate timestamp, closeddate timestamp, arriveddate timestamp,
    startdate timestamp, servicecallstatusid int, serviceagentid bigint, reasonid bigint, stageid bigint, stageupdateddate timestamp, installedappid bigint,
    latid varchar, lngid varchar, ownerid bigint, remoteid varchar, sourceid bigint, ipaddress varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohelp_helpsettings (
    helpsettingid bigserial PRIMARY KEY, roleid bigint, branchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
