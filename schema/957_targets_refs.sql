-- TM Targets (027): the invoice columns the invoice target providers read (UpdateInvoiceTargetActionProvider
-- finds the invoice by its versionguid, then the target providers by its installed app, and fills the
-- achievement query's invoice type from it).
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS invoicetypeid int;
