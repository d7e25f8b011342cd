-- 028 (Transact automation): a state's zone (ZoneRuleConfigureActionProvider finds a lead's zone from its city through district and state).
ALTER TABLE galmeliocrm_states ADD COLUMN IF NOT EXISTS zoneid bigint;
-- A contact's credit limit, as the credit-limit rule contact update writes it (017 ContactEntity.CreditLimit, a string).
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS creditlimit varchar(50);
