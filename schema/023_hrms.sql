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
    allsundays boolean DEFAULT false, allmondays boolean DEFAULT false, alltuesdays boolean DEFAULT false, allwednesdays boolean DEFAULT false,
    allthursdays boolean DEFAULT false, allfridays boolean DEFAULT false, allsaturdays boolean DEFAULT false,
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
