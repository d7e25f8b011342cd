-- Project management (006): the functions its queries call and the task view.
-- A number of minutes as hours:minutes:seconds.
CREATE OR REPLACE FUNCTION MinutesToDuration(minutes numeric) RETURNS varchar AS $$
    SELECT CASE WHEN minutes < 0 THEN '-' ELSE '' END
        || lpad((floor(abs(minutes) * 60)::bigint / 3600)::text, 2, '0') || ':'
        || lpad(((floor(abs(minutes) * 60)::bigint % 3600) / 60)::text, 2, '0') || ':'
        || lpad((floor(abs(minutes) * 60)::bigint % 60)::text, 2, '0');
$$ LANGUAGE sql IMMUTABLE;
-- The time from one moment to another as hours:minutes:seconds (hours may pass 24).
CREATE OR REPLACE FUNCTION getdatediff(fromdate timestamp, todate timestamp) RETURNS varchar AS $$
    SELECT MinutesToDuration(extract(epoch FROM (todate - fromdate)) / 60);
$$ LANGUAGE sql IMMUTABLE;
-- A project task with its stage, stage kind, project, milestone, task group, series and people (Infos.Task's query).
CREATE OR REPLACE VIEW vw_galmeliocommunications_taskinfo AS
SELECT unibase_stages.stagename, unibase_stages.stageid, unibase_stages.stagestatusid, unibase_stagestatus.refstatusid, t.duedate, t.fromuserid, t.tasktypeid,
    t.subject, t.assignedto, t.body, t.taskstatusid, t.tasktype, t.ruleactionid, t.refid, t.refguid, t.startdate, t.accesstypeid, t.versionguid, t.createddate,
    t.createdby, t.lastupdateddate, t.lastupdatedby, t.latid, t.lngid, t.sourceid, t.ownerid, t.remoteid, t.tenantid, t.statusid, t.stageupdateddate,
    fromuser.username AS fromusername, assignee.contactname AS assigneduser, t.points, t.code, t.alerttime, unibase_stages.shortcode, unibase_stages.colorcode,
    t.seriesid, unibase_series.seriesname, t.priorityid, t.taskid, galmeliopm_tasks.taskgroupid, galmeliopm_taskgroup.taskgroupname, t.stricttask,
    t.dependencytype, galmeliopm_tasks.projectid, galmeliopm_projects.projectname, galmeliopm_tasks.milestoneid, galmeliopm_milestones.milestonename,
    galmeliopm_projects.installedappid, t.taskid AS pk_id, t.actualstartdate,
    CASE WHEN t.startdate IS NOT NULL AND t.duedate IS NOT NULL THEN getdatediff(t.startdate, t.duedate) ELSE t.alerttime::varchar END AS totalduration,
    CASE WHEN t.actualstartdate IS NOT NULL AND t.actualenddate IS NOT NULL THEN getdatediff(t.actualstartdate, t.actualenddate) ELSE '00:00:00'::varchar END AS actual_duration,
    t.isreopened, t.duration, createdby.username AS createdbyname, t.reason, t.istaskpause, t.timerstoppeddate, t.actualenddate
FROM unibasecommunications_tasks t
    INNER JOIN galmeliopm_tasks ON t.taskid = galmeliopm_tasks.pmtaskid
    INNER JOIN unibasecmn_users createdby ON t.createdby = createdby.userid
    LEFT JOIN galmeliopm_milestones ON galmeliopm_milestones.milestoneid = galmeliopm_tasks.milestoneid
    LEFT JOIN galmeliopm_taskgroup ON galmeliopm_taskgroup.taskgroupid = galmeliopm_tasks.taskgroupid
    LEFT JOIN galmeliopm_projects ON galmeliopm_projects.projectid = galmeliopm_tasks.projectid
    LEFT JOIN unibase_series ON t.seriesid = unibase_series.seriesid
    LEFT JOIN galmeliocrm_contacts assignee ON t.assignedto = assignee.contactid
    LEFT JOIN unibase_stages ON t.stageid = unibase_stages.stageid
    INNER JOIN unibase_stagestatus ON unibase_stagestatus.stagestatusid = unibase_stages.stagestatusid
    LEFT JOIN unibasecmn_users fromuser ON t.fromuserid = fromuser.userid;
