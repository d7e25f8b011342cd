-- 015 (Transact coupons): the coupon settings (CouponManager.GetCouponSettingAsync; the coupon form reads the numbering setting).
CREATE TABLE IF NOT EXISTS galmeliotransact_couponsettings (
    couponsettingid bigserial PRIMARY KEY, settingname varchar(200), settingvalue varchar(500), lobid bigint, coupontypeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
