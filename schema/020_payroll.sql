-- Payroll (020): the statutory settings, professional-tax slabs and salary components the statutory calculations read.
CREATE TABLE IF NOT EXISTS galmeliopayroll_statutorytypes (
    statutoryid bigserial PRIMARY KEY, statutorytype varchar(100), statutorytypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_statutorycomponents (
    statutorycomponentid bigserial PRIMARY KEY, settingid bigint, componentno varchar(100), deductioncycletypeid int,
    employercontributionratetypeid int, employeecontributionratetypeid int, isincludeemployerscontributioninctc boolean, isadminchargesctc boolean,
    isoverridepfcontributionrateinctc boolean, isproraterestrictedpfwage boolean, isconsiderallapplicablepfcomponents boolean,
    employeescontribution numeric(18,2), employerscontribution numeric(18,2), locationid bigint, isemployersedilcontributioninctc boolean,
    installedappid bigint, ledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_professionaltax (
    ptid bigserial PRIMARY KEY, componentno varchar(100), statutorycomponentid bigint, locationid bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_professionaltaxitems (
    ptitemid bigserial PRIMARY KEY, ptid bigint, startrange numeric(18,2), endrange numeric(18,2), monthlyrange numeric(18,2), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_earningtypes (
    earningtypeid bigserial PRIMARY KEY, earningtypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_salarycomponents (
    salarycomponentid bigserial PRIMARY KEY, seriesid bigint, name varchar(200), description text, code varchar(100), componenttypeid int, earningtypeid int,
    payslipname varchar(200), calculationtypeid int, amount numeric(18,2), isactive boolean, empsalstructure boolean, proratabasis boolean, epfid int,
    payslipcomponent boolean, taxdeductionid int, deductionfrequencyid int, deductionplanid int, investmentid bigint, subinvestmentid bigint,
    employerscontribution boolean, reimbursementtypeid int, epfcontribution boolean, taxablecomponent boolean, esicontribution boolean,
    installedappid bigint, ismaximumamount boolean, earningname varchar(200), issystemgenerated boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Pay run: an employee's salary components of a pay run (UpdatePayRunPostActionProvider rewrites them).
CREATE TABLE IF NOT EXISTS galmeliopayroll_payrunemployeesalarycomponents (
    payrunempsalarycomponentid bigserial PRIMARY KEY, payrunemployeeid bigint, salarycomponentid bigint, earningtypeid int, earningamount numeric(18,2), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Salary templates: a template's items (SalaryTemplateItemsActionProvider writes them from the template form).
CREATE TABLE IF NOT EXISTS galmeliopayroll_salarytemplateitems (
    templateitemid bigserial PRIMARY KEY, templateid bigint, salarycomponentid bigint, calculationtypeid int, amount numeric(18,2), amountmonthly numeric(18,2),
    amountannually numeric(18,2), rowid numeric,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
