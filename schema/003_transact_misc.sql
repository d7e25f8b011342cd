-- Platform tables and columns that Transact Wallets, Offers, Subscriptions, Taxes, Coupons, Automation
-- and Expenses read through the stand-in (forms, series of an installed app).
CREATE TABLE IF NOT EXISTS unibase_forms (
    formid bigserial PRIMARY KEY, uniquename varchar(200), tablename varchar(200), pkcolumn varchar(100), forminstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS appkeyid bigint;
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS tablename varchar(200);
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS appkeyid bigint;
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS groupid bigint;
-- Coupons (015) and Automation (028) tables the jobs read.
CREATE TABLE IF NOT EXISTS galmeliotransact_coupons (
    couponid bigserial PRIMARY KEY, couponname varchar(200), couponno varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_employeeleverages (
    employeeleverageid bigserial PRIMARY KEY, employeeid bigint, employeename varchar(200), leveragepercent numeric(18,2), lobid bigint, lineofbusinessid bigint, lobname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
