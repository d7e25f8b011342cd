-- Inventory (021), ItemManager: item groups, and the item reconciliations with their detail lines.
CREATE TABLE IF NOT EXISTS galmeliotransact_itemgroups (
    itemgroupid bigserial PRIMARY KEY, itemgroupname varchar(200), tariffgroupid bigint DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_itemsrecs (
    itemrecid bigserial PRIMARY KEY, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_itemsrecsdetails (
    itemrecdetailid bigserial PRIMARY KEY, itemrecid bigint, itemid bigint, dcitemid bigint,
    avalqty numeric(18,4), avaldmgqty numeric(18,4), phylqty numeric(18,4), phydmgqty numeric(18,4),
    missingqty numeric(18,4), missingdmgqty numeric(18,4), price numeric(18,4), isreconcil boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
