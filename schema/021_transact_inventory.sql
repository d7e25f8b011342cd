-- Inventory (021): the flows of a challan type within an installed app (DcManager's auto invoice).
CREATE TABLE IF NOT EXISTS galmeliotransact_dctypeflows (
    dctypeflowid bigserial PRIMARY KEY,
    dctypeid bigint,
    installedappid bigint,
    flowactionid int,
    actiontype int DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1
);
-- Inventory (021): stock units (serial numbers, packs, loose quantity) that the scan and serial-number providers read and write.
CREATE TABLE IF NOT EXISTS galmeliotransact_stocks (
    stockid bigserial PRIMARY KEY,
    itemid bigint, stocktypeid int, packingtypeid int, packagename varchar(200), barcode varchar(100), serialno varchar(100), aliasserialno varchar(100),
    inwarddcitemid bigint DEFAULT 0, outwarddcitemid bigint DEFAULT 0, stockstatusid int, packs numeric(18,4) DEFAULT 0, quantity numeric(18,4) DEFAULT 0,
    purchaseprice numeric(18,4) DEFAULT 0, salesprice numeric(18,4) DEFAULT 0, currentwarehouseid bigint DEFAULT 0, currentparentid bigint DEFAULT 0,
    currentparentname varchar(200), oldparentid bigint DEFAULT 0, oldparentname varchar(200), currentinchargeid bigint DEFAULT 0, stageid bigint DEFAULT 0, itemname varchar(300), sku varchar(100), refid bigint DEFAULT 0,
    partitionid bigint DEFAULT 0, plantregisterdate timestamp, validationdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1
);
-- Inventory (021): the stock value report of a period, per item and branch (sp_refreshstockvalue writes it).
CREATE TABLE IF NOT EXISTS galmeliotransact_stockvaluereport (
    stockvaluereportid bigserial PRIMARY KEY, itemid bigint, branchid bigint, fromdate timestamp, todate timestamp,
    openingqty numeric(18,4) DEFAULT 0, inwardqty numeric(18,4) DEFAULT 0, outwardqty numeric(18,4) DEFAULT 0, closingqty numeric(18,4) DEFAULT 0,
    avgvalue numeric(18,4) DEFAULT 0, closingvalue numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory (021): the stock units (serial numbers, packs) a challan line moves (DcStockEntity, the DcStock Info).
CREATE TABLE IF NOT EXISTS galmeliotransact_dcstocks (
    dcstockid bigserial PRIMARY KEY, dcitemid bigint, stockid bigint, parentid bigint DEFAULT 0, packs numeric(18,4) DEFAULT 0, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1,
    latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(100), deviceid varchar(500));
-- Inventory (021): the inventory types (InventoryTypeEntity: its own fixed keys 1 to 4, which refreshinventorytype writes).
CREATE TABLE IF NOT EXISTS galmeliotransact_inventorytypes (
    inventorytypeid bigint PRIMARY KEY, inventorytypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory (021): the serial-number settings of an item (SNoSeriesSetting Info): its series, series type, stage and master codes.
CREATE TABLE IF NOT EXISTS galmeliotransact_serialnumbersettings (
    snoseriessettingid bigserial PRIMARY KEY, itemid bigint, productid bigint, lobid bigint, snoseriesid bigint, seriestypeid int DEFAULT 0,
    enableserialno boolean DEFAULT false, autogeneratemastercode boolean DEFAULT false, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory (021): the demand forecast's item lines, which the forecast form clears (ForeCastPreActionProvider).
CREATE TABLE IF NOT EXISTS ft_demandforecastitems (
    demandforecastitemid bigserial PRIMARY KEY,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory (021): an item's warranty term (ItemWarranty Info: tenure type 1 days, 2 months, else years) and the
-- warranties registered on stock units (WarrantyEntity, the Warranty Info).
CREATE TABLE IF NOT EXISTS galmeliotransact_itemwarranties (
    itemwarrantyid bigserial PRIMARY KEY, itemid bigint, tenuretypeid bigint DEFAULT 0, tenuretype int DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_warranty (
    warrantyid bigserial PRIMARY KEY, stockid bigint, itemid bigint, contactname varchar(200), contactid bigint, phonenumber bigint,
    enablewarranty boolean DEFAULT false, warrantyfromdate timestamp, warrantytodate timestamp, expiryfromdate timestamp, expirytodate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory (021): tables of its own Infos and Entities that its jobs read and write.
-- The specifications (Specifications Info).
CREATE TABLE IF NOT EXISTS galmeliotransact_specifications (
    specificationid bigserial PRIMARY KEY, specificationname varchar(200), criteria int DEFAULT 0, name varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The specification values of the items of a product group.
CREATE TABLE IF NOT EXISTS galmeliotransact_specificationitems (
    specificationitemid bigserial PRIMARY KEY, specificationid bigint, productgroupid bigint, itemid bigint, description text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The suppliers of an item (ItemSupplier Info).
CREATE TABLE IF NOT EXISTS galmeliotransact_itemsuppliers (
    itemsupplierid bigserial PRIMARY KEY, itemid bigint, organizationid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The available quantity of an item at a branch, per MRP (ItemAvailabilityEntity).
CREATE TABLE IF NOT EXISTS galmeliotransact_itemavailability (
    itemavailabilityid bigserial PRIMARY KEY, mrpid bigint, itemid bigint, quantity numeric(18,4) DEFAULT 0, branchid bigint,
    oldlastupdateddate timestamp, ismanualsecdata boolean DEFAULT false, latid varchar(50), lngid varchar(50), ownerid bigint,
    remoteid varchar(100), sourceid bigint, ipaddress varchar(100), deviceid varchar(500), installedappid bigint, isclaim boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A branch's transfer account (TransaferAccounts Info): the organization that stands for the branch on a transfer's GRN.
CREATE TABLE IF NOT EXISTS galmeliotransact_transferaccounts (
    transferaccountid bigserial PRIMARY KEY, branchid bigint, organizationid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A shipment booked with a courier (026 Logistics Info; LogisticsPostActionProvider writes the courier's order, tracking and price).
CREATE TABLE IF NOT EXISTS galmeliotransact_logistics (
    logisticid bigserial PRIMARY KEY, code varchar(100), leadid bigint, itemid bigint, fromaddressid bigint, toaddressid bigint, distance numeric(18,4) DEFAULT 0,
    contactnumber varchar(50), ordertype int, unitprice numeric(18,4) DEFAULT 0, quantity numeric(18,4) DEFAULT 0, price numeric(18,4) DEFAULT 0, seriesid bigint, stageid bigint,
    orderid bigint, courierid bigint, trackingid varchar(100), trackurl varchar(500), couriername varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Inventory ledger settings (InventoryLedgerSetting): the accounts the cost of goods voucher of an invoice posts to.
CREATE TABLE IF NOT EXISTS galmeliotransact_inventoryledgersettings (
    inventoryledgersettingid bigserial PRIMARY KEY, inventoryledgersettingtypeid int, creditaccount bigint, debitaccount bigint, lobid bigint, branchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
