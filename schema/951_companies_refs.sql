-- 011 Companies: columns its SQL names on other parts' tables.
-- The contact a user's role belongs to (RoleSettingActionProvider links it after the role is saved).
ALTER TABLE unibasepermissions_userroles ADD COLUMN IF NOT EXISTS contactid bigint;
-- The series an organization's code (cin) is taken from (RoleSettingActionProvider reads it from the first settings row).
ALTER TABLE galmeliocrm_contactseriessettings ADD COLUMN IF NOT EXISTS organizationseriesid bigint;
