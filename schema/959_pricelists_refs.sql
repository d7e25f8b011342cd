-- Price lists (022): the columns its jobs read on the tables of other parts (created here when missing, as their own parts may create them too).
-- The batches of an item (014's Batch Info and BatchEntity), saved by savebatch.
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS itemid bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS packeddate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS expirydate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS vendorid bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS mrpid bigint;
-- The product of an item (021's Item query joins it; the price grid and export filter items by its line of business).
-- The unit of a product (021's Item query).
-- The charge of an item's ledger (021's Item query).
-- The item columns 021's Item query reads (an item's name for the price grid, its line of business for MRPs and batches).
-- A contact's default price code is read for a contact that is no prospect (getpricecodebycontact), the primary one for its rule.
ALTER TABLE galmeliotransact_contactdefault ADD COLUMN IF NOT EXISTS isprimary int;
-- The bill of materials of an item (ItemBoM Info): a price list save refreshes the list and custom prices of the kits an item is in.
-- The settings of a line of business and branch (026's BranchSetting Info; 009 writes them): an item's MRP order (FIFO/LIFO) and batch settings.
-- The challans and their lines an item's MRPs take their quantities from (021's tables): the MRP and item of a line, the stage and ship branch of a challan.
-- The order line of a challan line (009's table), which a batch's available quantity joins.
-- The platform's app keys by their unique name (the stand-in's AppKeyManager.GetOrCreateAppKeyAsync; the import's price list series).
ALTER TABLE unibase_appkeys ADD COLUMN IF NOT EXISTS uniquename varchar(300);
