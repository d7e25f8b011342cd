-- Project management (006): the tables its jobs read and write.
CREATE TABLE IF NOT EXISTS galmeliocommunications_checklist (
    checklistid bigserial PRIMARY KEY, taskid bigint, checklistname varchar(500), ischecked boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_taskdependents (
    dependentid bigserial PRIMARY KEY, taskid bigint, dependenttaskid bigint, dependencytype varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_projectteams (
    projectteamid bigserial PRIMARY KEY, projectid bigint, projectteamname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopm_milestones (
    milestoneid bigserial PRIMARY KEY, projectid bigint, milestonename varchar(200), startdate timestamp, enddate timestamp, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS serieskeyid int;
-- User stories: a story's documentation entries, and the tasks of a story (UserStoryTemplateActionProvider copies a template story's).
CREATE TABLE IF NOT EXISTS galmeliopm_documentation (
    documentationid bigserial PRIMARY KEY, userstoryid bigint, heading varchar(500), summary text, documentationindex int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
