-- CRM (032, 017, 011, 019): the tables the jobs read and write beside the routes' ones (002), with
-- the columns the code names.
CREATE TABLE IF NOT EXISTS galmeliocmn_lobs (
    lobid bigserial PRIMARY KEY, lobname varchar(200), description varchar(500), defaultcontactid bigint, shortcode varchar(50), parentid bigint,
    colorcode bigint, taggroupid bigint, industryid bigint, isactive int DEFAULT 1,
    orderlockdate timestamp, invoicelockdate timestamp, receiptlockdate timestamp, dclockdate timestamp, purchaselockdate timestamp,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_employees (
    employeeid bigint PRIMARY KEY, firstname varchar(100), lastname varchar(100), code varchar(50), designationid bigint, managerid bigint, stageid bigint,
    installedappid bigint, seriesid bigint, panno varchar(20), attendancedeviceid varchar(50), profile text, zoneids varchar(200), photourl varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_visitors (
    visitorid bigserial PRIMARY KEY, code varchar(50), fullname varchar(200), title int, purposeofvisit int, employeeid bigint, cityid bigint, stageid bigint,
    alternatenumber bigint, photourl varchar(500), installedappid bigint, organizationname varchar(200), comingfrom varchar(200), accesscode varchar(50),
    futureinvitation boolean DEFAULT false, timeofvisit timestamp, dateofvisit timestamp, checkindate timestamp, visitortype int, seriesid bigint,
    agreement boolean DEFAULT false, reason varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_visitornumbers (
    visitornumberid bigserial PRIMARY KEY, visitorid bigint, mobilenumber varchar(20), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_visitoremails (
    visitoremailid bigserial PRIMARY KEY, visitorid bigint, emailid varchar(200), tenantid bigint, statusid int DEFAULT 1);
ALTER TABLE unibase_followers ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibase_followers ADD COLUMN IF NOT EXISTS ismanager boolean DEFAULT false;
