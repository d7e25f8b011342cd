-- 030 (Transact expenses): an expense's reconciliation and its stage (Reconciliation, Recreconcile and Confirm providers).
CREATE TABLE IF NOT EXISTS galmelioexpense_reconciliation (
    reconciliationid bigserial PRIMARY KEY, expenseid bigint, stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Expense categories (the claim post and stage-change checks name them by categoryname).
CREATE TABLE IF NOT EXISTS galmelioexpense_expensecategories (
    expensecategoryid bigserial PRIMARY KEY, categoryname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The ledger each category posts to in a branch.
CREATE TABLE IF NOT EXISTS galmelioexpense_expledgersettings (
    expledgersettingid bigserial PRIMARY KEY, expensecategoryid bigint, branchid bigint, ledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The journal series an expense confirmation posts under (ConfirmExpenseActionProvider reads settingseriesid).
CREATE TABLE IF NOT EXISTS galmelioexpense_expensesettingseries (
    expensesettingseriesid bigserial PRIMARY KEY, settingseriesid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
