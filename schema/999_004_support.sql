-- Support (004): views, after every table.
-- ellanocmn_users: the older name of the platform's users table, as UpdateEmailPhonePostActionProvider's SQL names it.
CREATE OR REPLACE VIEW ellanocmn_users AS SELECT * FROM unibasecmn_users;
