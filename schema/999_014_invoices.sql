-- Invoices (014): views and procedures, after every table.
-- unibasecmn_followers: the older name of the platform's followers, as the manager changes' SQL names it (its user is the follower's contact).
CREATE OR REPLACE VIEW unibasecmn_followers AS
    SELECT followerid, followid, refguid, contactid AS userid, issystemgenerated, createdby, createddate, tenantid FROM unibase_followers;
-- sp_update_lobbreakup(): the outstanding of the sales invoices (confirmed, not void) of each line of business, split by how
-- long past its due date each invoice is, written anew into galmeliotransact_lobbreakup.
CREATE OR REPLACE PROCEDURE sp_update_lobbreakup()
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM galmeliotransact_lobbreakup;
    INSERT INTO galmeliotransact_lobbreakup (lobid, lobname, invoicecount, totalamount, paidamount, outstandingamount, notdueamount,
        overdue_0_30, overdue_31_60, overdue_61_90, overdue_above_90, updateddate)
    SELECT l.lobid, l.lobname, count(o.invoiceid), coalesce(sum(o.totalamount), 0), coalesce(sum(o.paidamount), 0), coalesce(sum(o.due), 0),
        coalesce(sum(o.due) FILTER (WHERE o.days <= 0), 0),
        coalesce(sum(o.due) FILTER (WHERE o.days BETWEEN 1 AND 30), 0),
        coalesce(sum(o.due) FILTER (WHERE o.days BETWEEN 31 AND 60), 0),
        coalesce(sum(o.due) FILTER (WHERE o.days BETWEEN 61 AND 90), 0),
        coalesce(sum(o.due) FILTER (WHERE o.days > 90), 0), now()
    FROM galmeliocmn_lobs l
    LEFT JOIN (SELECT i.invoiceid, i.lobid, j.totalamount, coalesce(i.paidamount, 0) AS paidamount,
                      j.totalamount - coalesce(i.paidamount, 0) AS due, current_date - coalesce(i.duedate, j.journaldate)::date AS days
               FROM galmeliotransact_invoices i
               JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid
               JOIN unibase_stages s ON s.stageid = i.stageid
               JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid
               WHERE i.invoicetypeid = 1 AND ss.refstatusid IN (2, 3, 4) AND j.totalamount <> coalesce(i.paidamount, 0)) o ON o.lobid = l.lobid
    GROUP BY l.lobid, l.lobname;
END $$;
