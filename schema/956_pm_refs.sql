-- Project management (006): the task columns its jobs write (order, timer, pause, surveillance references).
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS indexid int;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS timer varchar(50);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS istaskpause boolean DEFAULT false;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS pausedate timestamp;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS timerstoppeddate timestamp;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS percentage int;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS isoverdue boolean DEFAULT false;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS refno1 varchar(500);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS refno2 varchar(200);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS refno3 varchar(200);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS imagepath1 varchar(1000);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS imagepath2 varchar(1000);
-- A task's duration is minutes (decimal Duration of the task's Entity, Info and Request), summed by the task summary.
ALTER TABLE unibasecommunications_tasks ALTER COLUMN duration TYPE numeric USING nullif(duration, '')::numeric;
