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
