-- Paybacks (031): procedures the scheme manager calls.

-- Sp_Coupon_GenerateCoupons(v_refid): GenerateCouponsAsync keeps each coupon's INSERT in
-- galmeliopaybacks_coupons_temp under the generation's stock reference (refid); this runs them, then
-- clears them.
CREATE OR REPLACE PROCEDURE sp_coupon_generatecoupons(v_refid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    t record;
BEGIN
    FOR t IN SELECT couponstempid, description FROM galmeliopaybacks_coupons_temp WHERE refid = v_refid ORDER BY couponstempid
    LOOP
        EXECUTE t.description;
        DELETE FROM galmeliopaybacks_coupons_temp WHERE couponstempid = t.couponstempid;
    END LOOP;
END $$;

-- sp_refreshcoupondata (its task "Delivered Serial Nos"): a coupon whose serial number (refid1, the stock
-- row) has gone out on a delivery challan takes the stock's current holder (ref2/refid2) and, while it is
-- still a draft (stage 0) or In-Active, the UnRedeemed stage of its app; the active coupons follow.
CREATE OR REPLACE PROCEDURE sp_refreshcoupondata(defaultparam text)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE galmeliopaybacks_coupons c
    SET ref2 = s.currentparentname, refid2 = s.currentparentid,
        stageid = CASE WHEN COALESCE(c.stageid, 0) = 0 OR EXISTS (SELECT 1 FROM unibase_stages cs WHERE cs.stageid = c.stageid AND cs.stagename = 'In-Active')
                       THEN COALESCE((SELECT u.stageid FROM unibase_stages u WHERE u.installedappid = c.installedappid AND u.stagename = 'UnRedeemed' ORDER BY u.stageid LIMIT 1), c.stageid)
                       ELSE c.stageid END,
        lastupdateddate = now()
    FROM galmeliotransact_stocks s
    WHERE s.stockid = c.refid1 AND COALESCE(s.outwarddcitemid, 0) <> 0;
    UPDATE galmeliopaybacks_coupons_active a
    SET ref2 = c.ref2, refid2 = c.refid2, stageid = c.stageid, lastupdateddate = now()
    FROM galmeliopaybacks_coupons c
    WHERE c.couponid = a.couponid AND (a.refid2 IS DISTINCT FROM c.refid2 OR a.stageid IS DISTINCT FROM c.stageid);
END $$;

-- Sp_Coupon_GenerateSerialNos: the serial numbers a coupon generation without GRN makes for its item
-- (021's GenerateSerialNosWithoutDcAsync, series type 3): v_count inward stock rows of the item under the
-- generation (v_refid), each serial number the series format followed by the next running number of that
-- format, in the branch's warehouse, at the given stage, stock type and status.
CREATE OR REPLACE PROCEDURE sp_coupon_generateserialnos(v_userid bigint, v_itemid bigint, v_count integer, v_seriesformat text, v_branchid text,
    v_stageid bigint, v_stocktypeid integer, v_stockstatusid integer, v_itemname text, v_sku text, v_refid bigint, v_installedappid bigint, v_partitionid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    v_next bigint;
BEGIN
    SELECT COUNT(*) INTO v_next FROM galmeliotransact_stocks WHERE serialno LIKE COALESCE(v_seriesformat, '') || '%';
    INSERT INTO galmeliotransact_stocks (serialno, itemid, itemname, sku, stocktypeid, stockstatusid, stageid, quantity, packs, currentwarehouseid,
        currentinchargeid, refid, partitionid, plantregisterdate, createdby, createddate, statusid)
    SELECT COALESCE(v_seriesformat, '') || lpad((v_next + n)::text, 6, '0'), v_itemid, v_itemname, v_sku, v_stocktypeid, v_stockstatusid, v_stageid, 1, 1,
        COALESCE(NULLIF(v_branchid, '')::bigint, 0), v_userid, v_refid, v_partitionid, now(), v_userid, now(), 1
    FROM generate_series(1, v_count) AS n;
END $$;
