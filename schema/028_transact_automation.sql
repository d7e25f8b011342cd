-- 028 (Transact automation): a contact's credit and tax details (ContactDetailEntity; 017's credit limit reads them); a row may be
-- soft-deleted (ContactDetail's IsDeleted; the credit-limit default contact save skips deleted rows).
CREATE TABLE IF NOT EXISTS galmeliotransact_contactdetails (
    contactdetailid bigserial PRIMARY KEY, contactid bigint, creditlimit numeric(18,2), panno varchar(20), paymenttermid bigint, taxtypeid bigint,
    ledgerid bigint, tinno varchar(50), tindate timestamp, itdate timestamp, itno varchar(50), cstno varchar(50), cstdate timestamp, creditruleid bigint,
    gstno varchar(20), isautomated int DEFAULT 0, isexcluded boolean DEFAULT false, isoverridecreditlimit bigint DEFAULT 0, iscreditlimitmanualcontact boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, isdeleted boolean DEFAULT false);
-- Price code rules (the PriceCodeRule info's table; 017's customer post-action refreshes a contact's rules).
CREATE TABLE IF NOT EXISTS galmeliotransact_pricecoderules (
    pricecoderuleid bigserial PRIMARY KEY, pricecoderulename varchar(200), pricecodeid bigint, includedtags text, excludedtags text, lobid bigint, branches text,
    priorityid bigint, advancepricecodeid bigint, code varchar(100), seriesid bigint, companies text, description text, currencyid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The credit rules a contact's details name (the ContactDetail Info joins them; the order confirmation's credit check reads it).
CREATE TABLE IF NOT EXISTS galmeliotransact_creditrules (
    creditruleid bigserial PRIMARY KEY, rulename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Series rules: the series a line of business and branch use in an app (SeriesSetting; RuleManager.GetSeriesSettingsAsync, which the order form and
-- the new-order defaults read).
CREATE TABLE IF NOT EXISTS galmeliotransact_seriessettings (
    seriessettingid bigserial PRIMARY KEY, name varchar(200), code varchar(100), description text, lobid bigint, branchid bigint, seriesid bigint, appinstalledappid bigint,
    installedappid bigint, paymentmodeid int DEFAULT 0, appisactive int DEFAULT 1,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100), ipaddress varchar(100), deviceid varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The credit rule columns the CreditRule info reads.
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS avgduration int DEFAULT 0;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS multiple numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS includedtags text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS excludedtags text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS branches text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS riskamount numeric(18,2);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS errormessage text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS description text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS code varchar(100);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS seriesid bigint;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS taglobids text;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS ipaddress varchar(100);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS deviceid varchar(500);
ALTER TABLE galmeliotransact_creditrules ADD COLUMN IF NOT EXISTS installedappid bigint;
-- Payment term rules (PaymentTermRule info; lobid is text, as its query coalesces it to '').
CREATE TABLE IF NOT EXISTS galmeliotransact_paymenttermrules (
    paymenttermruleid bigserial PRIMARY KEY, paymentrulename varchar(200), lobid text, priorityid bigint, branches text, taglobids text, paymenttermid bigint,
    includedtags text, excludedtags text, seriesid bigint, description text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Contacts a credit rule leaves out (RuleManager's exclusion of a contact from its credit rule).
CREATE TABLE IF NOT EXISTS galmeliotransact_creditruleexcludedcontact (
    excludedcontactid bigserial PRIMARY KEY, contactid bigint, creditruleid bigint, isexcluded boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Template rules: the template a line of business, branch and company use in an app (RuleManager.GetTemplateSettingAsync). The template
-- setting read filters on its group and on the app being active (TemplateSetting's GroupId, AppIsActive); its rule's status is read as parentstatusid.
CREATE TABLE IF NOT EXISTS galmeliotransact_templatesettings (
    templatesettingid bigserial PRIMARY KEY, templateruleid bigint, templateid bigint, lobid bigint, branchid bigint, companyid bigint, appinstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1, groupid bigint, appisactive int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_templaterules (
    templateruleid bigserial PRIMARY KEY,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Order approval rules (OrderApprovalRule info; refreshed onto contact defaults by tags or tag groups, filtered by lob).
CREATE TABLE IF NOT EXISTS galmeliotransact_orderapprovalrules (
    orderapprovalruleid bigserial PRIMARY KEY, rulename varchar(200), pricecodeid bigint, lobid bigint, outstandbills int DEFAULT 0, overduebills int DEFAULT 0,
    bouncecheques int DEFAULT 0, bouncetenure int DEFAULT 0, outstanderrormessage text, overdueerrormessage text, bounceerrormessage text,
    includedtags text, excludedtags text, taglobids text, code varchar(100), seriesid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- SKU recommendation rules: a collection recommended to the contacts of the included tags (SkuRecommendation info).
CREATE TABLE IF NOT EXISTS galmeliotransact_skurecommendation (
    skurecommendationid bigserial PRIMARY KEY, rulename varchar(200), collectionid bigint, includedtags text, excludedtags text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The tag groups that carry a collection (the SKU recommendation refresh joins them).
CREATE TABLE IF NOT EXISTS unibasecmn_tagcollection (
    tagcollectionid bigserial PRIMARY KEY, taggroupid bigint, collectionid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Ledger posting rules (LedgerPostingRuleActionProvider reads them; lists are '|'-separated) and the tax account settings they write
-- (TaxAccountSetting info; RuleManager.GetTaxAccountAsync reads the active ones).
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgerpostingrules (
    ledgerpostingruleid bigserial PRIMARY KEY, companies text, lobids text, branches text, journaltypeid int, ledgerid bigint, taxgroupids text, taxgroupid text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxaccountsettings (
    taxaccountsettingid bigserial PRIMARY KEY, lobid bigint, taxgroupid bigint, journaltypeid int, branchid bigint, ledgerid bigint, ledgerpostingruleid bigint,
    ishidden boolean DEFAULT false, installedappid bigint, appisactive int DEFAULT 1, latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Zones (a state's zone) and zone rules: the staff tag whose members take a zone's leads in turn (ZoneRuleConfigureActionProvider).
CREATE TABLE IF NOT EXISTS galmeliocrm_zones (
    zoneid bigserial PRIMARY KEY, zonename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_zonerules (
    zoneruleid bigserial PRIMARY KEY, zoneid bigint, tagid bigint, ruletype int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
