-- Inventory (021): the columns its jobs read and write on the tables of the challans, items, products and the
-- other tables they join.
-- The challan lines (DcItem Info query, DcItemEntity).
ALTER TABLE galmeliotransact_dcitems ADD COLUMN IF NOT EXISTS weight numeric(18,4) DEFAULT 0;
-- The order lines that carry an offer charge (DcManager's pending lines of a challan for an invoice filter on the OrderItem Info's IsOfferChargeApplied).
ALTER TABLE galmeliotransact_orderitems ADD COLUMN IF NOT EXISTS isofferchargeapplied boolean DEFAULT false;
-- The batch of a challan line (014's table).
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The item columns the Item Info queries read.
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemtypeid int DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS originid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS cansellable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS canbuyable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS issellitem boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS isdigitalshelf int DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS skutypeid int DEFAULT 0;
-- The reconciliation's number, line of business and branch (ItemReconcilation Info).
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS refno varchar(100);
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS lobid bigint;
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS branchid bigint;
-- The operations of a bill of materials (026's Operation Info).
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS costperhour numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS workstation_text varchar(500);
-- The branch's jurisdiction and name a challan print reads.
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS jurisdiction varchar(200);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS branchname varchar(200);
-- The serial number a stock unit carries from outside (a warranty is found by either).
ALTER TABLE galmeliotransact_stocks ADD COLUMN IF NOT EXISTS externalserialno varchar(200);
-- The challan columns DcManager.SaveDcAsync writes that no other file adds.
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS transporterid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS iscustomerpaid boolean DEFAULT false;
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS shipaddressid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS shipmentduedate timestamp;
-- The app an item was created in (the order item reads of ItemManager select it).
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS installedappid bigint;
-- An item group that has child groups is flagged (ItemGroupPost, when a child group names it as its tariff group).
ALTER TABLE galmeliotransact_itemgroups ADD COLUMN IF NOT EXISTS haschild boolean DEFAULT false;
-- The tag group an item group is kept as: its code and the item group's versionguid (ItemGroupTagPost finds it by that).
ALTER TABLE unibasecmn_taggroups ADD COLUMN IF NOT EXISTS shortcode varchar(50);
ALTER TABLE unibasecmn_taggroups ADD COLUMN IF NOT EXISTS remoteid varchar(100);
-- The name of a coupon's stage, kept beside its stage id (SerialNoStageChange finds a serial's unredeemed coupons by it and writes both).
ALTER TABLE galmeliopaybacks_coupons_active ADD COLUMN IF NOT EXISTS stagename varchar(200);
ALTER TABLE galmeliopaybacks_coupons ADD COLUMN IF NOT EXISTS stagename varchar(200);
-- A reconciliation is locked once reconciled (ItemRecStageChange).
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS issystemlock boolean DEFAULT false;
-- Whether a branch is active (the DC lines' form refuses a challan from or to an inactive one: DcItemActionProvider).
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS isactive int DEFAULT 1;
