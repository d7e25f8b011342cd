-- Inventory (021), ItemManager: the challan columns the reconciliation detail lines join (after the parts' own tables).
CREATE TABLE IF NOT EXISTS galmeliotransact_dcs (dcid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS dcno varchar(100);
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS dctypeid int;
CREATE TABLE IF NOT EXISTS galmeliotransact_dcitems (dcitemid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_dcitems ADD COLUMN IF NOT EXISTS dcid bigint;
ALTER TABLE galmeliotransact_dcitems ADD COLUMN IF NOT EXISTS in_deliveredqty numeric(18,4);
ALTER TABLE galmeliotransact_dcitems ADD COLUMN IF NOT EXISTS out_deliveredqty numeric(18,4);
-- Inventory (021), ItemManager.ChangeItemsStage: the app of an installed app and the stages looked up by app and
-- unique name, and the sales orders whose stage it moves.
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS appid bigint;
ALTER TABLE unibase_stages ADD COLUMN IF NOT EXISTS appid bigint;
ALTER TABLE unibase_stages ADD COLUMN IF NOT EXISTS uniquename varchar(200);
CREATE TABLE IF NOT EXISTS galmeliotransact_orders (orderid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS stageid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
