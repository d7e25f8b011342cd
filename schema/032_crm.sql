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
-- (023 may have made the employees table first, with fewer columns)
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS firstname varchar(100);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS lastname varchar(100);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS code varchar(50);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS designationid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS managerid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS stageid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS seriesid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS panno varchar(20);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS attendancedeviceid varchar(50);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS profile text;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS zoneids varchar(200);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS photourl varchar(500);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_employees ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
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
-- The contact (Contact, Employee Infos) and the tables its reads join, for sign-in (CrmStartupProvider).
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS accountid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS aliasname varchar(200);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS cin varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS contacttypeid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS dateformatid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS deactivatedby bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS deactivateddate timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS decideddate timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS deciderid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultaddressid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultbranchid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultemailid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultloginemail bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultloginphonenumber bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaultnumberid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaulttenantid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS defaulturlid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS deviceid varchar(100);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS dob timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS galmelioid varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS globalcin varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS ipaddress varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS isemployee boolean DEFAULT false;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS joindate timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS languageid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS multinames varchar(500);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS notes text;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS numberbox varchar(50);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS photourl varchar(500);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS reasonid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS refcontactid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS remoteid varchar(100);
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS requesterid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS stageupdateddate timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS timeformatid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS timezoneoffset int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS titleid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS userid bigint;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS genderid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS maritalstatusid int;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS roundoff int;
CREATE TABLE IF NOT EXISTS galmeliocrm_orgcontacts (
    orgcontactid bigint PRIMARY KEY, orgid bigint, orggroupid bigint, designationid bigint, stageid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_organizations (
    organizationid bigint PRIMARY KEY, organizationtypeid int, organizationgroupid bigint, defaultorgcontactid bigint, installedappid bigint, stageid bigint,
    assaignedtenantid bigint, cityparentid bigint, remoteid varchar(100), cin varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_contacttitles (contacttitleid bigserial PRIMARY KEY, titlename varchar(50));
CREATE TABLE IF NOT EXISTS galmeliocrm_contactemails (
    contactemailid bigserial PRIMARY KEY, contactid bigint, emailaddress varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_contactnumbers (
    contactnumberid bigserial PRIMARY KEY, contactid bigint, phonenumber varchar(20), phonetypeid int, isverified boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_designations (
    designationid bigserial PRIMARY KEY, designationname varchar(100), departmentid bigint, appliedtypeid int, defaultroles text, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasecmn_users (
    userid bigint PRIMARY KEY, username varchar(200), unibaseid varchar(50), emailaddress varchar(200), phonenumber varchar(20), cin varchar(50),
    defaulttenantid bigint, defaultpartitionid bigint, isrestricteduser boolean DEFAULT false, loginenabled boolean DEFAULT true, islocked boolean DEFAULT false,
    themeid bigint, displaymodeid bigint, photourl varchar(500),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasecmn_userroles (
    userroleid bigserial PRIMARY KEY, userid bigint, roleid bigint, createddate timestamp, lastupdateddate timestamp, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasecmn_userlogins (userloginid bigserial PRIMARY KEY, userid bigint, createddate timestamp, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibasethemes_themes (themeid bigserial PRIMARY KEY, layoutid bigint, detailsviewid bigint, backgroundimageid bigint);
CREATE TABLE IF NOT EXISTS unibasethemes_displaymodes (
    displaymodeid bigserial PRIMARY KEY, paletteid bigint, primarycolor varchar(20), secondarycolor varchar(20), highlightcolor varchar(20), highlighttextcolor varchar(20),
    primarytextcolor varchar(20), secondarytextcolor varchar(20), transparentprimarycolor varchar(20));
CREATE TABLE IF NOT EXISTS unibasethemes_layouts (layoutid bigserial PRIMARY KEY, layoutname varchar(100), layoutindex numeric DEFAULT 0, isstructenable boolean DEFAULT false);
CREATE TABLE IF NOT EXISTS unibasethemes_detailsviews (detailsviewid bigserial PRIMARY KEY, detailsviewindex numeric DEFAULT 0);
CREATE TABLE IF NOT EXISTS unibasethemes_backgroundimages (backgroundimageid bigserial PRIMARY KEY, thumbnail varchar(500));
CREATE TABLE IF NOT EXISTS unibasethemes_navigations (navigationid bigserial PRIMARY KEY, companyid bigint);
ALTER TABLE unibase_stages ADD COLUMN IF NOT EXISTS colorcode varchar(20);
ALTER TABLE unibase_stages ADD COLUMN IF NOT EXISTS shortcode varchar(20);
-- A contact's links to companies (the tcscontacts grid) and the customer qualification matrix rows.
CREATE TABLE IF NOT EXISTS galmeliocrm_tcscontacts (
    tcscontactid bigserial PRIMARY KEY, contactid bigint, companyid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_customerqualificationmatrix (
    customerqualificationmatrixid bigserial PRIMARY KEY, customersubtypeid bigint, customertypeid bigint, leadid bigint,
    description varchar(500), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Settings by name (of a record by refguid, or of the tenant), which the contact and company managers read.
CREATE TABLE IF NOT EXISTS unibase_settings (
    settingid bigserial PRIMARY KEY, refguid varchar(50), settingname varchar(200), settingvalue text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS activestatus int DEFAULT 1;
-- Leads (Lead Info: the lead with its designation, branch address and two cities).
CREATE TABLE IF NOT EXISTS galmeliocrm_leads (
    leadid bigserial PRIMARY KEY, code varchar(50), organizationname varchar(200), organizationemail varchar(200), contactpersonname varchar(200),
    email varchar(200), phonenumber varchar(20), contactnumber bigint, contactnumbers varchar(200), url varchar(500), description text,
    designationid bigint, branchid bigint, contactid bigint, managerid bigint, leadtype int, installedappid bigint,
    addressname1 varchar(200), addressname2 varchar(200), addressline11 varchar(500), addressline12 varchar(500), addressline21 varchar(500), addressline22 varchar(500),
    cityid1 bigint, cityid2 bigint, landmark1 varchar(200), landmark2 varchar(200), pincode1 varchar(20), pincode2 varchar(20), isverified boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_branchtypes (
    branchtypeid bigint PRIMARY KEY, branchtypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The branch and its company as sign-in reads them (Branch Info); 900 may add more columns to the same tables.
CREATE TABLE IF NOT EXISTS galmeliocrm_companies (companyid bigserial PRIMARY KEY);
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS companyname varchar(200);
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS shortcode varchar(50);
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS imageurl varchar(500);
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS versionguid varchar(50);
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliocrm_companies ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
CREATE TABLE IF NOT EXISTS galmeliocrm_branches (branchid bigserial PRIMARY KEY);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS companyid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS shortcode varchar(50);
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS timezoneoffset int;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS defaultlanguageid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS defaultcurrencyid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS defaultwarehouseid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS branchtypeid int;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS islocationcapture boolean DEFAULT false;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS seriesid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS tenantid bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliocrm_branches ADD COLUMN IF NOT EXISTS versionguid varchar(50);
CREATE TABLE IF NOT EXISTS unibase_currency (currencyid bigserial PRIMARY KEY);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS currencyname varchar(100);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS shortcode varchar(20);
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS createdby bigint;
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS createddate timestamp;
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS lastupdatedby bigint;
ALTER TABLE unibase_currency ADD COLUMN IF NOT EXISTS lastupdateddate timestamp;
ALTER TABLE galmeliocrm_contacts ADD COLUMN IF NOT EXISTS currencyid bigint;
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS gstno varchar(20);
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS contactid bigint;
-- 017 ContactManager: self-declarations, customer types and sub types, GPS users, sign-in sessions, one-time codes, SAP codes, tenants, managers
CREATE TABLE IF NOT EXISTS galmeliocrm_selfdeclaration (
    selfdeclarationid bigserial PRIMARY KEY, pcideclared boolean DEFAULT false, userid bigint, monthofdeclaration varchar(20), declarationdate timestamp,
    partitionid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_customertypes (
    customertypeid bigserial PRIMARY KEY, customertypename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_customersubtypes (
    customersubtypeid bigserial PRIMARY KEY, customertypeid bigint, customersubtypename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliogpstrack_gpsusers (
    gpsuserid bigserial PRIMARY KEY, userid bigint, gpsstatusid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibasecmn_userlogins ADD COLUMN IF NOT EXISTS sessionid varchar(100);
ALTER TABLE galmeliocrm_contactnumbers ADD COLUMN IF NOT EXISTS otp varchar(10);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS sapcin varchar(50);
CREATE TABLE IF NOT EXISTS unibase_tenants (tenantid bigserial PRIMARY KEY, tenantname varchar(200), asseturl varchar(500), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_managers (
    managerid bigserial PRIMARY KEY, lobid bigint, contactaddressid bigint, defaultcontactpointid bigint, employeeid bigint, installedappid bigint,
    latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- 017 LeadManager: the lead's check list over the check list of its app's workflow
CREATE TABLE IF NOT EXISTS unibase_workflows (
    workflowid bigserial PRIMARY KEY, appinstalledappid bigint, workflowname varchar(200), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_workflowchecklists (
    workflowchecklistid bigserial PRIMARY KEY, workflowid bigint, checklistname varchar(500), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_leadchecklists (
    leadchecklistid bigserial PRIMARY KEY, leadid bigint, workflowchecklistid bigint, checkliststatus boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- the columns the organization Info reads (017 ContactManager organization reads)
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS refguid varchar(50);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS reforgid bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS accountmanagerid bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS sourceid bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS ownerid bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS stageupdateddate timestamp;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS reasonid bigint;
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS isbranch boolean DEFAULT false;
-- 019 VisitorStageChangeAndUpDateContacts: the visitor's contact, its check-out row, and the user it makes
ALTER TABLE galmeliocrm_visitors ADD COLUMN IF NOT EXISTS contactid bigint;
CREATE TABLE IF NOT EXISTS galmeliocrm_visitorcheckout (
    visitorcheckoutid bigserial PRIMARY KEY, visitorid bigint, checkindate timestamp, checkoutdate timestamp, comments text, rating int, uniqueid varchar(50),
    installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibasecmn_users ADD COLUMN IF NOT EXISTS installedappid bigint;
-- a user's id is its contact's id: a new user draws it from the contacts' sequence
ALTER TABLE unibasecmn_users ALTER COLUMN userid SET DEFAULT nextval('galmeliocrm_contacts_contactid_seq');
-- Visitors: the kind of a visit (VisitType; UpdateVisitorBeenHerePreAction reads and writes it).
ALTER TABLE galmeliocrm_visitors ADD COLUMN IF NOT EXISTS visittype int;
-- The branches a user works in (the UserBranch info's table; 017's customer post-action and branch pre-action, 011's branch settings).
CREATE TABLE IF NOT EXISTS galmeliocrm_userbranches (
    userbranchid bigserial PRIMARY KEY, userid bigint, branchid bigint, latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A change of a line's manager (the ChangeManager info's table; 017's ChangeManagerForOpportunityPostAction reads it).
CREATE TABLE IF NOT EXISTS galmeliocrm_changemanagers (
    changemanagerid bigserial PRIMARY KEY, stageid bigint, oldmanagerid bigint, newmanagerid bigint, lobid bigint, fromdate timestamp, todate timestamp,
    ismanager boolean DEFAULT false, isnewmanagersameforall boolean DEFAULT false, isapplyforopportunity boolean DEFAULT false, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The organizations of a manager change (UpdateManagerDetails applies it to each).
CREATE TABLE IF NOT EXISTS galmeliocrm_changemanagerbyorganizations (
    changemanagerbyorganizationid bigserial PRIMARY KEY, changemanagerid bigint, organizationid bigint, addressid bigint, oldmanagerid bigint, newmanagerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
