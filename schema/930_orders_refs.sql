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
    tagcategoryid bigserial PRIMARY KEY, categoryname varchar(200), uniquekey varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS currencysymbol varchar(20);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS tenantid bigint;
-- The item columns the order lines' queries read (026 Orders/Infos/OrderItem.cs).
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS internalname varchar(300);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS description text;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salesdescription text;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasedescription text;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS enablemrp boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS productid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salesdiscountid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasediscountid bigint DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS subscriptionitemtype bigint DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS tariffno varchar(100);
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS pricecodeid bigint;
-- The item columns the Item Info's queries read (026 Inventory/Infos/Item.cs), which the order save reads for each line.
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS accountid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS addonimage varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS appliedon bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS creditnoteid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS debitnoteid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS deviceid varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS discountable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS division bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS ipaddress varchar(100);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemheight numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemlength numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemweight numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS itemwidth numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS maxqty numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS minqty numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS obdate timestamp;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS obqty numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS packingtypeid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS partno varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS photourl varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS pricecontrol int;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasablecountries varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchaseaccountid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchaseprice numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasereturnaccountid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS purchasesetting boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salesaccountid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salesreturnaccountid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS salessetting boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS sellable boolean DEFAULT false;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS sellablecountries varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS setupfee numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS template varchar(500);
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS templateid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- The header columns the order form's save writes (OrderItemsActionProvider).
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS shipbranchid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS billbranchid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS shipaddressid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS billaddressid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS issystemlock boolean DEFAULT false;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS code varchar(100);
-- The item's tax group (012 TaxManager reads it for an order line sent without one).
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS taxgroupid bigint DEFAULT 0;
-- The order import's portability reference (OrderItemsPreActionProvider).
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS portabilityrefid varchar(100);
-- The order's company (the order form gives it; the order print reads it).
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS companyid bigint;
-- Whether a contact's default is a prospect's (022 PriceListManager leaves them out; the claim defaults read them).
ALTER TABLE galmeliotransact_contactdefault ADD COLUMN IF NOT EXISTS isprospect boolean DEFAULT false;
-- Whether a series is numbered by hand (the series rules' read gives it).
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS manualnumbering boolean DEFAULT false;
-- Items the purchase plan's MOQ reset recalculates (Item IsIFB, the filter ResetMOQs reads).
ALTER TABLE galmeliotransact_items ADD COLUMN IF NOT EXISTS isifb boolean DEFAULT false;
-- Plan lines: the audit columns the plan items writer (SavePurchasePlanItemsAsync) inserts beside the lines' own.
ALTER TABLE galmeliotransact_purchaseplanitems ADD COLUMN IF NOT EXISTS createdby bigint, ADD COLUMN IF NOT EXISTS tenantid bigint, ADD COLUMN IF NOT EXISTS versionguid varchar(50),
    ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1, ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint,
    ADD COLUMN IF NOT EXISTS latid varchar(50), ADD COLUMN IF NOT EXISTS lngid varchar(50), ADD COLUMN IF NOT EXISTS ownerid bigint, ADD COLUMN IF NOT EXISTS remoteid varchar(100),
    ADD COLUMN IF NOT EXISTS sourceid bigint, ADD COLUMN IF NOT EXISTS ipaddress varchar(100), ADD COLUMN IF NOT EXISTS deviceid varchar(500), ADD COLUMN IF NOT EXISTS installedappid bigint;
-- The paid branch of the payment-status update raises the order's invoice, which reads the payment term's items (PaymentTermItem Info).
ALTER TABLE galmeliotransact_paymenttermitems ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_paymenttermitems ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_paymenttermitems ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_paymenttermitems ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliotransact_paymenttermitems ADD COLUMN IF NOT EXISTS sourceid bigint;
