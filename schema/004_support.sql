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
