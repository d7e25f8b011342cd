-- 008 Subscriptions: the template columns its managers read
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateproviderid bigint DEFAULT 0;
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS installedappid bigint DEFAULT 0;
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateprovidername varchar(200);
CREATE TABLE IF NOT EXISTS unibasecmn_userotps (otpid bigserial PRIMARY KEY, encrytedotp text, otpvalidatedate timestamp, createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid uuid, statusid int DEFAULT 1);
