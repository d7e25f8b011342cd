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
