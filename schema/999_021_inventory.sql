-- Inventory (021): the stock value of an item at a branch as of a date (DcManager.GetStockValue, the DC line's
-- AvgStockVal): the average unit price of the lines of the given challan type (1: inward) of the branch's challans
-- (the Dc Info's branchid: the ship-to address of an inward challan, the ship-from of an outward one) dated up to that date, weighed by their delivered quantity;
-- challans in a draft or void stage (refstatusid 1, 5) count as the available quantity counts them: not at all. 0 when none.
CREATE OR REPLACE FUNCTION fn_getavgstockvalue(p_itemid bigint, p_dctypeid integer, p_branchid bigint, p_todate timestamp)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(dci.in_deliveredqty * dci.uprice) / NULLIF(SUM(dci.in_deliveredqty), 0), 0)::numeric(18,4)
    FROM galmeliotransact_dcitems dci
    INNER JOIN galmeliotransact_dcs dcs ON dcs.dcid = dci.dcid
    INNER JOIN unibase_stages st ON st.stageid = dcs.stageid
    INNER JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
    WHERE dci.itemid = p_itemid AND dcs.dctypeid = p_dctypeid AND CASE WHEN dcs.dctypeid = 1 THEN dcs.shiptoaddressid ELSE dcs.shipfromaddressid END = p_branchid
      AND dcs.dcdate <= p_todate AND ss.refstatusid NOT IN (1, 5);
$$;

-- The stock value report of a period (DcManager.RefreshStockValue): for each item and branch with challan lines,
-- the quantity at the period's start, what came in and went out in it, the quantity at its end, the average
-- inward price as of its end (fn_getavgstockvalue) and the end quantity's value, into galmeliotransact_stockvaluereport.
-- A refresh replaces the period's rows.
CREATE OR REPLACE PROCEDURE sp_refreshstockvalue(p_fromdate timestamp, p_todate timestamp)
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM galmeliotransact_stockvaluereport WHERE fromdate = p_fromdate AND todate = p_todate;
    INSERT INTO galmeliotransact_stockvaluereport (itemid, branchid, fromdate, todate, openingqty, inwardqty, outwardqty, closingqty, avgvalue, closingvalue, createddate)
    SELECT m.itemid, m.branchid, p_fromdate, p_todate, m.openingqty, m.inwardqty, m.outwardqty,
           m.openingqty + m.inwardqty - m.outwardqty,
           fn_getavgstockvalue(m.itemid, 1, m.branchid, p_todate + interval '1 day' - interval '1 second'),
           (m.openingqty + m.inwardqty - m.outwardqty) * fn_getavgstockvalue(m.itemid, 1, m.branchid, p_todate + interval '1 day' - interval '1 second'),
           now()
    FROM (
        SELECT dci.itemid, CASE WHEN dcs.dctypeid = 1 THEN dcs.shiptoaddressid ELSE dcs.shipfromaddressid END AS branchid,
               COALESCE(SUM(CASE WHEN dcs.dcdate < p_fromdate THEN COALESCE(dci.in_deliveredqty, 0) - COALESCE(dci.out_deliveredqty, 0) END), 0) AS openingqty,
               COALESCE(SUM(CASE WHEN dcs.dcdate >= p_fromdate THEN COALESCE(dci.in_deliveredqty, 0) END), 0) AS inwardqty,
               COALESCE(SUM(CASE WHEN dcs.dcdate >= p_fromdate THEN COALESCE(dci.out_deliveredqty, 0) END), 0) AS outwardqty
        FROM galmeliotransact_dcitems dci
        INNER JOIN galmeliotransact_dcs dcs ON dcs.dcid = dci.dcid
        INNER JOIN unibase_stages st ON st.stageid = dcs.stageid
        INNER JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
        WHERE dcs.dctypeid IN (1, 2) AND ss.refstatusid NOT IN (1, 5) AND dcs.dcdate < p_todate + interval '1 day'
        GROUP BY 1, 2
    ) m;
END;
$$;

-- The lines of an item reconciliation (ItemReconciliationPostActionProvider, after the reconciliation is saved): each stock
-- item of the line of business (products of the LOB, inventory type 1) that has no line in it yet gets one with the quantity
-- available at the branch as the items' availability counts it (delivered inward less outward on the branch's challans of
-- types 1/2, damaged of the claim types 3/4, challans in a draft or void stage not counted), its latest purchase price in
-- the LOB's price lists (as ItemReconciliationPre prices a line), nothing counted yet and not reconciled.
CREATE OR REPLACE PROCEDURE sp_insertitemsrecsdetails(p_branchid bigint, p_itemrecid bigint, p_lobid bigint)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO galmeliotransact_itemsrecsdetails (itemrecid, itemid, avalqty, avaldmgqty, phylqty, phydmgqty, missingqty, missingdmgqty, price, isreconcil, tenantid, createddate, statusid)
    SELECT p_itemrecid, it.itemid, COALESCE(q.avalqty, 0), COALESCE(q.avaldmgqty, 0),
           0, 0, 0, 0,
           COALESCE((SELECT pv.purchaseprice FROM galmeliotransact_pricevalues pv
                     INNER JOIN galmeliotransact_pricelists pl ON pl.pricelistid = pv.pricelistid
                     WHERE pv.itemid = it.itemid AND pl.lobid = p_lobid
                     ORDER BY pl.pricelistdate DESC NULLS LAST, pv.pricevalueid DESC LIMIT 1), 0),
           false, rec.tenantid, now(), 1
    FROM galmeliotransact_items it
    INNER JOIN galmeliotransact_products pd ON pd.productid = it.productid
    INNER JOIN galmeliotransact_itemsrecs rec ON rec.itemrecid = p_itemrecid
    CROSS JOIN LATERAL (SELECT SUM(COALESCE(dci.in_deliveredqty, 0) - COALESCE(dci.out_deliveredqty, 0)) FILTER (WHERE dcs.dctypeid IN (1, 2)) AS avalqty,
                               SUM(COALESCE(dci.in_deliveredqty, 0) - COALESCE(dci.out_deliveredqty, 0)) FILTER (WHERE dcs.dctypeid IN (3, 4)) AS avaldmgqty
                        FROM galmeliotransact_dcitems dci
                        INNER JOIN galmeliotransact_dcs dcs ON dcs.dcid = dci.dcid
                        INNER JOIN unibase_stages st ON st.stageid = dcs.stageid
                        INNER JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
                        WHERE dci.itemid = it.itemid AND dcs.shipbranchid = p_branchid AND ss.refstatusid NOT IN (1, 5)) q
    WHERE pd.lobid = p_lobid AND pd.inventorytypeid = 1 AND COALESCE(it.statusid, 1) = 1
      AND NOT EXISTS (SELECT 1 FROM galmeliotransact_itemsrecsdetails d WHERE d.itemrecid = p_itemrecid AND d.itemid = it.itemid);
END;
$$;

-- vw_galmeliopaybacks_coupongenerationinfo: a coupon generation with its request, stage and creator, as 031's CouponGeneration Info
-- reads it; the serial scans (GenerateMasterCodeScanControl, FiveStepScanControl) read the coupons received of a serial's generation.
CREATE OR REPLACE VIEW vw_galmeliopaybacks_coupongenerationinfo AS
    SELECT g.coupongenerationid, g.generationno, g.generatedquantity, g.quantityreceived, g.seriesid, g.couponrequestid, r.requestno, g.description,
        st.colorcode AS stagecolorcode, g.stageid, st.shortcode, st.stagename, g.versionguid, u.username AS createdbyname, g.createdby, g.lastupdatedby,
        g.lastupdateddate, g.createddate, g.tenantid, g.statusid, r.itemid, g.installedappid
    FROM galmeliopaybacks_coupongenerations g
    LEFT JOIN unibase_stages st ON st.stageid = g.stageid
    LEFT JOIN galmeliopaybacks_couponrequests r ON r.couponrequestid = g.couponrequestid
    LEFT JOIN unibasecmn_users u ON u.userid = g.createdby;

-- vw_galmeliotransact_dcitemsinfo: the lines of a challan with its type and order, as 009's OrderManager (the order items of a
-- challan, GetOrderItemsByDcIdAsync) and 026's DcItemSummary read it; the quantities of a challan in a void stage (refstatusid 5)
-- are 0, as the DcItem Info's own query gives them.
CREATE OR REPLACE VIEW vw_galmeliotransact_dcitemsinfo AS
    SELECT dci.dcitemid, dci.dcid, dci.orderitemid, dci.parentid, dcs.orderid, dcs.dctypeid,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.in_quantity ELSE 0 END AS in_quantity,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.in_deliveredqty ELSE 0 END AS in_deliveredqty,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.in_damagedqty ELSE 0 END AS in_damagedqty,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.out_quantity ELSE 0 END AS out_quantity,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.out_deliveredqty ELSE 0 END AS out_deliveredqty,
        CASE WHEN ss.refstatusid NOT IN (5) THEN dci.out_damagedqty ELSE 0 END AS out_damagedqty
    FROM galmeliotransact_dcitems dci
    INNER JOIN galmeliotransact_dcs dcs ON dcs.dcid = dci.dcid
    INNER JOIN unibase_stages st ON st.stageid = dcs.stageid
    INNER JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid;
