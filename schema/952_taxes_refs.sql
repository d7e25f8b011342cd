-- Taxes (012): the installed app TaxControl writes on a tax line and on its branch-wise ledgers.
ALTER TABLE galmeliotransact_taxes ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmelio_branchwiseledgers ADD COLUMN IF NOT EXISTS installedappid bigint;
