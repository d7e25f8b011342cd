-- Orders (009): columns its manager and providers name on tables other parts create (run after them).
ALTER TABLE unibase_apppermissions ADD COLUMN IF NOT EXISTS systemname varchar(200);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS parentrefguid varchar(50);
-- The currency post action: the tag columns it writes (027 creates unibasecmn_tags, 032 unibase_currency).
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
