-- Communications (016) and the platform tables its startup handlers write.
CREATE TABLE IF NOT EXISTS unibase_executedruleactions (
    executeactionid varchar(100) PRIMARY KEY, actiontypename varchar(100), remindercount bigint, tenantid bigint, createddate timestamp);
CREATE TABLE IF NOT EXISTS unibase_reminders (
    reminderid bigserial PRIMARY KEY, executedactionid varchar(100), subject varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasecommunications_tasks (
    taskid bigserial PRIMARY KEY, subject varchar(500), body text, assignedto bigint, fromuserid bigint, tasktypeid int, tasktype varchar(100),
    taskstatusid int, ruleactionid bigint, executedactionid varchar(100), refid varchar(100), refguid varchar(50), startdate timestamp, duedate timestamp,
    actualstartdate timestamp, actualenddate timestamp, accesstypeid int, stageid bigint, stageupdateddate timestamp, points numeric, code varchar(100),
    alerttime varchar(50), seriesid bigint, priorityid bigint, stricttask boolean, dependencytype varchar(50), isreopened boolean, duration varchar(50),
    reason text, latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
