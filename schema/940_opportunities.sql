-- 026 Opportunities (OpportunityManager; the Opportunity, OpportunityItem and OpportunityEB Infos). A line has no packsize or
-- packcount: the line query reads them unqualified, from galmeliotransact_items.
CREATE TABLE IF NOT EXISTS galmeliotransact_opportunities (
    opportunityid bigserial PRIMARY KEY, opportunityno varchar(100), opportunityname varchar(300), opportunitydate timestamp, closedate timestamp,
    expirydate timestamp, refno varchar(100), seriesid bigint, companyid bigint, organizationid bigint, leadid bigint, lobid bigint, stageid bigint,
    branchid bigint, shippingaddressid bigint, billingaddressid bigint, shipfromaddressid bigint, salespersonid bigint, opportunitytypeid int,
    opportunitytype bigint, opportunitysubtype bigint, renewalopportunityid bigint, inventoryapplytype int, istaxinclusive boolean DEFAULT false,
    totalamount numeric(18,4) DEFAULT 0, taxamount numeric(18,4) DEFAULT 0, discountamount numeric(18,4) DEFAULT 0, volume numeric(18,4) DEFAULT 0,
    distributoryearlygrossmargin numeric(18,4) DEFAULT 0, estimatedyearlyconsumpton numeric(18,4) DEFAULT 0, flagshipvolume numeric(18,4) DEFAULT 0,
    premiumvolume numeric(18,4) DEFAULT 0, standardvolume numeric(18,4) DEFAULT 0, oemvolume numeric(18,4) DEFAULT 0, greasevolume int DEFAULT 0,
    code varchar(100), currencyid bigint, conversionrate numeric(18,6), operatortype varchar(50), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_opportunityitems (
    opportunityitemid bigserial PRIMARY KEY, opportunityid bigint, itemid bigint, description text, quantity numeric(18,4) DEFAULT 0,
    unitprice numeric(18,4) DEFAULT 0, discountpercent numeric(18,4) DEFAULT 0, discountvalue numeric(18,4) DEFAULT 0, rowdiscount numeric(18,4) DEFAULT 0,
    rowtotal numeric(18,4) DEFAULT 0, taxtotal numeric(18,4) DEFAULT 0, taxgroupid bigint, packs numeric(18,4) DEFAULT 0, pieces int DEFAULT 0,
    isfoc boolean DEFAULT false, parentid bigint DEFAULT 0, pricetypeid int DEFAULT 0,
    refitemids varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_opportunitytypes (
    opportunitytypeid bigserial PRIMARY KEY, opportunitytypename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_opportunitysubtypes (
    opportunitysubtypeid bigserial PRIMARY KEY, opportunitysubtypename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- End-buyer volumes of an order, invoice or opportunity (OpportunityEB, OpportunityEBEntity).
CREATE TABLE IF NOT EXISTS galmeliotransact_eb (
    ebid bigserial PRIMARY KEY, orderid bigint, ebcontactid bigint, volume numeric(18,4) DEFAULT 0, itemid bigint, invoiceid bigint, filltype int DEFAULT 0,
    notes text, installedappid bigint, opportunityid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
