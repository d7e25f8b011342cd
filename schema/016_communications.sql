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
CREATE TABLE IF NOT EXISTS galmeliocommunications_likedphotos (
    likedphotoid bigserial PRIMARY KEY, photoid bigint, likedby bigint, liked boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommuncations_sms (
    smsid varchar(100) PRIMARY KEY, smsproviderid bigint, smssenderid bigint, smsbody text, fromuserid bigint, touserid bigint, tophonenumber varchar(50),
    deliveryreport text, issystemgenerated boolean, ruleactionid bigint, executedactionid varchar(100), executestatusid int, recipientstatusid int,
    recipientstatus varchar(100), fromusername varchar(200), tousername varchar(200), seriesname varchar(200), providername varchar(200), senddate timestamp, templatename varchar(200),
    templateid bigint, description text, pk_id varchar(100), statusname varchar(100), sendername varchar(200), url text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_seriesformats (
    seriesformatid bigserial PRIMARY KEY, seriesid bigint, fromdate timestamp, todate timestamp, tenantid bigint);
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS primarykeycolumn varchar(100);
CREATE TABLE IF NOT EXISTS galmeliocommunications_templates (
    templateid bigserial PRIMARY KEY, templatename varchar(200), templateproviderid bigint, branchid bigint, groupname varchar(200), systemname varchar(200),
    viewname varchar(200), refguid varchar(50), templatetext text, installedappid bigint, seriesid bigint, code varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_seriesformats ADD COLUMN IF NOT EXISTS seriesformat varchar(200);

-- 016 automation providers: the rule engine's platform tables they read
ALTER TABLE unibase_doctypes ADD COLUMN IF NOT EXISTS primarykeycolumn varchar(100);
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateheader text;
CREATE TABLE IF NOT EXISTS unibase_ruleproviders (
    ruleproviderid bigserial PRIMARY KEY, doctypeid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_rules (
    ruleid bigserial PRIMARY KEY, rulename varchar(200), ruleproviderid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_externalreports (
    externalreportid bigserial PRIMARY KEY, reportname varchar(200), query text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_printproviders (
    printproviderid bigserial PRIMARY KEY, printprovidername varchar(200), printprovidertypeid int, templatetext text, tablename varchar(200), pkcolumn varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_documents (
    documentid bigserial PRIMARY KEY, documentname varchar(200), refid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_documentfiles (
    documentfileid bigserial PRIMARY KEY, documentid bigint, documentfilename varchar(200), documentfilepath varchar(500), filetype varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);

-- 016 mails (MailManager.SendMailAsync saves one row a mail) and the accounts it sends from
CREATE TABLE IF NOT EXISTS galmeliocommuncations_mails (
    mailid varchar(50) PRIMARY KEY, ccemailaddresses text, bccemailaddresses text, mailbody text, mailsubject text, fromemailaddress text, toemailaddress text, accesstypeid bigint, ruleid bigint, mailurl text, settingid bigint, fromuserid bigint, touserid bigint, refguid uuid, refid text, ruleactionid bigint, issystemgenerated boolean, emailsenddate timestamp, assignedroles text, assignedportals text, executedactionid text, executestatusid int, mailstatusid int, code text, mailhtmlbody text, deliveryreport text, createdbyname text, tocontactids text, cccontactids text, bcccontactids text, mailstatus text, templateid bigint, replytomailid bigint, seriesid bigint, seriesname text, datalistname text, datalistid bigint, mailboxid bigint, boxname text, applyto text, settingname text, statusname text, replytomail text, filtershortcode text, attachmentscount int, mailnumber int, displayname text, messageid text, conversationid text, ismultiple boolean, isconversation boolean, conversationcount int, lastsyncdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_mailaccounts (
    mailaccountid bigserial PRIMARY KEY, username varchar(200), password varchar(200), isdefault boolean DEFAULT false, mailserverid bigint, servername varchar(200), userid bigint DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_mailservers (
    mailserverid bigserial PRIMARY KEY, servername varchar(200), outservername varchar(200), inservername varchar(200), outauthtypeid int, inauthtypeid int,
    inportno int, outportno int, insslportno int, outsslportno int, requiresssl boolean DEFAULT false, servertypeid int, isdefaultcredentials boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Events: the guests and the guests of an event (EventPreActionProvider, MeetingManager, EventManager).
CREATE TABLE IF NOT EXISTS galmeliocommunications_guests (
    guestid bigserial PRIMARY KEY, guestname varchar(200), photourl varchar(500), qrcodepath varchar(500), code varchar(100), guestcode varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_eventguests (
    eventguestid bigserial PRIMARY KEY, guestid bigint, eventid bigint, installedappid bigint, latid varchar(50), lngid varchar(50), sourceid varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- SMS: providers (their URL formats) and the senders of a provider (SmsManager, the SmsSender and SmsProvider Infos).
CREATE TABLE IF NOT EXISTS galmeliocommunications_smsproviders (
    smsproviderid bigserial PRIMARY KEY, smsprovidername varchar(200), outgoingurl text, incomingurl text, outurlformat text, inurlformat text,
    seriesid bigint, code varchar(100), uniqueid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_smssenders (
    smssenderid bigserial PRIMARY KEY, smssendername varchar(200), name varchar(200), smstypeid int, smsproviderid bigint, username varchar(200), password varchar(500),
    apikey varchar(500), isdefault boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Events: photos shared with users, an event's preferences, the gallery, predicted images; the events themselves.
CREATE TABLE IF NOT EXISTS galmeliocommunications_sharedimages (
    sharedimageid bigserial PRIMARY KEY, imageid bigint, galleryid bigint, sharedby bigint, sharedto bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_eventpreferences (
    preferenceid bigserial PRIMARY KEY, preferencename varchar(200), eventid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_gallery (
    galleryid bigserial PRIMARY KEY, refid bigint, mediaid bigint, mediafile text, remoteid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_predictedimages (
    predictedimageid bigserial PRIMARY KEY, path varchar(500), imagename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_events (
    eventid bigserial PRIMARY KEY, eventname varchar(200), eventdescription text, eventguests text, guests text, pincode varchar(50), scansetting int, qrcodepath varchar(500),
    installedappid bigint, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Meetings (the Meeting Info, MeetingManager's updates, the meetings form's values).
CREATE TABLE IF NOT EXISTS galmeliocommunications_meetings (
    meetingid bigserial PRIMARY KEY, meetingsubject varchar(500), description text, startdate timestamp, enddate timestamp, cityname varchar(200), notes text,
    messagetypeid int, taskid bigint, meetingurl text, imageurl text, remarks text, meetinglatid varchar(50), meetinglngid varchar(50), meetinglocation text,
    assignedcontacts text, assignedcolleagues text, assignedcolleagues_text text, meetingfollowers text, meetingfollowers_text text, cohosts text, cohosts_text text,
    plannedexpense numeric(18,4), actualexpense numeric(18,4), refstatusid int, installedappid bigint, stageid bigint, refguid varchar(50), isalert boolean,
    alerttime varchar(50), duedate timestamp, subject varchar(500), volume numeric(18,4), fromuserid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A banner: its name and its upload, an image or videos (BannerPreActionProvider).
CREATE TABLE IF NOT EXISTS galmeliomkt_banner (
    bannerid bigserial PRIMARY KEY, bannername varchar(200), uploadimage text, videoupload text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Templates: their providers and print copies (TemplateManager, the Template Info's query).
CREATE TABLE IF NOT EXISTS galmeliocommunications_templateproviders (
    templateproviderid bigserial PRIMARY KEY, templateprovidername varchar(200), providerclass varchar(500), notes text, code varchar(100), systemname varchar(200),
    groupname varchar(200), viewname varchar(200), seriesid bigint, appproviderid varchar(200), uniqueid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_copyitems (
    copyitemid bigserial PRIMARY KEY, templateid bigint, copyitemname varchar(200), itemindex int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS templateimageurl text;
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS templateapplytype int;
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS templatefilename varchar(500);
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS issystemdefined boolean DEFAULT false;
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS datalistid bigint;
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliocommunications_templates ADD COLUMN IF NOT EXISTS remoteid varchar(100);
