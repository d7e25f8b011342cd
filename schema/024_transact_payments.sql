-- Payments (024): columns its managers name on platform tables.
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS isactive int DEFAULT 1;
-- the analytics module's reports (GetPaymentTermItemsByInvoiceIdAsync runs one by its unique name)
CREATE TABLE IF NOT EXISTS unibase_reports (
    reportid bigserial PRIMARY KEY,
    reportname varchar(200),
    uniquename varchar(200),
    query text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1
);
-- payment modes as refreshpaymentmodes writes them
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS uniquekey varchar(300);
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS paymentjournaltypeid int;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS receiptjournaltypeid int;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS issystemgenerated boolean DEFAULT false;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliotransact_paymentmodes ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- the series of a journal type (payment mode) in a branch (PaymentSeriesSetting)
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentseries (
    paymentseriesid bigserial PRIMARY KEY, seriesid bigint, ledgerid bigint, journaltypeid int, paymentmodeid int, branchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- a payment: the receipt/payment side of its journal (paymentid is the journal's id)
CREATE TABLE IF NOT EXISTS galmeliotransact_payments (
    paymentid bigint PRIMARY KEY, contactid bigint, orgcontactid bigint, organizationid bigint, paymenttypeid int, installedappid bigint,
    paymentmodeid bigint, notes text, paymentstatusid bigint, advanceamount numeric(18,4), paymentamount numeric(18,4) DEFAULT 0, lobid bigint,
    consumedamount numeric(18,4), decideddate timestamp, decidedby bigint, todepositdate timestamp, depositeddate timestamp,
    discountaccountid bigint, discountamount numeric(18,4), savedcardid bigint, contactsavedcardid bigint, paymentaccountid bigint,
    templateid bigint, seriesid bigint, bouncecharges numeric(18,4) DEFAULT 0, stageid bigint, stageupdateddate timestamp,
    conversionratedifference numeric(18,6) DEFAULT 0, reasonid bigint, ownerid bigint, latid varchar(50), lngid varchar(50), sourceid bigint,
    chequeno varchar(100), remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliotransact_payments ADD COLUMN IF NOT EXISTS issystemlock boolean DEFAULT false;
-- a payment process awaiting approval (approvedpaymentprocess), and the time of its latest approval stage change (FinanceApprovalStageChange)
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentprocess (
    paymentprocessid bigserial PRIMARY KEY, organizationid bigint, installedappid bigint, stageid bigint, amount numeric(18,4) DEFAULT 0, approvalid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, laststagechangedate timestamp);
ALTER TABLE galmeliotransact_payments ADD COLUMN IF NOT EXISTS exchangeaccountid bigint DEFAULT 0;
-- a payment setting's switch (Setting Type, Company Wise Payments) that the open items of a payment read
ALTER TABLE galmeliotransact_paymentsettings ADD COLUMN IF NOT EXISTS settingmode boolean DEFAULT false;
-- an allocation's amount (debit + credit), that the open items of a payment compare with what is adjusted
ALTER TABLE galmeliotransact_journalallocs ADD COLUMN IF NOT EXISTS balanceamount numeric(18,4) GENERATED ALWAYS AS (coalesce(debit, 0) + coalesce(credit, 0)) STORED;
-- a tender of an organization and its earnest money (EMD) amount, as the tender look-up and the tender providers read it
CREATE TABLE IF NOT EXISTS galmeliocrm_tenders (
    tenderid bigserial PRIMARY KEY, tendername varchar(300), tenderrefnumber varchar(100), organizationid bigint, refid1 bigint, refid2 bigint,
    emdamount numeric(18,4) DEFAULT 0, stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- the EMD payments of a tender (emdtypeid 0/1 paid, 2 received back)
CREATE TABLE IF NOT EXISTS galmeliotransact_tenderpayments (
    tenderpaymentid bigserial PRIMARY KEY, tenderid bigint, emdtypeid int DEFAULT 0, emdpaidamount numeric(18,4) DEFAULT 0, organizationid bigint,
    paymentdate timestamp, description text, refno varchar(100), stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- an order adjustment of an organization (what a receipt for it comes to before its items) and its items, as the vlog providers read them
CREATE TABLE IF NOT EXISTS galmeliotransact_orderadjustment (
    orderadjustmentid bigserial PRIMARY KEY, organizationid bigint, refdate timestamp, paymentmodeid int, paymentaccountid bigint, totalamount numeric(18,4) DEFAULT 0,
    stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_orderadjustmentitems (
    orderadjustmentitemid bigserial PRIMARY KEY, orderadjustmentid bigint, adjustmentamount numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- a vlog (the voucher an order adjustment posts), its entries, and the ledger each branch's vlogs are debited to
CREATE TABLE IF NOT EXISTS galmeliotransact_vlog (
    vlogid bigserial PRIMARY KEY, seriesid bigint, code varchar(100), vlogdate timestamp, contactid bigint, firstledgerid bigint, secondledgerid bigint, refid bigint,
    totalamount numeric(18,4) DEFAULT 0, installedappid bigint, latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, ipaddress varchar(100), deviceid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_vlogentry (
    vlogentryid bigserial PRIMARY KEY, vlogid bigint, refid bigint, contactid bigint, ledgerid bigint, debit numeric(18,4) DEFAULT 0, credit numeric(18,4) DEFAULT 0,
    entryindex int, installedappid bigint, latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(100), deviceid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_vlogsettings (
    vlogsettingid bigserial PRIMARY KEY, branchid bigint, ledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- a payment made through the payment gateway (its reference, the status the gateway's callback gives,
-- updatepaymentstatus) and the invoices it pays
CREATE TABLE IF NOT EXISTS galmeliotransact_sprlpayments (
    sprlpaymentid bigserial PRIMARY KEY, referenceid varchar(100), paymentamount numeric(18,4) DEFAULT 0, paymentstatusid int DEFAULT 0,
    paymentmode varchar(100), referencenumber bigint, corporateid int, currencytype varchar(20), paymentstatuscode int,
    transactiondatetime timestamp, transactionid varchar(100), gatewayversion numeric(18,4), gatewaytype varchar(100), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_sprlpaymentitems (
    sprlpaymentitemid bigserial PRIMARY KEY, sprlpaymentid bigint, invoiceid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A finance approval rule: the approvers ('|'-separated employee ids and, in the same order, their names) of payment
-- processes in the band of its amount (ApprovedPaymentProcessAsync makes each a follower).
CREATE TABLE IF NOT EXISTS galmeliotransact_financeapprovalrules (
    financeapprovalruleid bigserial PRIMARY KEY, employeeids text, employeeids_text text, financeapprovalamount numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
