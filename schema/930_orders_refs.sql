-- Orders providers (009): the platform tables the currency post action reads and writes, with the columns
-- the code names (after 027, which creates unibasecmn_tags, and 032, which creates unibase_currency).
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS displaytext varchar(200);
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS description text;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS parenttagcategoryid bigint;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS tagshowtypeid int;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS tagtypeid int;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS taggroupid bigint;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS isrequired boolean;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS ismultiple boolean;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS remoteid varchar(100);
CREATE TABLE IF NOT EXISTS unibasecmn_tagcategories (
    tagcategoryid bigserial PRIMARY KEY, categoryname varchar(200), uniqueid varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS currencysymbol varchar(20);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS tenantid bigint;
