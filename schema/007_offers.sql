-- 007 Offers: the wallet payout settings its payout pre-action checks a redeem value against (newest row first).
CREATE TABLE IF NOT EXISTS galmeliotransact_walletpayoutsettings (
    walletpayoutsettingid bigserial PRIMARY KEY, maxpayout numeric(18,2),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
