-- Payroll (020): tables of other parts that the payroll jobs read, as those parts create them
-- (017 galmeliocrm_employeebankdetails, 023 galmeliohrms_employeeshifts and _leavetypes); no-ops once their files hold them.
CREATE TABLE IF NOT EXISTS galmeliocrm_employeebankdetails (
    employeebankdetailid bigserial PRIMARY KEY, employeeid bigint, accountno varchar(50), ifsccode varchar(20),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_employeeshifts (
    employeeshiftid bigserial PRIMARY KEY, employeeid bigint, shiftid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_leavetypes (
    leavetypeid bigserial PRIMARY KEY, leavetypename varchar(200), leaveapplytypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The payslip takes a template's own image before the company's.
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS templateimageurl varchar(500);
