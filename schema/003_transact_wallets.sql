-- Wallets (003): a contact's wallets, their payouts, and the payout request's payment and credit-note columns.
CREATE TABLE IF NOT EXISTS galmeliotransact_wallets (
    walletid bigserial PRIMARY KEY, walletgroupid bigint, contactid bigint, wallettypeid int, walletno varchar(100), walletdate timestamp,
    description text, systemnotes text, systemstatusid bigint, refid varchar(100), seriesid bigint, walletvalue numeric(18,4) DEFAULT 0,
    walletstatusid int, consumedvalue numeric(18,4) DEFAULT 0, journalid bigint, lobid bigint, portalid bigint, refno varchar(100), refdate timestamp,
    issystemgenerated boolean DEFAULT false, isfinalized boolean DEFAULT false, issubmitted boolean DEFAULT false, ishidden boolean DEFAULT false,
    ledgerid bigint, refguid varchar(100), itemid bigint, taxamount numeric(18,4) DEFAULT 0, walletassesibleamount numeric(18,4) DEFAULT 0,
    pointvalue numeric(18,4) DEFAULT 0, appliedtypeid int, additionalamount numeric(18,4) DEFAULT 0, additionalnotes text, planvolumeid bigint,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_walletpayouts (
    walletpayoutid bigserial PRIMARY KEY, walletid bigint, planid bigint, itemid bigint, walletvalue numeric(18,4) DEFAULT 0, notes text,
    invoiceitemid bigint, invoiceid bigint, taxgroupid bigint, taxamount numeric(18,4) DEFAULT 0, manufacturingtotalpoints numeric(18,4) DEFAULT 0,
    marketingtotalpoints numeric(18,4) DEFAULT 0, basevalue numeric(18,4) DEFAULT 0, incentivevalue numeric(18,4) DEFAULT 0,
    luckycouponvalue numeric(18,4) DEFAULT 0, discountvalue numeric(18,4) DEFAULT 0, payoutrequestid bigint, payoutdate timestamp,
    tabretantionpercent numeric(18,4) DEFAULT 0, tabretantionvalue numeric(18,4) DEFAULT 0, nettabvalue numeric(18,4) DEFAULT 0, isreturn boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS manufacturingtotalpoints numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS marketingtotalpoints numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS paymentdocumentno varchar(100);
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS paymenttxtno varchar(100);
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS paymentpostingdate timestamp;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS paymentdate timestamp;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS paymentamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS modeofpayment varchar(100);
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS creditnotedate timestamp;
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS creditnotenumber varchar(100);
ALTER TABLE galmeliotransact_payoutrequest ADD COLUMN IF NOT EXISTS voucherid bigint;
CREATE TABLE IF NOT EXISTS galmeliotransact_wallettypes (
    wallettypeid serial PRIMARY KEY, wallettypename varchar(200), systemname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
