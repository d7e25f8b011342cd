-- Transact (026): columns the estimate and contract print (Estimate.PrintQuery) reads on other parts' tables.
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS bankid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS accountno varchar(100);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS ifsccode varchar(50);
ALTER TABLE galmeliotransact_estimates ADD COLUMN IF NOT EXISTS isnegotiate boolean DEFAULT false;
ALTER TABLE galmeliotransact_estimates ADD COLUMN IF NOT EXISTS scrapdiscountamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS refid bigint;
