-- Invoices (014_GalmelioTransactInvoices): the invoice, its lines (one journal item each, same key), their tax
-- allocations, the invoice types and the TCS declarations; columns as the Invoice and InvoiceItem queries, the
-- entities and the part's SQL name them. An invoice shares its key with its journal (journalid = invoiceid).
CREATE TABLE IF NOT EXISTS galmeliotransact_invoices (
    invoiceid bigserial PRIMARY KEY, installedappid bigint, stageid bigint, invoicetypeid int, lobid bigint, organizationid bigint,
    orgcontactid bigint DEFAULT 0, salespersonid bigint, branchid bigint, duedate timestamp, issuedate timestamp, orderid bigint DEFAULT 0,
    dcid bigint DEFAULT 0, refinvoiceid bigint DEFAULT 0, billfromaddressid bigint, billtoaddressid bigint, shipfromaddressid bigint,
    shiptoaddressid bigint, paymenttermid bigint DEFAULT 0, paymenttermitemid bigint DEFAULT 0, paymentmethodid int DEFAULT 0,
    adjustmentaccountid bigint DEFAULT 0, templateid bigint DEFAULT 0, currencyid bigint, exchangerate numeric(18,6) DEFAULT 1,
    invoicemodeid int DEFAULT 0, inventoryapplytype int DEFAULT 0, gstinvoicetypeid int DEFAULT 0, systemnotes text, additionalinfo text,
    assessableamount numeric(18,4) DEFAULT 0, discountamount numeric(18,4) DEFAULT 0, expenseamount numeric(18,4) DEFAULT 0,
    taxamount numeric(18,4) DEFAULT 0, adjustment numeric(18,4) DEFAULT 0, assessableadjustment numeric(18,4) DEFAULT 0,
    taxadjustment numeric(18,4) DEFAULT 0, aftertaxdiscount numeric(18,4) DEFAULT 0, aftertaxexpense numeric(18,4) DEFAULT 0,
    additionaldiscountvalue numeric(18,4) DEFAULT 0, excisetotal numeric(18,4) DEFAULT 0, consumedwallet numeric(18,4) DEFAULT 0,
    paidamount numeric(18,4) DEFAULT 0, clearanceamount numeric(18,4) DEFAULT 0, istaxinclusive boolean DEFAULT false,
    isseperateexcise boolean DEFAULT false, isseperatediscountaccount boolean DEFAULT false, autoadjustment boolean DEFAULT false,
    autodc boolean DEFAULT false, includeincampaign boolean DEFAULT false, excludefromcampaign boolean DEFAULT false,
    isofferchargeapplied boolean DEFAULT false, isoverridetaxclassification boolean DEFAULT false, issystemlock boolean DEFAULT false,
    isobinvoice boolean DEFAULT false, istransferinvoice boolean DEFAULT false, cformno varchar(100), cformdate timestamp,
    tcsapplied boolean DEFAULT false, tcsamount numeric(18,4) DEFAULT 0, tcsadjustment numeric(18,4) DEFAULT 0, tcstaxrate numeric(18,4) DEFAULT 0,
    tcstaxcodeid bigint DEFAULT 0, tdsapplied boolean DEFAULT false, tdsamount numeric(18,4) DEFAULT 0, tdstaxrate numeric(18,4) DEFAULT 0,
    tdstaxcodeid bigint DEFAULT 0, gstno varchar(50), billfrom_gstno varchar(50), waybillno varchar(100), signedpath text, ackdt timestamp,
    canceldate timestamp, pointsbalance numeric(18,4) DEFAULT 0, redemptionpoints numeric(18,4) DEFAULT 0, redemptionpercentage numeric(18,4) DEFAULT 0,
    segmentid bigint, subsegmentid bigint, invoicenumber varchar(100), invoicestageid int, isitppushed boolean DEFAULT false,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A new invoice takes the next journal key, the key its journal would have.
ALTER TABLE galmeliotransact_invoices ALTER COLUMN invoiceid SET DEFAULT nextval('galmeliotransact_journals_journalid_seq');
CREATE TABLE IF NOT EXISTS galmeliotransact_invoiceitems (
    invoiceitemid bigint PRIMARY KEY, invoiceitemstatusid int DEFAULT 0, orderitemid bigint DEFAULT 0, listprice numeric(18,4) DEFAULT 0,
    rowno varchar(50), isfoc boolean DEFAULT false, offeritemid bigint DEFAULT 0, returnedqty numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_invoicetaxallocs (
    invoicetaxallocid bigserial PRIMARY KEY, invoiceitemid bigint, taxcodeid bigint, taxamount numeric(18,4) DEFAULT 0,
    assessableamt numeric(18,4) DEFAULT 0, adjustment numeric(18,4) DEFAULT 0, assesableadjustment numeric(18,4) DEFAULT 0, notes text,
    isexcise boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_invoicetypes (
    invoicetypeid int PRIMARY KEY, invoicetypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_tcsdeclaration (
    tcsdeclarationid bigserial PRIMARY KEY, declared boolean DEFAULT false, userid bigint, declarationdate timestamp, partitionid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_invoiceterms (
    invoicetermid bigint PRIMARY KEY, invoiceid bigint, description text, addldiscountpercent numeric(18,4) DEFAULT 0,
    addldiscountvalue numeric(18,4) DEFAULT 0, discountamount numeric(18,4) DEFAULT 0, taxamount numeric(18,4) DEFAULT 0,
    totalamount numeric(18,4) DEFAULT 0, ledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The outstanding of each line of business, by age past the due date, as sp_update_lobbreakup() leaves it.
CREATE TABLE IF NOT EXISTS galmeliotransact_lobbreakup (
    lobbreakupid bigserial PRIMARY KEY, lobid bigint, lobname varchar(200), invoicecount int DEFAULT 0, totalamount numeric(18,4) DEFAULT 0,
    paidamount numeric(18,4) DEFAULT 0, outstandingamount numeric(18,4) DEFAULT 0, notdueamount numeric(18,4) DEFAULT 0,
    overdue_0_30 numeric(18,4) DEFAULT 0, overdue_31_60 numeric(18,4) DEFAULT 0, overdue_61_90 numeric(18,4) DEFAULT 0,
    overdue_above_90 numeric(18,4) DEFAULT 0, updateddate timestamp);
-- The TCS (tax collected at source) settings of a customer in a partition (financial year), and the companies it applies to.
CREATE TABLE IF NOT EXISTS galmeliotransact_tcscontacts (
    tcscontactid bigserial PRIMARY KEY, contactid bigint, issystemgenerated boolean DEFAULT false, declarationdate timestamp, partitionid bigint,
    enable boolean DEFAULT false, appliedonsales boolean DEFAULT false, appliedonpurchase boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_tcscontactcompanies (
    tcscontactcompanyid bigserial PRIMARY KEY, tcscontactid bigint, companyid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The cost of goods of a sales invoice line: the purchased quantity it takes from each purchase line and at what unit cost
-- (sp_CostOfGoodsAllocation writes them), and the item allocations of a sales line the invoice's void clears.
CREATE TABLE IF NOT EXISTS galmeliotransact_cogsallocation (
    cogsallocationid bigserial PRIMARY KEY, salesinvoiceitemid bigint, purchaseinvoiceitemid bigint, itemid bigint,
    allocatedquantity numeric(18,4) DEFAULT 0, unitcost numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_invoiceitemallocations (
    invoiceitemallocationid bigserial PRIMARY KEY, salesinvoiceitemid bigint, purchaseinvoiceitemid bigint, allocatedquantity numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- An expense split over invoices: its total and the share (item) each invoice takes of it.
CREATE TABLE IF NOT EXISTS galmeliotransact_splitexpenses (
    splitexpenseid bigserial PRIMARY KEY, splittotal numeric(18,4) DEFAULT 0, voucherid bigint, description text, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_splitexpenseitems (
    splititemid bigserial PRIMARY KEY, splitexpenseid bigint, invoiceid bigint, splititemamount numeric(18,4) DEFAULT 0, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
