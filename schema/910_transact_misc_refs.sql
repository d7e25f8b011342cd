-- Expenses (030): the journal columns the Journal Info reads when an approved claim is posted (after 010's tables).
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS adjustedamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS clearanceamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS discountamount numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS integerpart int;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliotransact_journals ADD COLUMN IF NOT EXISTS sourceid bigint;
