-- 019 Visitors: the items a visitor brings in, saved at check-in (UpdateVisitorPreInvitePreAction).
CREATE TABLE IF NOT EXISTS galmeliocrm_visitoritems (
    visitoritemid bigserial PRIMARY KEY, visitorid bigint, visitoritemname varchar(200), quantity bigint, brand varchar(200), serialnumber varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
