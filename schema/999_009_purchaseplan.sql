-- 009 purchase plans (a purchase plan is an estimate): the procedures the plan's refresh jobs run.
-- The branches of a plan: its branch list (ids split on '|' and ','), or every branch when it names none ("0" or empty).
CREATE OR REPLACE FUNCTION fn_purchaseplan_branches(p_branchids text) RETURNS bigint[]
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN coalesce(p_branchids, '') IN ('', '0') THEN (SELECT coalesce(array_agg(branchid), '{}') FROM galmeliocrm_branches)
                ELSE (SELECT coalesce(array_agg(b::bigint), '{}') FROM unnest(regexp_split_to_array(p_branchids, '[|,]')) b WHERE b ~ '^[0-9]+$') END;
$$;

-- The inverse of the standard normal distribution (the rational approximation OrderManager.Inverse uses); 0 where it has no value.
CREATE OR REPLACE FUNCTION fn_purchaseplan_inverse(p double precision) RETURNS double precision
LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    a double precision[] := ARRAY[-3.969683028665376e+01, 2.209460984245205e+02, -2.759285104469687e+02, 1.383577518672690e+02, -3.066479806614716e+01, 2.506628277459239e+00];
    b double precision[] := ARRAY[-5.447609879822406e+01, 1.615858368580409e+02, -1.556989798598866e+02, 6.680131188771972e+01, -1.328068155288572e+01];
    c double precision[] := ARRAY[-7.784894002430293e-03, -3.223964580411365e-01, -2.400758277161838e+00, -2.549732539343734e+00, 4.374664141464968e+00, 2.938163982698783e+00];
    d double precision[] := ARRAY[7.784695709041462e-03, 3.224671290700398e-01, 2.445134137142996e+00, 3.754408661907416e+00];
    q double precision; r double precision;
BEGIN
    IF p <= 0 OR p >= 1 THEN RETURN 0; END IF;
    IF p < 0.02425 THEN
        q := sqrt(-2 * ln(p));
        RETURN (((((c[1] * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) * q + c[6]) / ((((d[1] * q + d[2]) * q + d[3]) * q + d[4]) * q + 1);
    ELSIF p > 1 - 0.02425 THEN
        q := sqrt(-2 * ln(1 - p));
        RETURN -(((((c[1] * q + c[2]) * q + c[3]) * q + c[4]) * q + c[5]) * q + c[6]) / ((((d[1] * q + d[2]) * q + d[3]) * q + d[4]) * q + 1);
    END IF;
    q := p - 0.5; r := q * q;
    RETURN (((((a[1] * r + a[2]) * r + a[3]) * r + a[4]) * r + a[5]) * r + a[6]) * q / (((((b[1] * r + b[2]) * r + b[3]) * r + b[4]) * r + b[5]) * r + 1);
END $$;

-- sp_purchaseplan_predict: the plan's lines anew (galmeliotransact_purchaseplanitems), one a purchasable item of its line of business, as
-- PurchasePlanPredictAsync computes them in quantities: stock (challans in less out at the plan's branches), open purchase (inward) and sales
-- (outward) order quantities not yet delivered, the item's minimum and reorder quantities at the plan's branch, and the quantity to order:
-- the reorder quantity when stock and orders fall below the minimum, plus what the open sales orders lack.
CREATE OR REPLACE PROCEDURE sp_purchaseplan_predict(p_estimateid bigint, p_userid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    e record;
    v_branches bigint[];
BEGIN
    SELECT * INTO e FROM galmeliotransact_estimates WHERE estimateid = p_estimateid;
    IF NOT FOUND THEN RAISE EXCEPTION 'Purchase Plan % not found', p_estimateid; END IF;
    v_branches := fn_purchaseplan_branches(e.branchids);
    DELETE FROM galmeliotransact_purchaseplanitems WHERE estimateid = p_estimateid;
    INSERT INTO galmeliotransact_purchaseplanitems (estimateid, loadtypeid, orderitemid, itemid, itemname, sku, packsize, packcount, productid, unitname,
        inwardorderpacks, outwardorderpacks, packs, suggestedpacks, suggestedquantity, minpacks, reorderpacks, avgpacks, minqty, reorderqty, avgqty,
        leadtime, sdleadtime, servicelevel, total_inwardquantity, total_outwardquantity, ismanualentry, availablequantity, availablepacks, unitprice, branchid,
        purchaseprice, confirmedqty, confirmedpacks, confirmedpieces, confirmedunitprice, confirmeddiscountamount, confirmeddiscountvalue, confirmeddiscountpercent,
        taxgroupid, taxtotal, discountamount, rowgrossamount, rowdiscount, rowaccessableamount, isselectall, isconfirmed, availablepieces,
        createdby, createddate, lastupdatedby, lastupdateddate, tenantid, versionguid, statusid, ownerid, sourceid, installedappid)
    SELECT p_estimateid, CASE WHEN o.qty > 0 OR o.inward > 0 THEN 1 ELSE 2 END, 0, o.itemid, o.itemname, o.sku, o.packsize, o.packcount, o.productid, o.unitname,
        o.inward, o.outward, o.qty, o.qty, o.qty, o.minqty, o.roq, o.avg, o.minqty, o.roq, o.avg,
        o.leadtime, o.sdleadtime, o.servicelevel, o.inward, o.outward, o.ismanualentry, o.avail, o.avail, 0, e.billingaddressid,
        0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, false, false, 0,
        p_userid, now(), p_userid, now(), e.tenantid, gen_random_uuid()::text, 1, 0, 0, 0
    FROM (
        SELECT s.*, CASE
                   WHEN s.cur_order <= s.outward AND s.avail + s.inward < s.outward THEN s.outward - (s.avail + s.inward) + s.roq
                   WHEN s.cur_order = 0 AND s.minqty = 0 AND s.roq > 0 AND s.outward = s.avail + s.inward THEN s.roq
                   ELSE s.cur_order END AS qty
        FROM (
            SELECT t.*, CASE WHEN t.avail + t.inward - t.outward < t.minqty THEN t.roq ELSE 0 END AS cur_order
            FROM (
                SELECT itm.itemid, itm.itemname, itm.sku, itm.packsize, itm.packcount, p.productid, u.unitname,
                    coalesce(oq.inward, 0) AS inward, coalesce(oq.outward, 0) AS outward,
                    coalesce((SELECT sum(CASE WHEN dc.dctypeid = 1 AND dc.shiptoaddressid = ANY (v_branches) THEN di.in_deliveredqty
                                              WHEN dc.dctypeid = 2 AND dc.shipfromaddressid = ANY (v_branches) THEN -di.out_deliveredqty ELSE 0 END)
                              FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs dc ON dc.dcid = di.dcid
                              WHERE di.itemid = itm.itemid AND dc.dcstatusid IN (2, 3, 4) AND dc.dcdate <= now()), 0) AS avail,
                    coalesce(ib.minqty, 0) AS minqty, coalesce(ib.roq, 0) AS roq, coalesce(ib.avg, 0) AS avg, coalesce(ib.ismanualentry, false) AS ismanualentry,
                    coalesce(ia.leadtime, 0) AS leadtime, coalesce(ia.sdleadtime, 0) AS sdleadtime, coalesce(ia.servicelevel, 0) AS servicelevel
                FROM galmeliotransact_products p
                JOIN galmeliotransact_items itm ON itm.productid = p.productid
                LEFT JOIN galmeliotransact_unitofmeasurement u ON u.unitid = p.unitid
                CROSS JOIN LATERAL (SELECT sum(oi.quantity - oi.dcqty) FILTER (WHERE ord.ordertypeid = 2) AS inward, sum(oi.quantity - oi.dcqty) FILTER (WHERE ord.ordertypeid = 1) AS outward
                    FROM galmeliotransact_orderitems oi JOIN galmeliotransact_orders ord ON ord.orderid = oi.orderid
                    JOIN unibase_stages st ON st.stageid = ord.stageid JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
                    WHERE oi.itemid = itm.itemid AND ord.orderdate < now() AND ord.branchid = ANY (v_branches)
                      AND ss.refstatusid IN (3, 5) AND oi.orderitemstatusid IN (1, 2, 3)) oq
                LEFT JOIN LATERAL (SELECT * FROM galmeliotransact_itembranches b WHERE b.itemid = itm.itemid AND b.branchid = e.billingaddressid ORDER BY b.itembranchid DESC LIMIT 1) ib ON true
                LEFT JOIN LATERAL (SELECT * FROM galmeliotransact_itemalias a WHERE a.itemid = itm.itemid AND a.contactid = e.organizationid ORDER BY a.itemaliasid DESC LIMIT 1) ia ON true
                WHERE p.lobid = e.lobid AND itm.statusid = 1 AND itm.purchasable = true) t) s) o;
END $$;

-- sp_purchaseplan_resetmoq: the minimum and reorder quantities of the plan's line of business's active IFB items at the plan's branch
-- (galmeliotransact_itembranches; a row entered by hand is kept), as ResetMOQsAsync computes them from the last six months' outward
-- challan quantities of completed or closed orders at the plan's branches: safety stock = inverse normal of the service level times
-- sqrt(lead time x deviation^2 + average^2 x lead-time deviation^2) (times in months: days / 30), minimum = safety stock, reorder =
-- lead time x average + safety stock; then the plan is predicted again.
CREATE OR REPLACE PROCEDURE sp_purchaseplan_resetmoq(p_estimateid bigint, p_userid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    e record; it record;
    v_branches bigint[];
    v_months numeric[]; v_avg numeric; v_sd numeric; v_lt numeric; v_sdlt numeric; v_sl numeric; v_x numeric; v_ss numeric; v_roq numeric;
BEGIN
    SELECT * INTO e FROM galmeliotransact_estimates WHERE estimateid = p_estimateid;
    IF NOT FOUND THEN RAISE EXCEPTION 'Purchase Plan % not found', p_estimateid; END IF;
    v_branches := fn_purchaseplan_branches(e.branchids);
    FOR it IN SELECT itm.itemid, ia.leadtime, ia.sdleadtime, ia.servicelevel
              FROM galmeliotransact_items itm JOIN galmeliotransact_products p ON p.productid = itm.productid
              LEFT JOIN LATERAL (SELECT * FROM galmeliotransact_itemalias a WHERE a.itemid = itm.itemid AND a.contactid = e.organizationid ORDER BY a.itemaliasid DESC LIMIT 1) ia ON true
              WHERE p.lobid = e.lobid AND itm.statusid = 1 AND itm.isifb = true
                AND NOT EXISTS (SELECT 1 FROM galmeliotransact_itembranches b WHERE b.itemid = itm.itemid AND b.branchid = e.billingaddressid AND b.ismanualentry)
    LOOP
        SELECT array_agg(q) INTO v_months FROM (
            SELECT sum(di.out_deliveredqty) AS q
            FROM galmeliotransact_dcs dc JOIN galmeliotransact_dcitems di ON di.dcid = dc.dcid
            JOIN galmeliotransact_orders ord ON ord.orderid = dc.orderid
            JOIN unibase_stages st ON st.stageid = dc.stageid JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
            WHERE di.itemid = it.itemid AND dc.dctypeid = 2 AND ss.refstatusid IN (6) AND dc.dcdate BETWEEN now() - interval '6 months' AND now()
              AND (cardinality(v_branches) = 0 OR ord.branchid = ANY (v_branches))
            GROUP BY to_char(dc.dcdate, 'mm')) m;
        v_months := coalesce(v_months, '{}');
        WHILE cardinality(v_months) < 6 LOOP v_months := v_months || 0::numeric; END LOOP;
        SELECT avg(m), coalesce(stddev_samp(m), 0) INTO v_avg, v_sd FROM unnest(v_months) m;
        v_lt := round(coalesce(it.leadtime, 0) / 30, 2);
        v_sdlt := round(coalesce(it.sdleadtime, 0) / 30, 2);
        v_sl := round(coalesce(it.servicelevel, 0) / 100, 2);
        v_x := v_lt * v_sd * v_sd + v_avg * v_avg * v_sdlt * v_sdlt;
        IF v_x <> 0 THEN v_x := sqrt(v_x); END IF;
        v_ss := round(v_x * fn_purchaseplan_inverse(v_sl::double precision)::numeric, 0);
        v_roq := v_lt * v_avg + v_ss;
        IF v_roq < round(v_roq, 0) THEN v_roq := v_roq + 1; END IF;
        UPDATE galmeliotransact_itembranches SET avg = round(v_avg, 0), minqty = v_ss, roq = round(v_roq, 0), locationids = '', ismanualentry = false,
            lastupdatedby = p_userid, lastupdateddate = now()
        WHERE itemid = it.itemid AND branchid = e.billingaddressid;
        IF NOT FOUND THEN
            INSERT INTO galmeliotransact_itembranches (itemid, branchid, avg, minqty, roq, locationids, ismanualentry, createdby, createddate, tenantid, statusid)
            VALUES (it.itemid, e.billingaddressid, round(v_avg, 0), v_ss, round(v_roq, 0), '', false, p_userid, now(), e.tenantid, 0);
        END IF;
    END LOOP;
    CALL sp_purchaseplan_predict(p_estimateid, p_userid);
END $$;

-- sp_purchaseplan_calculations: for each item of the plan (p_itemid, or every line of it when 0) and each of the plan's branches, the
-- figures its lines rest on, kept as JSON in galmeliotransact_purchaseplancalculations (which the calculations reads give back):
-- stock, open inward and outward order quantities, minimum, reorder and average quantities of that branch.
CREATE OR REPLACE PROCEDURE sp_purchaseplan_calculations(p_estimateid bigint, p_userid bigint, p_itemid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    e record;
BEGIN
    SELECT * INTO e FROM galmeliotransact_estimates WHERE estimateid = p_estimateid;
    IF NOT FOUND THEN RAISE EXCEPTION 'Purchase Plan % not found', p_estimateid; END IF;
    DELETE FROM galmeliotransact_purchaseplancalculations WHERE estimateid = p_estimateid AND (p_itemid = 0 OR itemid = p_itemid);
    INSERT INTO galmeliotransact_purchaseplancalculations (estimateid, itemid, tenant_id, branch_id, itemname, sku, calculations, createdby, createddate, tenantid, statusid)
    SELECT p_estimateid, pi.itemid, e.tenantid, b.branchid, pi.itemname, pi.sku,
        json_build_object('BranchId', b.branchid,
            'AvailableQty', coalesce((SELECT sum(CASE WHEN dc.dctypeid = 1 AND dc.shiptoaddressid = b.branchid THEN di.in_deliveredqty
                                                      WHEN dc.dctypeid = 2 AND dc.shipfromaddressid = b.branchid THEN -di.out_deliveredqty ELSE 0 END)
                                      FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs dc ON dc.dcid = di.dcid
                                      WHERE di.itemid = pi.itemid AND dc.dcstatusid IN (2, 3, 4) AND dc.dcdate <= now()), 0),
            'InwardOrderQty', coalesce(oq.inward, 0), 'OutwardOrderQty', coalesce(oq.outward, 0),
            'MinQty', coalesce(ib.minqty, 0), 'ReorderQty', coalesce(ib.roq, 0), 'AvgQty', coalesce(ib.avg, 0), 'IsManualEntry', coalesce(ib.ismanualentry, false))::text,
        p_userid, now(), e.tenantid, 1
    FROM (SELECT DISTINCT ON (itemid) itemid, itemname, sku FROM galmeliotransact_purchaseplanitems WHERE estimateid = p_estimateid AND (p_itemid = 0 OR itemid = p_itemid) ORDER BY itemid) pi
    CROSS JOIN unnest(fn_purchaseplan_branches(e.branchids)) AS b(branchid)
    CROSS JOIN LATERAL (SELECT sum(oi.quantity - oi.dcqty) FILTER (WHERE ord.ordertypeid = 2) AS inward, sum(oi.quantity - oi.dcqty) FILTER (WHERE ord.ordertypeid = 1) AS outward
        FROM galmeliotransact_orderitems oi JOIN galmeliotransact_orders ord ON ord.orderid = oi.orderid
        JOIN unibase_stages st ON st.stageid = ord.stageid JOIN unibase_stagestatus ss ON ss.stagestatusid = st.stagestatusid
        WHERE oi.itemid = pi.itemid AND ord.branchid = b.branchid AND ss.refstatusid IN (3, 5) AND oi.orderitemstatusid IN (1, 2, 3)) oq
    LEFT JOIN LATERAL (SELECT * FROM galmeliotransact_itembranches x WHERE x.itemid = pi.itemid AND x.branchid = b.branchid ORDER BY x.itembranchid DESC LIMIT 1) ib ON true;
END $$;
