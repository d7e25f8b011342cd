-- 016 Galmelio.Communications TaskManager: the TaskEntity columns of unibasecommunications_tasks (016_communications.sql) and the
-- priorities the Task Info joins.
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS acceptedby bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS accepteddate timestamp;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS closeddate timestamp;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS taskurl varchar(1000);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS workflowid int;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS ruleid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS parenttaskid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS maxrestime timestamp;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS assignedroles varchar(500);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS assignedusers varchar(500);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS rejectstageid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS approvestageid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS delaytime int;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS reasonid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS remarks text;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS followers varchar(500);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS actualduration numeric(18,4);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS approvalformid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS approvalformpkid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS rejectformid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS rejectformpkid bigint;
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS confirmkeytext varchar(200);
ALTER TABLE unibasecommunications_tasks ADD COLUMN IF NOT EXISTS rejectkeytext varchar(200);
CREATE TABLE IF NOT EXISTS galmeliocrm_taskpriorities (taskpriorityid bigserial PRIMARY KEY);
ALTER TABLE galmeliocrm_taskpriorities ADD COLUMN IF NOT EXISTS priorityname varchar(100);
