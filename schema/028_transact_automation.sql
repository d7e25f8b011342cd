-- Automation (028): a contact's credit and tax details (the ContactDetail Info), which the order confirmation reads for the credit limit,
-- and the credit rules they name.
CREATE TABLE IF NOT EXISTS galmeliotransact_contactdetails (
    contactdetailid bigserial PRIMARY KEY, contactid bigint, creditlimit numeric(18,4), paymenttermid bigint, taxtypeid bigint, ledgerid bigint, tinno varchar(100),
    tindate timestamp, itdate timestamp, itno varchar(100), cstno varchar(100), cstdate timestamp, creditruleid bigint, panno varchar(100), isoverridecreditlimit bigint DEFAULT 0,
    isautomated int DEFAULT 0, isexcluded boolean DEFAULT false, iscreditlimitmanualcontact boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_creditrules (
    creditruleid bigserial PRIMARY KEY, rulename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
