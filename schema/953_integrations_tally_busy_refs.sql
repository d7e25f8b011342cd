-- 018 Tally and 002 Busy exports: the columns the 029 export Infos read (and the series' lastupdateddate the voucher-type export filters on).
ALTER TABLE galmeliotransact_unitofmeasurement ADD COLUMN IF NOT EXISTS remoteid text;
ALTER TABLE galmeliotransact_itemgroups ADD COLUMN IF NOT EXISTS isparent boolean NOT NULL DEFAULT false;
ALTER TABLE galmeliotransact_itemgroups ADD COLUMN IF NOT EXISTS description text;
ALTER TABLE galmeliotransact_dcs ADD COLUMN IF NOT EXISTS refdate timestamp;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS irn text;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS ackno text;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS signedqrcode text;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
