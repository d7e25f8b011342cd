-- Inventory (021): the columns its jobs read and write on the tables of the challans, items, products and the
-- other tables they join (created here when missing, as the tables' own parts may create them too).
-- The challan header (Dc Info query, DcManager's SQL), as 014's invoice queries read it too.
-- The challan lines (DcItem Info query, DcItemEntity).
ALTER TABLE galmeliotransact_dcitems ADD COLUMN IF NOT EXISTS weight numeric(18,4) DEFAULT 0;
-- The journal (invoice) lines the last purchase price of a challan line reads (014's table).
-- The batch of a challan line (014's table).
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_batches ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The product of an item (Product Info), as the item and challan line queries join it.
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_products ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- The item columns the Item Info queries read.
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemtypeid int DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS originid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS cansellable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS canbuyable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS issellitem boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS isdigitalshelf int DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS skutypeid int DEFAULT 0;
-- The order line of a challan line (009's table).
-- The HSN code of a product.
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_hsns ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The units (UOM Info).
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The list price of a transferred challan line (022's table).
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS pricelistid bigint;
ALTER TABLE galmeliotransact_pricevalues ADD COLUMN IF NOT EXISTS purchaseprice numeric(18,4) DEFAULT 0;
-- The invoice of a challan (014's table): the columns the Invoice Info query reads.
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS salespersonid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS stageid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS orderid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS organizationid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS orgcontactid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS adjustmentaccountid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS paymenttermid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS shiptoaddressid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS shipfromaddressid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS billtoaddressid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS billfromaddressid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS subsegmentid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS segmentid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS duedate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS additionalinfo text;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS adjustment numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS istaxinclusive boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS paymenttermitemid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS assessableamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS exchangerate numeric(18,6) DEFAULT 1;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS invoicemodeid int DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS issuedate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS includeincampaign boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS cformno varchar(100);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS consumedwallet numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS discountamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS expenseamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS taxamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS templateid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS cformdate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS assessableadjustment numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS taxadjustment numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS aftertaxdiscount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS aftertaxexpense numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS refinvoiceid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS isseperateexcise boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS excisetotal numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS isseperatediscountaccount boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS inventoryapplytype int DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS paymentmethodid int DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS waybillno varchar(100);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS isobinvoice boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS autodc boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS autoadjustment boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tcsapplied boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tcsamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tcsadjustment numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tcstaxrate numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tcstaxcodeid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS gstno varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS excludefromcampaign boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tdsapplied boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tdsamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tdstaxrate numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS tdstaxcodeid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS issystemlock boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS isofferchargeapplied boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS signedpath text;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS gstinvoicetypeid int DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS isoverridetaxclassification boolean DEFAULT false;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS canceldate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS ackdt timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS billfrom_gstno varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS pointsbalance numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS redemptionpoints numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS redemptionpercentage numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS additionaldiscountvalue numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS dcid bigint;
-- The invoice types (014's table).
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_invoicetypes ADD COLUMN IF NOT EXISTS invoicetypename varchar(100);
-- The charge an item's ledger names.
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_charges ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The per line of business and branch settings a challan save reads (026's BranchSetting Info; 009 writes them).
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS ordertypeid int DEFAULT 0;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS dctype int DEFAULT 0;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS settingname varchar(200);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS settingvalue text;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS lobid bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS branchids varchar(500);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS deviationquantity numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS updateguid varchar(100);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS autocreate boolean DEFAULT false;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS calculatetax boolean DEFAULT false;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS compositepricetype varchar(200);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS ipaddress varchar(100);
ALTER TABLE galmeliotransact_branchsettings ADD COLUMN IF NOT EXISTS deviceid varchar(500);
-- The landing cost of a purchase line.
-- The bill of materials of an item (ItemBoM Info).
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS parentitemid bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS childitemid bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS quantity numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS isflexibleqty boolean DEFAULT false;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS itemtype bigint DEFAULT 0;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS definitionid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS isdeleted int DEFAULT 0;
-- The unit schemes' alternate units (UOMSchemaDetails Info).
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS uomschemadetailid bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS uomschemaid bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS defaultunitid bigint;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS defaultsize numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_uomschemadetails ADD COLUMN IF NOT EXISTS alternatesize numeric(18,4) DEFAULT 0;
-- The reconciliation's number, line of business and branch (ItemReconcilation Info).
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS refno varchar(100);
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS lobid bigint;
ALTER TABLE galmeliotransact_itemsrecs ADD COLUMN IF NOT EXISTS branchid bigint;
-- The price lists whose latest prices a reconciliation line takes (022's table).
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS pricelistname varchar(200);
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS pricelistdate timestamp;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS isdefault boolean DEFAULT false;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS lobid bigint;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS code varchar(100);
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS seriesid bigint;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS description text;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS ispoints boolean DEFAULT false;
ALTER TABLE galmeliotransact_pricelists ADD COLUMN IF NOT EXISTS remoteid varchar(100);
-- The operations of a bill of materials (026's Operation Info).
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS operationmasterid bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS bomtemplateid bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS parentoperationids varchar(500);
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS operationindex int DEFAULT 0;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS workstation varchar(300);
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS resourceid bigint;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS time varchar(50);
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS timeunit varchar(50);
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS cost numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS costperhour numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_operations ADD COLUMN IF NOT EXISTS workstation_text varchar(500);
-- The operation masters.
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_operationmasters ADD COLUMN IF NOT EXISTS operationname varchar(300);
-- The production templates of a bill of materials.
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS bomitemid bigint;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS parentbomitemid bigint;
ALTER TABLE galmeliotransact_productiontemplate ADD COLUMN IF NOT EXISTS template varchar(300);
-- A bill-of-materials option group (ItemBoMDefinition Info: its limits and required flag, for the parent item).
CREATE TABLE IF NOT EXISTS galmeliotransact_itemdefinitions (definitionid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS definitionname varchar(300);
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS type int DEFAULT 0;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS maxlimit int DEFAULT 0;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS minlimit int DEFAULT 0;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS isrequired boolean DEFAULT false;
ALTER TABLE galmeliotransact_itemdefinitions ADD COLUMN IF NOT EXISTS itemid bigint;
ALTER TABLE galmeliotransact_itembom ADD COLUMN IF NOT EXISTS qty varchar(50);
-- The layout's logo a challan print reads (009 creates it too).
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS layoutid bigint;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS settingvalue text;
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS logoimageurl varchar(500);
ALTER TABLE unibasethemes_layoutsettings ADD COLUMN IF NOT EXISTS isoverridelogo boolean DEFAULT false;
-- The template image a challan print reads.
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
