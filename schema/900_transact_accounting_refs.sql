-- Columns of other parts' tables that the accounting code (010/026) reads: the voucher print's branch,
-- company and currency. Kept last so that a part's own CREATE TABLE runs first.
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS email varchar(200);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS phone varchar(50);
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS addressline1 varchar(300);
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS addressline2 varchar(300);
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS aliasname varchar(200);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS email varchar(200);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS phoneno varchar(50);
CREATE TABLE IF NOT EXISTS unibase_status (statusid int PRIMARY KEY);
ALTER TABLE unibase_status ADD COLUMN IF NOT EXISTS statusname varchar(100);
INSERT INTO unibase_status (statusid, statusname) VALUES (1, 'Active'), (2, 'Inactive') ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS unibase_appkeys (appkeyid bigserial PRIMARY KEY);
ALTER TABLE unibase_appkeys ADD COLUMN IF NOT EXISTS uniqueid varchar(300);
ALTER TABLE galmeliotransact_contactdefault ADD COLUMN IF NOT EXISTS lock boolean DEFAULT false;
