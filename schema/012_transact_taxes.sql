-- Taxes (012): tax slabs (026 TaxSlab Info: TaxManager.GetTaxeSlabByNameAsync, read by 021's item HSN pre-action).
CREATE TABLE IF NOT EXISTS galmeliotransact_taxslabs (
    taxslabsid bigserial PRIMARY KEY, taxslabsname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
