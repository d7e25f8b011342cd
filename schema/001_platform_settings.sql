-- Settings of the platform stand-in: per tenant (userid 0 or null) or per user; AppIdentity.GetSetting reads them.
CREATE TABLE IF NOT EXISTS unibase_settings (
    settingid bigserial PRIMARY KEY, tenantid bigint NOT NULL, userid bigint, settingname varchar(100) NOT NULL, settingvalue text);
