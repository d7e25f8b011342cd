-- 008 Subscriptions: the template columns its managers read
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateproviderid bigint DEFAULT 0;
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS installedappid bigint DEFAULT 0;
