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
    contactseriessettingid bigserial PRIMARY KEY, contactseriesid bigint, contactglobalseriesid bigint, appinstalledappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A user's (an organization's) currency (UserCurrencyEntity; save billing info writes it).
CREATE TABLE IF NOT EXISTS unibase_usercurrency (
    usercurrencyid bigserial PRIMARY KEY, userid bigint, currencyid bigint, ownerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The tags taken off a contact (TagLogPreActionProvider writes one row a tag).
CREATE TABLE IF NOT EXISTS galmeliocrm_taglogs (
    taglogid bigserial PRIMARY KEY, tagid bigint, userid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- An organization's change of group or CIN (UpdateCinLogPreActionProvider; UpdateOrganizationGroupActionProvider reads its doc type).
CREATE TABLE IF NOT EXISTS galmeliocrm_groupchangelogs (
    logid bigserial PRIMARY KEY, organizationid bigint, oldcin varchar(100), newcin varchar(100), oldid bigint, newid bigint, installedappid bigint, trackingtime timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A session hall and the case it is hearing (SessionCasesPreActionProvider).
CREATE TABLE IF NOT EXISTS galmeliosm_hall (
    hallid bigserial PRIMARY KEY, activecaseid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A contact's product and its serial number (ContactProductManager.UpdateSerialNoAsync, by its coupon generation; 031's resavecoupongeneration).
CREATE TABLE IF NOT EXISTS galmeliocrm_contactproducts (
    contactproductid bigserial PRIMARY KEY, generationid bigint, serialno varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The primary-contact mapping form's lines (MappingPrimaryContactPreActionProvider fills each line's subcontactid and primaryorgid;
-- OrganizationManager.DeleteMappingContactAsync deletes one by its mappingcontactid).
CREATE TABLE IF NOT EXISTS sprlcrm_mappingprimarycontacts (
    mappingcontactid bigserial PRIMARY KEY, subcontactid bigint, primaryorgid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
