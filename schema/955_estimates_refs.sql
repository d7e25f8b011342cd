-- Estimates (025): columns the estimate print (Estimate.PrintQuery) reads from other parts' tables.
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS bankid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS accountno varchar(100);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS ifsccode varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS refid bigint;
-- Estimates (025): the order ConfirmOrderPreActionProvider saves from an estimate carries the estimate's invoiced date.
ALTER TABLE galmeliotransact_orders ADD COLUMN IF NOT EXISTS invoicedate timestamp;
