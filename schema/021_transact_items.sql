-- Inventory (021), ItemManager: item groups, and the item reconciliations with their detail lines (each keeps the challan
-- that settles it: DcManager.SaveDcItemAsync).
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
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, dcid bigint DEFAULT 0);
-- Inventory (021): products, units, HSN codes and unit schemes (the Product, UOM, Hsn and UOMSchemaDetails Infos) that item lines join.
CREATE TABLE IF NOT EXISTS galmeliotransact_products (
    productid bigserial PRIMARY KEY, productname varchar(300), lobid bigint, itemgroupid bigint, snoseriesid bigint, hsnid bigint, unitid bigint, seriestypeid int,
    enableserialno boolean DEFAULT false, enablebatchno boolean DEFAULT false, ismultipleuoms boolean DEFAULT false, ismanualuom boolean DEFAULT false, uomschemaid bigint,
    inventorytypeid int DEFAULT 0, producttype int DEFAULT 0, uploadimage varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_unitofmeasurement (
    unitid bigserial PRIMARY KEY, unitname varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_hsns (
    hsnid bigserial PRIMARY KEY, hsncode varchar(50), effectivedate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_uomschemadetails (
    schemadetailid bigserial PRIMARY KEY, uomschemaid bigint, defaultunitid bigint, alternateunitid bigint, defaultsize numeric(18,4) DEFAULT 0, alternatesize numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The bill of materials of an item (ItemBoM): its child items and their quantities.
CREATE TABLE IF NOT EXISTS galmeliotransact_itembom (
    itembomid bigserial PRIMARY KEY, parentitemid bigint, childitemid bigint, quantity numeric(18,4) DEFAULT 0, isflexibleqty boolean DEFAULT false, installedappid bigint,
    itemtype bigint DEFAULT 0, definitionid bigint DEFAULT 0, isdeleted int DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A bill-of-materials option group (ItemBoMDefinition): its limits and required flag, for the parent item.
CREATE TABLE IF NOT EXISTS galmeliotransact_itemdefinitions (
    definitionid bigserial PRIMARY KEY, definitionname varchar(300), type int DEFAULT 0, maxlimit int DEFAULT 0, minlimit int DEFAULT 0, isrequired boolean DEFAULT false, itemid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A supplier's name, code, price and lead times for an item (ItemAlias), and an item's stock levels at a branch (the purchase plan's
-- edit of a reorder quantity writes both).
CREATE TABLE IF NOT EXISTS galmeliotransact_itemalias (
    itemaliasid bigserial PRIMARY KEY, itemid bigint, contactid bigint, aliasitemname varchar(300), aliassku varchar(200), price numeric(18,4) DEFAULT 0,
    leadtime numeric(18,4) DEFAULT 0, sdleadtime numeric(18,4) DEFAULT 0, servicelevel numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_itembranches (
    itembranchid bigserial PRIMARY KEY, itemid bigint, branchid bigint, itemaliasid bigint DEFAULT 0, avg numeric(18,4) DEFAULT 0, minqty numeric(18,4) DEFAULT 0, roq numeric(18,4) DEFAULT 0,
    locationids varchar(500), ismanualentry boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- An item's pack offers at the POS (PosPack): the pack item sold with it from MinQty pieces, one row a tier.
CREATE TABLE IF NOT EXISTS galmeliotransact_pospacks (
    pospackid bigserial PRIMARY KEY, itemid bigint, packitemid bigint, minqty numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The taxonomies of a content type (Tax, ItemManager.GetRelatedOfferWithPriceAsync): the packs it offers, kept as JSON details.
CREATE TABLE IF NOT EXISTS galmeliodcms_taxonomies (
    taxid bigserial PRIMARY KEY, contenttypeid bigint, detailsjson text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- An item's settings (ItemSettingEntity / ItemSettings Info): warranty, mileage and the like, a row a setting name.
CREATE TABLE IF NOT EXISTS galmeliotransact_itemsettings (
    itemsettingid bigserial PRIMARY KEY, itemid bigint, settingname varchar(200), settingvalue varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The tax slab of an HSN (ItemHSNPreActionProvider looks up the link of a slab and an HSN).
CREATE TABLE IF NOT EXISTS galmeliotransact_taxslabhsns (
    taxslabhsnid bigserial PRIMARY KEY, taxslabid bigint, hsnid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
