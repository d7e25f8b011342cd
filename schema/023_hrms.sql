-- HRMS (023): the tables the loan jobs read and write (employees: 032_crm.sql).
CREATE TABLE IF NOT EXISTS galmeliohrms_loans (
    loanid bigserial PRIMARY KEY, employeeid bigint, loanamount numeric(18,2), loantypeid int, perquisiterate numeric(18,2), installedappid bigint, stageid bigint,
    code varchar(100), reason text, disbursementdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_loandisbursals (
    loandisbursalid bigserial PRIMARY KEY, loanid bigint, installmentstartdate varchar(50), totalinstallments bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_loanrepaymentdetails (
    repaymentdetailid bigserial PRIMARY KEY, loanid bigint, amount numeric(18,2), repaymentdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- HRMS (023): holidays of a shift.
CREATE TABLE IF NOT EXISTS galmeliohrms_holidays (
    holidayid bigserial PRIMARY KEY, holidayrequestid bigint, holidayname varchar(200), holidaydate timestamp, isweekend boolean DEFAULT false, shiftid bigint, isworkingday boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- HRMS (023): the statutory numbers and switches of an employee.
CREATE TABLE IF NOT EXISTS galmeliohrms_statutorycomponents (
    statutorycomponentid bigserial PRIMARY KEY, employeeid bigint, pfaccountnumber varchar(50), uannumber bigint, esinumber varchar(50),
    pfenabled boolean DEFAULT false, ptenabled boolean DEFAULT false, esienabled boolean DEFAULT false, lwfenabled boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- HRMS (023): a shift's weekly offs (all of a weekday, or a weekday of given weeks of the month).
CREATE TABLE IF NOT EXISTS galmeliohrms_holidayscalendar (
    holidaycalendarid bigserial PRIMARY KEY, shiftid bigint, installedappid bigint,
    everysunday boolean DEFAULT false, everymonday boolean DEFAULT false, everytuesday boolean DEFAULT false, everywednesday boolean DEFAULT false,
    everythursday boolean DEFAULT false, everyfriday boolean DEFAULT false, everysaturday boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_calendarweekitems (
    weekitemid bigserial PRIMARY KEY, shiftid bigint, weekid int, installedappid bigint,
    sunday boolean DEFAULT false, monday boolean DEFAULT false, tuesday boolean DEFAULT false, wednesday boolean DEFAULT false,
    thursday boolean DEFAULT false, friday boolean DEFAULT false, saturday boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_attendanceregularization (
    regularizationid bigserial PRIMARY KEY, employeeid bigint, checkin timestamp, checkout timestamp, reason text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid text, statusid int);
CREATE TABLE IF NOT EXISTS galmeliohrms_biometricattendance (
    checkin timestamp, checkout timestamp, date timestamp, employeecode text, attendancedeviceid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid text, statusid int);
CREATE TABLE IF NOT EXISTS galmeliohrms_userleaves (
    userleaveid bigserial PRIMARY KEY, userid bigint, leavetypeid bigint, leavepolicyid bigint, applicableyear int,
    availableleaves numeric, balanceleaves numeric, usedleaves numeric DEFAULT 0, currentlybooked numeric DEFAULT 0, reason text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid text, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_shifts (
    shiftid bigserial PRIMARY KEY, shiftname varchar(200), stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_attendance (
    attendanceid bigserial PRIMARY KEY, employeeid bigint, checkin timestamp, checkout timestamp, ispresent boolean DEFAULT false,
    ishalfday boolean DEFAULT false, islatecheckin boolean DEFAULT false, islop boolean DEFAULT false, shiftid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_leaverequests (
    leaverequestid bigserial PRIMARY KEY, employeeid bigint, leavetypeid bigint, fromdate timestamp, todate timestamp, noofdays numeric,
    durationtype int, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_leaves (
    leaveid bigserial PRIMARY KEY, leaverequestid bigint, employeeid bigint, leavedate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- reminders sent by IReminderManager.SendReminderAsync (payroll statement export)
ALTER TABLE unibase_reminders ADD COLUMN IF NOT EXISTS message text, ADD COLUMN IF NOT EXISTS reminderurl varchar(1000), ADD COLUMN IF NOT EXISTS urltype varchar(50),
    ADD COLUMN IF NOT EXISTS touserid bigint, ADD COLUMN IF NOT EXISTS fromuserid bigint, ADD COLUMN IF NOT EXISTS remindertypeid int, ADD COLUMN IF NOT EXISTS reminderdate timestamp;
-- HRMS (023): columns the attendance jobs write and the Attendance Info reads.
ALTER TABLE galmeliohrms_attendance ADD COLUMN IF NOT EXISTS geofencingid bigint, ADD COLUMN IF NOT EXISTS totalminutes int, ADD COLUMN IF NOT EXISTS description text,
    ADD COLUMN IF NOT EXISTS refid bigint, ADD COLUMN IF NOT EXISTS empcode varchar(100), ADD COLUMN IF NOT EXISTS installedappid bigint,
    ADD COLUMN IF NOT EXISTS isontimecheckin boolean DEFAULT false, ADD COLUMN IF NOT EXISTS isontimecheckout boolean DEFAULT false,
    ADD COLUMN IF NOT EXISTS earlycheckin int, ADD COLUMN IF NOT EXISTS latecheckin int, ADD COLUMN IF NOT EXISTS isearlycheckin boolean DEFAULT false,
    ADD COLUMN IF NOT EXISTS earlycheckout int, ADD COLUMN IF NOT EXISTS latecheckout int, ADD COLUMN IF NOT EXISTS isearlycheckout boolean DEFAULT false,
    ADD COLUMN IF NOT EXISTS islatecheckout boolean DEFAULT false;
ALTER TABLE galmeliohrms_holidays ADD COLUMN IF NOT EXISTS issytemgenerated boolean DEFAULT false;
ALTER TABLE galmeliohrms_shifts ADD COLUMN IF NOT EXISTS branches text, ADD COLUMN IF NOT EXISTS branches_text text, ADD COLUMN IF NOT EXISTS departments text,
    ADD COLUMN IF NOT EXISTS departments_text text, ADD COLUMN IF NOT EXISTS applicablefor int, ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE galmeliohrms_loanrepaymentdetails ADD COLUMN IF NOT EXISTS remainingamount numeric(18,2), ADD COLUMN IF NOT EXISTS totalamount numeric(18,2);
-- The check-ins and check-outs of an attendance day.
CREATE TABLE IF NOT EXISTS galmeliohrms_attendancelogs (
    attendancelogid bigserial PRIMARY KEY, attendanceid bigint, checkin timestamp, checkout timestamp, totalminutes int, attendancetypeid bigint, installedappid bigint,
    location text, latid double precision, lngid double precision, photourl text, checkinfiledata text, loctaionlatid double precision, locationlngid double precision,
    checkoutphotourl text, checkoutfiledata text, checkoutlocation text, checkoutlocationlatid double precision, checkoutlocationlngid double precision,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_employeeshifts (
    employeeshiftid bigserial PRIMARY KEY, employeeid bigint, shiftid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_regularizationapproval (
    regularizationapprovalid bigserial PRIMARY KEY, attendanceid bigint, employeeid bigint, regularizationid bigint, checkin timestamp, checkout timestamp,
    totalminutes int, description text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Hiring: job offers, their phases and the candidates.
CREATE TABLE IF NOT EXISTS galmeliohrms_joboffers (
    jobofferid bigserial PRIMARY KEY, designationid bigint, branchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_hiringphases (
    hiringphaseid bigserial PRIMARY KEY, jobofferid bigint, phaseid bigint, indexno int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_candidateinformation (
    candidateid bigserial PRIMARY KEY, jobofferid bigint, phaseid bigint, genderid int, firstname varchar(200), lastname varchar(200), email varchar(200),
    contactnumber varchar(50), pincode varchar(20), addressline1 text, landmark text, workstatus int, familymembername varchar(200), roleid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_candidateeducationdetails (
    educationdetailsid bigserial PRIMARY KEY, candidateid bigint, grade varchar(50), institution varchar(200), fieldofstudy varchar(200), degree varchar(200), yearofpassout varchar(20),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_candidateworkexperience (
    workexperienceid bigserial PRIMARY KEY, candidateid bigint, fromdate varchar(50), todate varchar(50), employmenttypeid varchar(50), companyname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Leave policies: the policy, its settings and leave types.
CREATE TABLE IF NOT EXISTS galmeliohrms_leavetypes (
    leavetypeid bigserial PRIMARY KEY, leavetypename varchar(200), leaveapplytypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_leavepolicies (
    leavepolicyid bigserial PRIMARY KEY, policyname varchar(200), leavetypeid bigint, allemployees boolean DEFAULT false, fromdate timestamp, todate timestamp, istodateeffective boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_policysettings (
    policysettingid bigserial PRIMARY KEY, leavepolicyid bigint, isholidaycountasleave int, isweekendcountasleave int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_policyleavetypes (
    policytypeid bigserial PRIMARY KEY, leavepolicyid bigint, leavetypeid bigint, days numeric, isleavetypelocked boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_compensatoryofflogs (
    compensatoryofflogid bigserial PRIMARY KEY, userid bigint, leavetypeid bigint, expirydate timestamp, isexpired boolean DEFAULT false, isutilized boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_userleavebalancelog (
    leavebalancelogid bigserial PRIMARY KEY,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Holiday requests (a named holiday over a range of dates) and exceptional working days.
CREATE TABLE IF NOT EXISTS galmeliohrms_holidayrequests (
    holidayrequestid bigserial PRIMARY KEY, holidayname varchar(200), fromdate timestamp, todate timestamp, stageid bigint, branches text, applicablefor bigint, shifts bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_exceptionworkingdays (
    exceptionworkingdayid bigserial PRIMARY KEY, date timestamp, applicable smallint, shifts text, branches text, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Geofences and the users they hold.
CREATE TABLE IF NOT EXISTS galmeliohrms_geofencing (
    geofencingid bigserial PRIMARY KEY, branchid bigint, radius double precision, latitude double precision, longitude double precision, employeeids text, employeeids_text text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_geofencingusers (
    geofencinguserid bigserial PRIMARY KEY, geofencingid bigint, userid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Attendance rules: deviations from a shift's times that deduct leave or mark the day absent.
ALTER TABLE galmeliohrms_shifts ADD COLUMN IF NOT EXISTS fromtime timestamp, ADD COLUMN IF NOT EXISTS totime timestamp;
CREATE TABLE IF NOT EXISTS galmeliohrms_attendancerules (
    attendanceruleid bigserial PRIMARY KEY, shifts text, deviationtype smallint, numberofdeviations smallint, absent boolean DEFAULT false, deductleaves numeric,
    enablefcilateby boolean DEFAULT false, fcilatebytime int, enablelcoearlyby boolean DEFAULT false, lcoearlybytime int, enablewhlessby boolean DEFAULT false, whlessby timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_attendanceruletypes (
    attendanceruletypeid bigserial PRIMARY KEY, attendanceruleid bigint, leavetypeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_attendancerulelogs (
    attendancerulelogid bigserial PRIMARY KEY, employeeid bigint, attendancedate timestamp, isabsent boolean DEFAULT false, leavetypeid bigint, leavededuct numeric, numberofdeviations bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A check-in without its check-out holds the empty date (the code reads DateTime.MinValue as "not checked out").
ALTER TABLE galmeliohrms_attendance ALTER COLUMN checkout SET DEFAULT '-infinity';
ALTER TABLE galmeliohrms_attendancelogs ALTER COLUMN checkout SET DEFAULT '-infinity';
ALTER TABLE galmeliohrms_loandisbursals ADD COLUMN IF NOT EXISTS installmentamount numeric(18,2), ADD COLUMN IF NOT EXISTS repaymentamount numeric(18,2), ADD COLUMN IF NOT EXISTS remainingamount numeric(18,2);
ALTER TABLE galmeliohrms_attendanceregularization ADD COLUMN IF NOT EXISTS stageid bigint, ADD COLUMN IF NOT EXISTS installedappid bigint;
CREATE TABLE IF NOT EXISTS galmeliohrms_attendancesettings (
    settingid bigserial PRIMARY KEY, shiftid bigint, minhoursperday timestamp, minhoursperhalfday timestamp, maxhoursperday timestamp, maxhoursperhalfday timestamp,
    maxhoursrequried boolean DEFAULT false, inputhours int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliohrms_regularizationapproval ADD COLUMN IF NOT EXISTS isapproved boolean DEFAULT false;
-- HRMS settings of a branch (the days after which attendance can no longer be regularized).
CREATE TABLE IF NOT EXISTS galmeliohrms_settings (
    settingid bigserial PRIMARY KEY, branchid bigint, regularizationcutoffdate smallint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_candidatelogs (
    candidatelogid bigserial PRIMARY KEY, candidateid bigint, phaseid bigint, interviewerid text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliohrms_userleavebalancelog ADD COLUMN IF NOT EXISTS userid bigint, ADD COLUMN IF NOT EXISTS leavetypeid bigint,
    ADD COLUMN IF NOT EXISTS existingbalance numeric, ADD COLUMN IF NOT EXISTS newbalance numeric, ADD COLUMN IF NOT EXISTS reason text;
-- The holiday calendar's saves write the device's location and source with the row (empty from the form).
ALTER TABLE galmeliohrms_holidayscalendar ADD COLUMN IF NOT EXISTS latid varchar(50), ADD COLUMN IF NOT EXISTS lngid varchar(50), ADD COLUMN IF NOT EXISTS sourceid varchar(50), ADD COLUMN IF NOT EXISTS deviceid varchar(100);
ALTER TABLE galmeliohrms_calendarweekitems ADD COLUMN IF NOT EXISTS latid varchar(50), ADD COLUMN IF NOT EXISTS lngid varchar(50), ADD COLUMN IF NOT EXISTS sourceid varchar(50), ADD COLUMN IF NOT EXISTS deviceid varchar(100);
-- Attendance groups marked present by default, and their employees.
CREATE TABLE IF NOT EXISTS galmeliohrms_defaultattendgroups (
    attendgroupid bigserial PRIMARY KEY, groupname varchar(200), applytypeid bigint, designations text, customers text, customusers text, effectivefrom timestamp, effectiveto timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_defaultattendees (
    attendeeid bigserial PRIMARY KEY, attendgroupid bigint, employeeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliohrms_userleaves ADD COLUMN IF NOT EXISTS totalleaves numeric;
-- Leave types given by designation, the days a policy accrues, and the leaves each employee is granted.
CREATE TABLE IF NOT EXISTS galmeliohrms_leavetypedesignations (
    leavetypedesignationid bigserial PRIMARY KEY, designationid bigint, leavetypeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_policyaccurals (
    policyaccuralid bigserial PRIMARY KEY, leavepolicyid bigint, noofdays int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliohrms_employeeapplicableleaves (
    applicableleaveid bigserial PRIMARY KEY, employeeid bigint, leavetypeid bigint, leavecount int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A leave type's applicability form: the designations (pipe-separated ids) given the leave type (LeaveTypeActionProvider).
CREATE TABLE IF NOT EXISTS galmeliohrms_leaveapplicable (
    leaveapplicableid bigserial PRIMARY KEY, leavetypeid bigint, designations text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE galmeliohrms_leaverequests ADD COLUMN IF NOT EXISTS approvedby bigint, ADD COLUMN IF NOT EXISTS approveddate timestamp;
