-- Support (004): the installed app UpdateContactPost writes on the ticket's contact, its e-mails and numbers, and the stage of a new contact.
ALTER TABLE galmeliocrm_contactemails ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliocrm_contactnumbers ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS stageid bigint;
-- A new contact's role and branch of the ticket group's app (UpdateContactPost, contact type 0).
ALTER TABLE unibasepermissions_userroles ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliocrm_userbranches ADD COLUMN IF NOT EXISTS installedappid bigint;
