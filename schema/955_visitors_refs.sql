-- 019 Visitors: columns its code reads on the CRM visitor tables (032_crm.sql creates them).
-- visitorsbymobilenumber orders a number's rows by lastupdateddate; the check-in writes typeofvisitor, the check-out reads it.
ALTER TABLE galmeliocrm_visitornumbers ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliocrm_visitornumbers ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliocrm_visitornumbers ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliocrm_visitornumbers ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliocrm_visitornumbers ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_visitors ADD COLUMN IF NOT EXISTS typeofvisitor int;
