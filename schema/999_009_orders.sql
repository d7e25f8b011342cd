-- Orders (009): views and procedures, after every table.
-- vw_galmeliotransact_invoiceinfo: an invoice with its journal's total and date, as the customer's credit health and sales frequency
-- (OrderManager.Members.cs) read them.
CREATE OR REPLACE VIEW vw_galmeliotransact_invoiceinfo AS
    SELECT i.invoiceid, i.organizationid, i.orgcontactid, j.totalamount, coalesce(i.paidamount, 0) AS paidamount, i.duedate, j.journaldate AS invoicedate,
           i.lastupdateddate, j.tenantid
    FROM galmeliotransact_invoices i
    JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid;
