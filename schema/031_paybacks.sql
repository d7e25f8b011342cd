-- Paybacks (031): the loyalty wallet SchemeManager reads and writes.
CREATE TABLE IF NOT EXISTS galmeliopaybacks_loyaltypoints (
    loyaltypointid bigserial PRIMARY KEY, contactid bigint, points numeric(18,2), billingdate timestamp, year bigint DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);

-- Coupons (031): the coupon tables the scheme manager and the coupon form providers read and write.
CREATE TABLE IF NOT EXISTS galmeliopaybacks_coupons (
    couponid bigserial PRIMARY KEY, activecouponid bigint, couponname varchar(200), couponno varchar(100), appliedcontactid bigint DEFAULT 0,
    issecondcoupon boolean DEFAULT false, serailnumber varchar(100), itemid bigint, itemname varchar(300),
    refid1 bigint, refid2 bigint, refid3 bigint, refid4 bigint, tagid bigint, ref1 varchar(200), ref2 varchar(200), ref3 varchar(200), ref4 varchar(200),
    consumedpoints numeric(18,2), consumedvalue numeric(18,2), couponpoints numeric(18,2), couponvalue numeric(18,2), isredeemed boolean DEFAULT false,
    redeemedby bigint, isscannedcoupon boolean DEFAULT false, validitydate timestamp, serialno varchar(100), discountcontacttags varchar(500),
    spdiscountcontacttags varchar(500), coupondate timestamp, payoutdate timestamp, planid bigint, planname varchar(200), basevalue numeric(18,2),
    incentivevalue numeric(18,2), luckycouponvalue numeric(18,2), discountvalue numeric(18,2), appliedcountries varchar(500),
    loyaltypoints numeric(18,2), loyaltyscanned boolean DEFAULT false, isloyalty boolean DEFAULT false, stageid bigint,
    coupongenerationid bigint, generationid bigint, voucherid bigint, voucherserieid bigint, securitycode varchar(100), mrp numeric(18,2),
    couponindex bigint, bizloyaltypoints numeric(18,2), retailerpoints numeric(18,2), mechanicpoints numeric(18,2), consumerpoints numeric(18,2),
    custom1 varchar(200), custom2 varchar(200), custom3 varchar(200), custom4 varchar(200), custom5 varchar(200),
    multiql boolean DEFAULT false, multiftc boolean DEFAULT false, multiscratch boolean DEFAULT false,
    couponserialnumberid bigint, couponpackageid bigint, couponuin varchar(100), partitionid bigint, installedappid bigint,
    submissionid bigint DEFAULT 0, lastsyncdate timestamp, scrapdate timestamp, scrappedby bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_coupons_active (
    activecouponid bigserial PRIMARY KEY, couponid bigint, couponname varchar(200), couponno varchar(100), appliedcontactid bigint DEFAULT 0,
    issecondcoupon boolean DEFAULT false, serailnumber varchar(100), itemid bigint, itemname varchar(300),
    refid1 bigint, refid2 bigint, refid3 bigint, refid4 bigint, tagid bigint, ref1 varchar(200), ref2 varchar(200), ref3 varchar(200), ref4 varchar(200),
    consumedpoints numeric(18,2), consumedvalue numeric(18,2), couponpoints numeric(18,2), couponvalue numeric(18,2), isredeemed boolean DEFAULT false,
    redeemedby bigint, isscannedcoupon boolean DEFAULT false, validitydate timestamp, serialno varchar(100), discountcontacttags varchar(500),
    spdiscountcontacttags varchar(500), coupondate timestamp, payoutdate timestamp, planid bigint, planname varchar(200), basevalue numeric(18,2),
    incentivevalue numeric(18,2), luckycouponvalue numeric(18,2), discountvalue numeric(18,2), appliedcountries varchar(500),
    loyaltypoints numeric(18,2), loyaltyscanned boolean DEFAULT false, isloyalty boolean DEFAULT false, stageid bigint,
    couponserialnumberid bigint, analysisstatus__c varchar(100), analysisstatusid__c int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The coupon form's document: its key is the coupon whose number CouponPostActionProvider sets.
CREATE TABLE IF NOT EXISTS galmeliopaybacks_activecoupons (
    couponid bigserial PRIMARY KEY, couponno varchar(100), stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- GenerateCouponsAsync keeps each coupon's INSERT here (description) until Sp_Coupon_GenerateCoupons runs them.
CREATE TABLE IF NOT EXISTS galmeliopaybacks_coupons_temp (
    couponstempid bigserial PRIMARY KEY, refid bigint, refid1 bigint, description text);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_couponrequests (
    couponrequestid bigserial PRIMARY KEY, requestno varchar(100), itemid bigint, stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_coupongenerations (
    coupongenerationid bigserial PRIMARY KEY, generationno varchar(100), couponrequestid bigint, generatedquantity numeric(18,2), quantityreceived bigint,
    seriesid bigint, description varchar(1000), stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_couponschemes (
    couponschemeid bigserial PRIMARY KEY, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_couponplans (
    couponplanid bigserial PRIMARY KEY, planname varchar(200), schemeid bigint, tagid bigint, fromdate timestamp, todate timestamp, itemid bigint,
    couponmaxlimit numeric(18,2), couponexpirydate timestamp, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_couponplanitems (
    planitemid bigserial PRIMARY KEY, couponplanid bigint, itemid bigint, tagid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_couponplancontacts (
    plancontactid bigserial PRIMARY KEY, couponplanid bigint, contactid bigint, tagid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_submissions (
    submissionid bigserial PRIMARY KEY, submissionno varchar(100), submissiontotal numeric(18,2), stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_loyaltyaudits (
    loyaltyauditid bigserial PRIMARY KEY, contactid bigint, contactname varchar(300), stockid bigint, serialno varchar(100), itemid bigint, itemname varchar(300),
    contacttag varchar(200), contacttagid bigint, cityname varchar(200), statename varchar(200), vehiclesegment varchar(200), createdbyname varchar(300),
    bascin varchar(100), sku varchar(100), sapcin varchar(100), gifttedstatus boolean, gifteddate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_loyaltywallettransactions (
    loyaltytransactionid bigserial PRIMARY KEY, contactid bigint, loyaltypointid bigint, points numeric(18,2), couponno varchar(100), couponid bigint,
    stockid bigint, serialno varchar(100), transactiontypeid bigint, itemid bigint, itemname varchar(300), orderid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
