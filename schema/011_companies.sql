-- 011 Companies: a bank's branches (026's BankBranches module; the BankBranch info reads them through vw_galmeliotransact_bankbranches).
CREATE TABLE IF NOT EXISTS galmeliotransact_bankbranches (
    bankbranchid bigserial PRIMARY KEY, bankid bigint, branchaddress varchar(500), ifsccode varchar(50), cityid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
