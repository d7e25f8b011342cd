-- Payments (024): columns its managers name on platform tables.
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS isactive int DEFAULT 1;
-- the analytics module's reports (GetPaymentTermItemsByInvoiceIdAsync runs one by its unique name)
CREATE TABLE IF NOT EXISTS unibase_reports (
    reportid bigserial PRIMARY KEY,
    reportname varchar(200),
    uniquename varchar(200),
    query text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1
);
