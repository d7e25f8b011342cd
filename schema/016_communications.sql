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
    guestid bigserial PRIMARY KEY, guestname varchar(200), photourl varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocommunications_eventguests (
    eventguestid bigserial PRIMARY KEY, guestid bigint, eventid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
