-- Paybacks (031): the loyalty wallet SchemeManager reads and writes.
CREATE TABLE IF NOT EXISTS galmeliopaybacks_loyaltypoints (
    loyaltypointid bigserial PRIMARY KEY, contactid bigint, points numeric(18,2), billingdate timestamp, year bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
