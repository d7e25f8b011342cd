-- Inventory (021): the flows of a challan type within an installed app (DcManager's auto invoice).
CREATE TABLE IF NOT EXISTS galmeliotransact_dctypeflows (
    dctypeflowid bigserial PRIMARY KEY,
    dctypeid bigint,
    installedappid bigint,
    flowactionid int,
    actiontype int DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1
);
