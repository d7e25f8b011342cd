-- Integrations (002 Busy, 013 GST, 018 Tally, 029 Transact Integrations): the tables their jobs read and write.
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateimageurl varchar(500);
CREATE TABLE IF NOT EXISTS unibase_templatesettings (
    templatesettingid bigserial PRIMARY KEY, objecttypeid bigint, additionalid bigint, installedappid bigint, templateid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
