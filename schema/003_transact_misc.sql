-- Platform tables and columns that Transact Wallets, Offers, Subscriptions, Taxes, Coupons, Automation
-- and Expenses read through the stand-in (forms, series of an installed app).
CREATE TABLE IF NOT EXISTS unibase_forms (
    formid bigserial PRIMARY KEY, uniquename varchar(200), tablename varchar(200), pkcolumn varchar(100), forminstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
