-- Columns the misc helper's providers name on tables created by earlier files.
-- The story a task belongs to (UserStoryTemplateActionProvider copies a template story's tasks).
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS userstoryid bigint;
-- A customer's location and the contact an org contact is of (Alremex_SpocPreActionProvider reads both).
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS locationid bigint;
ALTER TABLE galmeliocrm_orgcontacts ADD COLUMN IF NOT EXISTS contactid bigint;
-- A series' current number as last set (the older form's UpdateSeries).
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS currentdocno varchar(100);
-- The properties (columns) of a doc type, with the key each has in the form object.
CREATE TABLE IF NOT EXISTS unibase_docproperties (
    docpropertyid bigserial PRIMARY KEY, doctypeid bigint, docpropertyname varchar(200), alias varchar(200), iscontact boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The ticket a task is assigned for (004 AssignTaskPreActionProvider writes it).
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS ticketid bigint;
-- 017 UpdateOrganizationPreActionProvider: the older form's tag groups (with their root tag), popular tags,
-- tag items given under a root for an entity, doc types by class, series by table and column URN, and
-- the organization's business e-mail.
CREATE TABLE IF NOT EXISTS unibasecmn_taggroups (
    taggroupid bigserial PRIMARY KEY, groupname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibasecmn_taggroups ADD COLUMN IF NOT EXISTS parentrootid bigint;
ALTER TABLE unibasecmn_tags ADD COLUMN IF NOT EXISTS ispopular boolean DEFAULT false;
ALTER TABLE unibasecmn_tagitems ADD COLUMN IF NOT EXISTS entityurn bigint;
ALTER TABLE unibasecmn_tagitems ADD COLUMN IF NOT EXISTS parentrootid bigint;
ALTER TABLE unibase_doctypes ADD COLUMN IF NOT EXISTS classid bigint;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS tableurn bigint;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS columnurn bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS businessemail varchar(200);
-- The account's location and address fields the older record action copies onto a contact (UpdateOrganizationPreActionProvider.AddressCopy.cs).
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS latitude varchar(50);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS longitude varchar(50);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS houseno varchar(100);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS country varchar(100);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS address varchar(500);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS city varchar(100);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS area varchar(200);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS areacode varchar(20);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS state varchar(100);
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS displaysequence int DEFAULT 0;
