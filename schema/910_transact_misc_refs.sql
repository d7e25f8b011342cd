-- Expenses (030): the journal columns the Journal Info reads when an approved claim is posted (after 010's tables).
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS adjustedamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS clearanceamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS discountamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS integerpart int;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS sourceid bigint;
-- Offers (007): the item names the Offer Info joins, and the tag items and tag parents the offer contact refresh reads.
CREATE TABLE IF NOT EXISTS galmeliotransact_items (itemid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemname varchar(300);
CREATE TABLE IF NOT EXISTS unibasecmn_tagitems (
    tagitemid bigserial PRIMARY KEY, tagid bigint, refid bigint, refguid varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasecmn_tagparents (tagparentid bigserial PRIMARY KEY);
ALTER TABLE unibasecmn_tagparents ADD COLUMN IF NOT EXISTS tagid bigint;
ALTER TABLE unibasecmn_tagparents ADD COLUMN IF NOT EXISTS parentid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS sku varchar(100);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salesprice numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS imageurl text;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS packsize numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS packcount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS size varchar(50); -- 021: the stock query names the item by itemname and size
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemvalidationsteps int DEFAULT 0; -- 021: at which stages the item's serials may be scrapped (SerialNumberScrappedActionProvider)
ALTER TABLE galmeliotransact_offers ADD COLUMN IF NOT EXISTS isauto boolean DEFAULT false;
