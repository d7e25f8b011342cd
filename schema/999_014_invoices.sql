-- Invoices (014): views and procedures, after every table.
-- unibasecmn_followers: the older name of the platform's followers, as the manager changes' SQL names it (its user is the follower's contact).
CREATE OR REPLACE VIEW unibasecmn_followers AS
    SELECT followerid, followid, refguid, contactid AS userid, issystemgenerated, createdby, createddate, tenantid, statusid, versionguid FROM unibase_followers;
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
                      j.totalamount - coalesce(i.paidamount, 0) AS due, current_date - coalesce(nullif(i.duedate, '-infinity'), j.journaldate)::date AS days
               FROM galmeliotransact_invoices i
               JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid
               JOIN unibase_stages s ON s.stageid = i.stageid
               JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid
               WHERE i.invoicetypeid = 1 AND ss.refstatusid IN (2, 3, 4) AND j.totalamount <> coalesce(i.paidamount, 0)) o ON o.lobid = l.lobid
    GROUP BY l.lobid, l.lobname;
END $$;
-- sp_CostOfGoodsAllocation(invoice, type): the cost of goods of a sales invoice's lines, first in first out: each line takes its
-- quantity from the purchase invoice lines (type 2, not draft or void) of its item in date order, as far as each has quantity
-- not yet taken by other lines, at the purchase line's unit price. A sales return line (type 3) takes back its quantity at the
-- unit cost its original sales line was given. The invoice's earlier allocations are replaced.
CREATE OR REPLACE PROCEDURE sp_CostOfGoodsAllocation(p_invoiceid bigint, p_invoicetypeid integer)
LANGUAGE plpgsql AS $$
DECLARE
    line record;
    lot record;
    remaining numeric;
    taken numeric;
BEGIN
    DELETE FROM galmeliotransact_cogsallocation WHERE salesinvoiceitemid IN (
        SELECT ji.journalitemid FROM galmeliotransact_journalitems ji
        JOIN galmeliotransact_journalentries je ON je.journalentryid = ji.journalentryid WHERE je.journalid = p_invoiceid);
    FOR line IN SELECT ji.journalitemid, ji.itemid, ji.quantity, ji.refjournalitemid FROM galmeliotransact_journalitems ji
                JOIN galmeliotransact_journalentries je ON je.journalentryid = ji.journalentryid
                WHERE je.journalid = p_invoiceid AND coalesce(ji.quantity, 0) > 0 ORDER BY ji.journalitemid LOOP
        IF p_invoicetypeid = 3 THEN
            INSERT INTO galmeliotransact_cogsallocation (salesinvoiceitemid, itemid, allocatedquantity, unitcost, createddate)
            SELECT line.journalitemid, line.itemid, line.quantity,
                   coalesce(sum(c.allocatedquantity * c.unitcost) / nullif(sum(c.allocatedquantity), 0), 0), now()
            FROM galmeliotransact_cogsallocation c WHERE c.salesinvoiceitemid = line.refjournalitemid;
            CONTINUE;
        END IF;
        remaining := line.quantity;
        FOR lot IN SELECT pji.journalitemid, pji.unitprice,
                          pji.quantity - coalesce((SELECT sum(c.allocatedquantity) FROM galmeliotransact_cogsallocation c
                                                   WHERE c.purchaseinvoiceitemid = pji.journalitemid), 0) AS available
                   FROM galmeliotransact_journalitems pji
                   JOIN galmeliotransact_journalentries pje ON pje.journalentryid = pji.journalentryid
                   JOIN galmeliotransact_journals pj ON pj.journalid = pje.journalid
                   JOIN galmeliotransact_invoices pi ON pi.invoiceid = pj.journalid
                   JOIN unibase_stages s ON s.stageid = pi.stageid
                   JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid
                   WHERE pi.invoicetypeid = 2 AND pji.itemid = line.itemid AND ss.refstatusid NOT IN (1, 6)
                   ORDER BY pj.journaldate, pji.journalitemid LOOP
            EXIT WHEN remaining <= 0;
            CONTINUE WHEN lot.available <= 0;
            taken := least(remaining, lot.available);
            INSERT INTO galmeliotransact_cogsallocation (salesinvoiceitemid, purchaseinvoiceitemid, itemid, allocatedquantity, unitcost, createddate)
            VALUES (line.journalitemid, lot.journalitemid, line.itemid, taken, lot.unitprice, now());
            remaining := remaining - taken;
        END LOOP;
    END LOOP;
END $$;
-- vw_galmeliopaybacks_coupons_activeinfo: the active coupons with their item and stage, as 031's ActiveCoupon Info reads them;
-- the invoice void checks (and 021's CheckCouponStage) read the stage of a redeemed coupon of a delivered stock row (refid1).
CREATE OR REPLACE VIEW vw_galmeliopaybacks_coupons_activeinfo AS
    SELECT a.activecouponid, a.couponid, a.couponno, a.couponvalue, a.couponpoints, a.itemid, concat(it.sku, ' - ', it.itemname) AS itemname, a.isredeemed, a.stageid,
        a.appliedcontactid, a.redeemedby, a.planid, a.planname, a.validitydate, a.isscannedcoupon, a.couponname, a.ref1, a.refid1, a.ref2, a.refid2, a.ref3, a.refid3,
        a.ref4, a.refid4, a.coupondate, a.createdby, a.statusid, a.payoutdate, a.basevalue, a.incentivevalue, a.luckycouponvalue, a.discountvalue,
        a.discountcontacttags, a.spdiscountcontacttags, a.loyaltypoints, a.loyaltyscanned, a.appliedcountries, st.stagename
    FROM galmeliopaybacks_coupons_active a
    LEFT JOIN unibase_stages st ON st.stageid = a.stageid
    INNER JOIN galmeliotransact_items it ON it.itemid = a.itemid;
