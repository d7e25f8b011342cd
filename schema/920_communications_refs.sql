-- Communications (016): platform tables and columns its providers write, after the tables they extend (032).
CREATE TABLE IF NOT EXISTS unibasecmn_roles (
    roleid bigserial PRIMARY KEY, rolename varchar(200), themeid bigint, layoutid bigint, displaymodeid bigint, detailsviewid bigint, backgroundimageid bigint,
    tenantid bigint, statusid int DEFAULT 1);
ALTER TABLE unibasecmn_userroles ADD COLUMN IF NOT EXISTS issysgenerated boolean DEFAULT false;
-- Communications (016): the audit columns the stand-in's save writes on a role given to a user (GuestsPostActionProvider).
ALTER TABLE unibasecmn_userroles ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE unibasecmn_userroles ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE unibasecmn_userroles ADD COLUMN IF NOT EXISTS versionguid varchar(50);
-- Support (004): the connected tenant's child, lines of business, portals and support settings (HelpPreActionProvider).
ALTER TABLE unibase_connectedtenants ADD COLUMN IF NOT EXISTS childtenantid bigint;
ALTER TABLE unibase_connectedtenants ADD COLUMN IF NOT EXISTS lobs text;
ALTER TABLE unibase_connectedtenants ADD COLUMN IF NOT EXISTS portals text;
ALTER TABLE unibase_connectedtenants ADD COLUMN IF NOT EXISTS supportenabled boolean DEFAULT false;
ALTER TABLE unibase_connectedtenants ADD COLUMN IF NOT EXISTS supportname varchar(200);
ALTER TABLE unibasecmn_users ADD COLUMN IF NOT EXISTS isanonymoususer boolean DEFAULT false;
CREATE TABLE IF NOT EXISTS unibasecmn_usertenants (
    usertenantid bigserial PRIMARY KEY, unibaseid varchar(50), isdefault boolean DEFAULT false, totaltickets int, totalanswered int, pendingtickets int,
    autologin boolean DEFAULT false, createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Communications (016): tag links of a record carry its version guid (MeetingPostActionProvider).
-- Support (004): stage statuses are of an app key (IStageManager.GeStageStatusByAppkeyAsync, UpdateContactPostActionProvider).
ALTER TABLE unibase_stagestatus ADD COLUMN IF NOT EXISTS appkeyid bigint;
