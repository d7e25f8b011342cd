-- CALBETRA (005): the contact columns its providers read and write.
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS legalname varchar(200);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS cin varchar(100);
