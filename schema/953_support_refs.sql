-- Support (004): columns of platform tables its jobs write (a follower row of a ticket group: its status and version).
ALTER TABLE unibase_followers ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE unibase_followers ADD COLUMN IF NOT EXISTS versionguid varchar(50);
