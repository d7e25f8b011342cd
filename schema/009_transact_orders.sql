-- Orders (009_GalmelioTransactOrders): the tables its providers in the build write, columns the code names.
CREATE TABLE IF NOT EXISTS unibase_comments (
    commentid bigserial PRIMARY KEY, commentsubject text, parentid bigint, fromuserid bigint, refid bigint, refguid varchar(50), issystemgenerated boolean, commenttypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentgatewaytransaction (
    paymentgatewaytransactionid bigserial PRIMARY KEY, contactid bigint, refid bigint, refno varchar(100), orderstatus varchar(50), ref_transactionid varchar(100),
    paymentresponse text, currencyvalue varchar(50), totalorderamount numeric, paymentlink text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_auditprocess (
    auditprocessid bigserial PRIMARY KEY, oldentity text, newentity text, tablename varchar(200), transactionid varchar(100), authtoken text, refguid varchar(50),
    refid bigint, syncstatusid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseplancalculations (
    purchaseplancalculationid bigserial PRIMARY KEY, estimateid bigint, itemid bigint, tenant_id bigint, branch_id bigint, itemname varchar(500), sku varchar(200), calculations text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The order lines (OrderItemEntity; the OrderItem Info's queries).
CREATE TABLE IF NOT EXISTS galmeliotransact_orderitems (
    orderitemid bigserial PRIMARY KEY, orderid bigint, itemid bigint, description text, orderitemstatusid bigint DEFAULT 0, quantity numeric(18,4) DEFAULT 0,
    returnedqty numeric(18,4) DEFAULT 0, unitprice numeric(18,4) DEFAULT 0, hideoninvoice boolean DEFAULT false, exchangedc boolean DEFAULT false,
    expectedprice numeric(18,4) DEFAULT 0, discountpercent numeric(18,4) DEFAULT 0, discountvalue numeric(18,4) DEFAULT 0, refno varchar(200),
    taxgroupid bigint DEFAULT 0, parentid bigint DEFAULT 0, taxtotal numeric(18,4) DEFAULT 0, rowtotal numeric(18,4) DEFAULT 0, exciseamount numeric(18,4) DEFAULT 0,
    isestconfirmed boolean DEFAULT false, deliverydays int DEFAULT 0, pricelistid bigint DEFAULT 0, invoicedqty numeric(18,4) DEFAULT 0, dcqty numeric(18,4) DEFAULT 0,
    discountgroupid bigint DEFAULT 0, rowdiscount numeric(18,4) DEFAULT 0, packs numeric(18,4) DEFAULT 0, pieces numeric(18,4) DEFAULT 0, isaftertax boolean DEFAULT false,
    in_dcqty numeric(18,4) DEFAULT 0, out_dcqty numeric(18,4) DEFAULT 0, optoutamount numeric(18,4) DEFAULT 0, rowoptout numeric(18,4) DEFAULT 0, isfoc boolean DEFAULT false,
    stockjournaltype int DEFAULT 0, stockjournalmrpid bigint DEFAULT 0, isflexibleqty boolean DEFAULT false, orderitemindex int DEFAULT 0,
    confirmedqty numeric(18,4) DEFAULT 0, actualqty numeric(18,4) DEFAULT 0, pricetypeid int DEFAULT 0, reforderitemid bigint DEFAULT 0, refitemids varchar(500),
    reforderitemids varchar(500), alternateunitid bigint DEFAULT 0, defaultsize numeric(18,4) DEFAULT 0, installedappid bigint, conversionquantity numeric(18,4) DEFAULT 0,
    categoryname varchar(200), itemtypeid int DEFAULT 0, isitemlock boolean DEFAULT false, lcstatus int DEFAULT 0, purchaseindentitemid bigint DEFAULT 0,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100), ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Order settings of a line of business for its branches (BranchSetting; the OrderSettings and LobInventorySettings Infos unnest branchids,
-- so the table has no branchid of its own).
CREATE TABLE IF NOT EXISTS galmeliotransact_branchsettings (
    branchsettingid bigserial PRIMARY KEY, ordertypeid int DEFAULT 0, dctype int DEFAULT 0, settingname varchar(200), settingvalue text, lobid bigint, branchids varchar(500),
    deviationquantity numeric(18,4) DEFAULT 0, updateguid varchar(100), autocreate boolean DEFAULT false, calculatetax boolean DEFAULT false, compositepricetype varchar(200),
    installedappid bigint, latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The tokens ({{name}}) of each template and the text each is to be replaced with (OrderManager's token maintenance).
CREATE TABLE IF NOT EXISTS templatetext_tokens (
    tokenid bigserial PRIMARY KEY, templateid bigint, token varchar(500), newtoken varchar(500), updateddate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The order settings written out per branch from a branch settings row (OrderSettingsActionProvider).
CREATE TABLE IF NOT EXISTS galmeliotransact_orderssettings (
    ordersettingid bigserial PRIMARY KEY, lobid bigint, branchid bigint, ordertypeid int DEFAULT 0, settingname varchar(200), settingvalue text, dctype int DEFAULT 0,
    updateguid varchar(100), deviationquantity numeric(18,4) DEFAULT 0, autocreate boolean DEFAULT false, calculatetax boolean DEFAULT false, compositepricetype varchar(200),
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100), ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Order form requests kept to be saved again (Order1; OrderManager.ReSaveOrderAsync replays each through its form).
CREATE TABLE IF NOT EXISTS temp_galmeliotransact_orders (
    temporderid bigserial PRIMARY KEY, orderid bigint, formid bigint, requestobject text, unibaseid varchar(100), tenantid bigint, createddate timestamp DEFAULT now());
-- Purchase indents (requisitions), their items and the suppliers each item's quotation is asked from (PurchaseIndent, PurchaseIndentItem, Rfq).
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseindent (
    purchaseindentid bigserial PRIMARY KEY, indentno varchar(100), purchaseindentdate timestamp, deliverydate timestamp, priority varchar(100), refno varchar(200),
    companyid bigint, branchid bigint, stageid bigint, templateid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseindentitems (
    purchaseindentitemid bigserial PRIMARY KEY, purchaseindentid bigint, itemid bigint, qty numeric(18,4) DEFAULT 0, reforderitemid bigint DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseindentrfq (
    purchaseindentrfqid bigserial PRIMARY KEY, purchaseindentitemid bigint, purchaseindentid bigint, itemid bigint, contactid varchar(100), qty numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The platform's layout settings (LayoutSetting), whose logo the order and purchase indent prints read.
CREATE TABLE IF NOT EXISTS unibasethemes_layoutsettings (
    layoutsettingid bigserial PRIMARY KEY, layoutid bigint, settingvalue text, logoimageurl varchar(500), isoverridelogo boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A customer's cart and wish list (CartItemEntity).
CREATE TABLE IF NOT EXISTS galmeliotransact_cartitems (
    cartitemid bigserial PRIMARY KEY, itemid bigint, contactid bigint, quantity numeric(18,4) DEFAULT 0, unitprice numeric(18,4) DEFAULT 0, lobid bigint, productid bigint,
    packs numeric(18,4) DEFAULT 0, pieces numeric(18,4) DEFAULT 0, iswishlist boolean DEFAULT false, discountvalue numeric(18,4) DEFAULT 0, discountpercent numeric(18,4) DEFAULT 0,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100), ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Production: the templates of a bill of materials, their operations (each of an operation master) and a work order's operations
-- (ProductionTemplate, WorkOrderOperation; OrderManager's work order jobs).
CREATE TABLE IF NOT EXISTS galmeliotransact_productiontemplate (
    bomtemplateid bigserial PRIMARY KEY, bomitemid bigint, parentbomitemid bigint, template varchar(300),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_operationmasters (
    operationmasterid bigserial PRIMARY KEY, operationname varchar(300),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_operations (
    operationid bigserial PRIMARY KEY, operationmasterid bigint, bomtemplateid bigint, parentoperationids varchar(500), operationindex int DEFAULT 0,
    workstation varchar(300), resourceid bigint, time varchar(50), timeunit varchar(50), cost numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_workorderoperations (
    workorderoperationid bigserial PRIMARY KEY, operationid bigint, orderid bigint, workstation varchar(300), resourceid bigint, time varchar(50), timeunit varchar(50),
    cost numeric(18,4) DEFAULT 0, installedappid bigint, parentoperationids varchar(500), operationindex int DEFAULT 0, startdate timestamp, enddate timestamp,
    actualstartdate timestamp, actualenddate timestamp, actualtime varchar(50), actualtimeunit varchar(50), actualcost numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The lines of a purchase plan, as OrderManager's plan writer (OrderManager.PurchasePlanData.cs) creates them.
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseplanitems (PurchasePlanItemId bigserial primary key, EstimateId bigint, LoadTypeId integer, OrderItemId bigint, ItemId bigint, ItemName character varying(500), SKU character varying(500), PackSize decimal(18, 2), PackCount decimal(18, 2), ProductId bigint, InwardOrderPacks decimal(18, 2), OutwardOrderPacks decimal(18, 2), Packs decimal(18, 2), MinPacks decimal(18, 2), ReorderPacks decimal(18, 2), SuggestedPacks decimal(18, 2), UnitPrice decimal(18,2), PurchasePrice decimal(18,2), AvgPacks decimal(18, 2), LeadTime decimal(18, 2), SDLeadTime decimal(18, 2), ServiceLevel decimal(18, 2), Total_OutwardQuantity decimal(18, 2), Total_InwardQuantity decimal(18, 2), IsManualEntry bool, MinQty decimal(18, 2), ReorderQty decimal(18, 2), AvgQty decimal(18, 2), UnitName character varying(500), SuggestedQuantity decimal(18, 2), ConfirmedQty decimal(18, 2), ConfirmedPacks decimal(18, 2), ConfirmedPieces decimal(18, 2), ConfirmedUnitPrice decimal(18, 2), ConfirmedDiscountAmount decimal(18, 2), ConfirmedDiscountValue decimal(18, 2), ConfirmedDiscountPercent decimal(18, 2), TaxGroupId bigint, TaxTotal decimal(18, 2), DiscountAmount decimal(18, 2), RowGrossAmount decimal(18, 2), RowDiscount decimal(18, 2), RowAccessableAmount decimal(18, 2), IsSelectAll boolean, IsConfirmed boolean, AvailablePacks decimal(18, 2), AvailablePieces decimal(18, 2), AvailableQuantity decimal(18, 2), BranchId bigint);
-- The open sales order lines a purchase plan covers (SavePurchasePlanDetailsAsync writes them from the pending lines of confirmed orders).
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseplandetails (
    purchaseplandetailid bigserial PRIMARY KEY, estimateid bigint, orderid bigint, refno varchar(200), orderno varchar(100), orderitemid bigint, itemid bigint, sku varchar(200),
    orderedqty numeric(18,4) DEFAULT 0, dcqty numeric(18,4) DEFAULT 0, orderedpacks numeric(18,4) DEFAULT 0, deliveredpacks numeric(18,4) DEFAULT 0, pendingpacks numeric(18,4) DEFAULT 0,
    orderitemcreateddate varchar(50), ordercreateddate varchar(50), orderinstalledappid bigint, salespersonid bigint, salespersonname varchar(500), organizationid bigint,
    organizationname varchar(500), orgcontactid bigint, orgcontactname varchar(500), ordertypeid int, packsize numeric(18,4) DEFAULT 0, packcount numeric(18,4) DEFAULT 0,
    branchid bigint, branchname varchar(500), installedappid bigint, latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint,
    ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Purchase planning settings of a line of business for its branches ('|' separated) and vendor: lead time, its deviation, service level (PurPlanLoB).
CREATE TABLE IF NOT EXISTS galmeliotransact_purplanlobsettings (
    purplanlobsettingid bigserial PRIMARY KEY, lobid bigint, branchids varchar(500), vendorid bigint, leadtime numeric(18,4) DEFAULT 0, sdleadtime numeric(18,4) DEFAULT 0,
    servicelevel numeric(18,4) DEFAULT 0, installedappid bigint, latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(100),
    deviceid varchar(500), createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
