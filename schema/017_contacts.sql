-- 017 (CRM contacts): the part's own tables.
-- A customer's change of sales person (ChangeSalesPersonActionProvider writes one row a change).
CREATE TABLE IF NOT EXISTS galmeliocrm_salespersonlogdetails (
    salespersonlogid bigserial PRIMARY KEY, oldemployeeid bigint, newemployeeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- An employee's bank account (EmployeeBankDetailsActionProvider; 020's payslip reads accountno, ifsccode).
CREATE TABLE IF NOT EXISTS galmeliocrm_employeebankdetails (
    employeebankdetailid bigserial PRIMARY KEY, employeeid bigint, accountno varchar(50), ifsccode varchar(20),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A place's postal codes (ZipCodeAutoPreActionProvider saves them through the zip code form).
CREATE TABLE IF NOT EXISTS galmeliocrm_zipcodes (
    zipcodeid bigserial PRIMARY KEY, zipcode varchar(20), cityid bigint, cityremoteid varchar(100), poname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The contact series of a contacts app (ContactPointActionProvider, UpdateOrganizationGroupActionProvider, save billing info).
CREATE TABLE IF NOT EXISTS galmeliocrm_contactseriessettings (
    contactseriessettingid bigserial PRIMARY KEY, contactseriesid bigint, appinstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A user's (an organization's) currency (UserCurrencyEntity; save billing info writes it).
CREATE TABLE IF NOT EXISTS unibase_usercurrency (
    usercurrencyid bigserial PRIMARY KEY, userid bigint, currencyid bigint, ownerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
