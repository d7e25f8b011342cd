-- Integrations (029) on the invoices: the QR fields 014's e-invoice refresh filters on and the portal's answer
-- the refresh of every e-invoice writes back to the invoice.
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS qrcodeage varchar(50);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS qrcodeirn varchar(100);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS einvoicetatus varchar(20);
ALTER TABLE galmeliotransact_invoices ADD COLUMN IF NOT EXISTS signedinvoice text;
-- the tax of a journal line: the e-way bill payload leaves out the lines of taxes 5, 6 and 7
ALTER TABLE galmeliotransact_journalitems ADD COLUMN IF NOT EXISTS taxid bigint;
