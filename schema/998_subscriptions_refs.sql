-- 008 Subscriptions: platform columns its managers read, after the tables of 032
ALTER TABLE unibasecmn_users ADD COLUMN IF NOT EXISTS defaulttenantid bigint;
ALTER TABLE unibase_tenants ADD COLUMN IF NOT EXISTS id bigint GENERATED ALWAYS AS (tenantid) STORED;
ALTER TABLE unibase_tenants ADD COLUMN IF NOT EXISTS unibaseid varchar(100);
ALTER TABLE unibase_tenants ADD COLUMN IF NOT EXISTS isallocated boolean DEFAULT false;
-- 008 Subscriptions: the item, product, unit, charge and bill-of-materials columns its plan reads take through the Item and ItemBoM queries (as 021's refs give them; a no-op where those ran)
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS isactive int DEFAULT 1;
-- 008 Subscriptions: the two item columns the plan list (getplanitemsdata, getorganizationinfo) filters on, by the names Item.Property gives them: KEY50 the item type asked for, KEY20 one
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS key50 bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS key20 int;
