-- Columns 017 (CRM contacts) names on tables created by earlier files.
-- An address's name, route, place on the route and zone (ContactAddressEntity; save address coordinates saves it whole).
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS addressnameid int;
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS zoneid bigint;
-- Places: codes (the City info's query, the city auto-complete) and the copy from the parent tenant (CityPreActionProvider:
-- remoteid, installedappid, the audit columns of the save).
ALTER TABLE galmeliocrm_cities ADD COLUMN IF NOT EXISTS citycode varchar(20);
ALTER TABLE galmeliocrm_cities ADD COLUMN IF NOT EXISTS description varchar(500);
ALTER TABLE galmeliocrm_districts ADD COLUMN IF NOT EXISTS districtcode varchar(20);
ALTER TABLE galmeliocrm_countries ADD COLUMN IF NOT EXISTS countrycode varchar(20);
ALTER TABLE galmeliocrm_countries ADD COLUMN IF NOT EXISTS nationality varchar(100);
ALTER TABLE galmeliocrm_cities ADD COLUMN IF NOT EXISTS remoteid varchar(100), ADD COLUMN IF NOT EXISTS installedappid bigint, ADD COLUMN IF NOT EXISTS createdby bigint,
    ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint, ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_districts ADD COLUMN IF NOT EXISTS remoteid varchar(100), ADD COLUMN IF NOT EXISTS installedappid bigint, ADD COLUMN IF NOT EXISTS createdby bigint,
    ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint, ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_states ADD COLUMN IF NOT EXISTS remoteid varchar(100), ADD COLUMN IF NOT EXISTS installedappid bigint, ADD COLUMN IF NOT EXISTS createdby bigint,
    ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint, ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_countries ADD COLUMN IF NOT EXISTS remoteid varchar(100), ADD COLUMN IF NOT EXISTS installedappid bigint, ADD COLUMN IF NOT EXISTS createdby bigint,
    ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint, ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- The kind and name of a contact's number and e-mail (ContactNumber and Email infos; ContactPointActionProvider sets them).
ALTER TABLE galmeliocrm_contactnumbers ADD COLUMN IF NOT EXISTS phonenameid int, ADD COLUMN IF NOT EXISTS phonetype int;
ALTER TABLE galmeliocrm_contactemails ADD COLUMN IF NOT EXISTS emailnameid int;
-- A lead's stage and whether it became a customer (LeadConversionActionProvider; 008's subscription writes them too).
ALTER TABLE galmeliocrm_leads ADD COLUMN IF NOT EXISTS stageid bigint, ADD COLUMN IF NOT EXISTS isconvertedtocustomer boolean DEFAULT false;
-- Whether a currency is active (save billing info takes only an active one).
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
-- The audit columns a GSTIN row gets when saved (SaveGstinDetailsActionProvider, save billing info).
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS createdby bigint, ADD COLUMN IF NOT EXISTS createddate timestamp, ADD COLUMN IF NOT EXISTS lastupdatedby bigint,
    ADD COLUMN IF NOT EXISTS lastupdateddate timestamp, ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- The manager change an opportunity's sales person came from (ChangeManagerForOpportunityPostAction writes its version guid).
ALTER TABLE galmeliotransact_opportunities ADD COLUMN IF NOT EXISTS remoteid varchar(100);
-- Whether an organization is locked by the system (OrganizationManager.UnLockOrganization clears it).
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS issystemlock boolean DEFAULT false;
-- The employee in charge of an invoice and of an order (OrganizationManager.ChangeOrganizationManagerAsync hands them to the new manager).
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS inchargeid bigint;
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS inchargeid bigint;
