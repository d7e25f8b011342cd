-- 007 Offers: the platform's users table under the older name the wallet creation provider writes to.
CREATE OR REPLACE VIEW unibasecommon_users AS SELECT * FROM unibasecmn_users;
