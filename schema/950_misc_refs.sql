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
