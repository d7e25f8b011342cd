-- Communications (016): platform tables and columns its providers write, after the tables they extend (032).
CREATE TABLE IF NOT EXISTS unibasecmn_roles (
    roleid bigserial PRIMARY KEY, rolename varchar(200), themeid bigint, layoutid bigint, displaymodeid bigint, detailsviewid bigint, backgroundimageid bigint,
    tenantid bigint, statusid int DEFAULT 1);
ALTER TABLE unibasecmn_userroles ADD COLUMN IF NOT EXISTS issysgenerated boolean DEFAULT false;
