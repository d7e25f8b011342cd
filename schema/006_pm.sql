-- Project management (006): the tables its jobs read and write.
CREATE TABLE IF NOT EXISTS galmeliocommunications_checklist (
    checklistid bigserial PRIMARY KEY, taskid bigint, checklistname varchar(500), ischecked boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_taskdependents (
    dependentid bigserial PRIMARY KEY, taskid bigint, dependenttaskid bigint, dependencytype varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_projectteams (
    projectteamid bigserial PRIMARY KEY, projectid bigint, teamname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_milestones (
    milestoneid bigserial PRIMARY KEY, projectid bigint, milestonename varchar(200), startdate timestamp, enddate timestamp, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS serieskeyid int;
-- User stories: a story's documentation entries, and the tasks of a story (UserStoryTemplateActionProvider copies a template story's).
CREATE TABLE IF NOT EXISTS galmeliopm_documentation (
    documentationid bigserial PRIMARY KEY, userstoryid bigint, heading varchar(500), summary text, documentationindex int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliopm_documentation ADD COLUMN IF NOT EXISTS installedappid bigint;
-- A checklist item's ticked state, a dependent's state (UpdateCheckListStatusAsync, UpdateDependentStatusAsync).
ALTER TABLE galmeliocommunications_checklist ADD COLUMN IF NOT EXISTS checkliststatus boolean DEFAULT false;
ALTER TABLE galmeliocommunications_taskdependents ADD COLUMN IF NOT EXISTS dependentstatus boolean DEFAULT false;
-- A project team's name, members (ids and names, pipe-separated) and task groups (pipe-separated ids).
ALTER TABLE galmeliopm_projectteams ADD COLUMN IF NOT EXISTS memberids text;
ALTER TABLE galmeliopm_projectteams ADD COLUMN IF NOT EXISTS memberids_text text;
ALTER TABLE galmeliopm_projectteams ADD COLUMN IF NOT EXISTS taskgroupids text;
-- The project side of a task: one row a task, keyed by the task's id (pmtaskid), given by the code.
CREATE TABLE IF NOT EXISTS galmeliopm_tasks (
    pmtaskid bigint PRIMARY KEY, projectid bigint, taskgroupid bigint, milestoneid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_projectgroups (
    projectgroupid bigserial PRIMARY KEY, projectgroupname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_projects (
    projectid bigserial PRIMARY KEY, projectname varchar(200), managerid bigint, description text, startdate timestamp, enddate timestamp,
    projectgroupid bigint, stageid bigint, seriesid bigint, code varchar(100), installedappid bigint, isenddateundefined boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_taskgroup (
    taskgroupid bigserial PRIMARY KEY, taskgroupname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_teammembers (
    teammemberid bigserial PRIMARY KEY, projectteamid bigint, memberid bigint, latid varchar(50), lngid varchar(50), sourceid varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_taskissues (
    issueid bigserial PRIMARY KEY, taskid bigint, issuename varchar(500), issuesliststatus boolean DEFAULT false, issuelistindex int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A task's work sessions. GetLatestTimerDetailsAsync reads a row by position: its start at 2, its duration (minutes) at 22.
CREATE TABLE IF NOT EXISTS galmeliopm_tasksessionlog (
    sessionid bigserial PRIMARY KEY, taskid bigint, startdate timestamp, enddate timestamp, timer varchar(50),
    issessionpause boolean DEFAULT false, issessionstop boolean DEFAULT false, ismanual boolean DEFAULT false, alerttime varchar(50), refstatusid int, id bigint,
    statusid int DEFAULT 1, createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50),
    latid varchar(50), lngid varchar(50), sourceid varchar(50), deviceid varchar(100), duration numeric(18,4));
CREATE TABLE IF NOT EXISTS galmeliopm_userstories (
    userstoryid bigserial PRIMARY KEY, code varchar(100), parentuserstoryid bigint, templateid bigint, istemplate boolean DEFAULT false, isdefault boolean DEFAULT false,
    stageid bigint, seriesid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A deployment log: a milestone's tasks (all tasks when no milestone) moved from one stage to another up to its date (DeploymentStageChangeActionProvider).
CREATE TABLE IF NOT EXISTS unibasecommunications_deploymentlogs (
    deploymentlogid bigserial PRIMARY KEY, fromstageid bigint, tostageid bigint, milestoneid bigint, date timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A bid on a task: its bidder is the row's creator.
CREATE TABLE IF NOT EXISTS galmeliopm_biddings (
    biddingid bigserial PRIMARY KEY, taskid bigint, startdate timestamp, enddate timestamp, points numeric, stageid bigint, installedappid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Surveillance sites and their persons in charge (SaveSurveillanceTask).
CREATE TABLE IF NOT EXISTS galmeliosm_lakes (
    lakeid bigserial PRIMARY KEY, lakename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliosm_lakeincharges (
    lakeinchargeid bigserial PRIMARY KEY, lakeid bigint, inchargeid bigint, isdefault boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
