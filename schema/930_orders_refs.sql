-- Orders (009): columns its manager names on tables other parts create (run after them).
ALTER TABLE unibase_apppermissions ADD COLUMN IF NOT EXISTS systemname varchar(200);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS parentrefguid varchar(50);
