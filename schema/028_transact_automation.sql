-- 028 (Transact automation): a contact's credit and tax details (ContactDetailEntity; 017's credit limit reads them).
CREATE TABLE IF NOT EXISTS galmeliotransact_contactdetails (
    contactdetailid bigserial PRIMARY KEY, contactid bigint, creditlimit numeric(18,2), panno varchar(20), paymenttermid bigint, taxtypeid bigint,
    ledgerid bigint, tinno varchar(50), tindate timestamp, itdate timestamp, itno varchar(50), cstno varchar(50), cstdate timestamp, creditruleid bigint,
    gstno varchar(20), isautomated int DEFAULT 0, isexcluded boolean DEFAULT false, isoverridecreditlimit bigint DEFAULT 0, iscreditlimitmanualcontact boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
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
-- Template rules: the template a line of business, branch and company use in an app (RuleManager.GetTemplateSettingAsync).
CREATE TABLE IF NOT EXISTS galmeliotransact_templatesettings (
    templatesettingid bigserial PRIMARY KEY, templateruleid bigint, templateid bigint, lobid bigint, branchid bigint, companyid bigint, appinstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
