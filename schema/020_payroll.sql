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
    installedappid bigint, ismaximumamount boolean, earningname varchar(200), issystemgenerated boolean, ledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Pay run: an employee's salary components of a pay run (UpdatePayRunPostActionProvider rewrites them).
CREATE TABLE IF NOT EXISTS galmeliopayroll_payrunemployeesalarycomponents (
    payrunempsalarycomponentid bigserial PRIMARY KEY, payrunemployeeid bigint, salarycomponentid bigint, earningtypeid int, earningamount numeric(18,2), deviceid varchar(100),
    installedappid bigint, amount numeric(18,2), baseamount numeric(18,2), salarycomponenttypeid int, isadded boolean DEFAULT false, isterminate boolean DEFAULT false, reason text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Salary templates: a template's items (SalaryTemplateItemsActionProvider writes them from the template form).
CREATE TABLE IF NOT EXISTS galmeliopayroll_salarytemplateitems (
    templateitemid bigserial PRIMARY KEY, templateid bigint, salarycomponentid bigint, calculationtypeid int, amount numeric(18,2), amountmonthly numeric(18,2),
    amountannually numeric(18,2), rowid numeric, salarycomponenttypeid int, installedappid bigint, earningtypeid int, calculationtype int, calculationamount numeric(18,2),
    reimbursementtypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Pay runs: a run over a period, its employees' pay, and the payments made against it.
CREATE TABLE IF NOT EXISTS galmeliopayroll_payrun (
    payrunid bigserial PRIMARY KEY, payrunname varchar(200), payruntypeid int, paygroupid bigint, fromdate timestamp, todate timestamp, paymentdate timestamp,
    installedappid bigint, stageid bigint, seriesid bigint, code varchar(100), reason text, ledgerid bigint, deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_payrunemployees (
    payrunemployeeid bigserial PRIMARY KEY, payrunid bigint, employeeid bigint, installedappid bigint, payrunstatusid int, reason text, firstname varchar(200),
    fromdate timestamp, todate timestamp, templateid bigint, ispayment boolean DEFAULT false, issystemlock boolean, refno varchar(100),
    lop_days numeric(18,2) DEFAULT 0, payable_days numeric(18,2) DEFAULT 0, actualpayable_days numeric(18,2) DEFAULT 0, lopamount numeric(18,2) DEFAULT 0,
    grosspay numeric(18,2) DEFAULT 0, netpay numeric(18,2) DEFAULT 0, deductions numeric(18,2) DEFAULT 0, taxes numeric(18,2) DEFAULT 0,
    benefits numeric(18,2) DEFAULT 0, reimbursements numeric(18,2) DEFAULT 0,
    noticepaytypeid int, isholdnoticepay boolean, receivableamount numeric(18,2), holdpayrunstatusid int, skippayrunstatusid int, oldpayrunid bigint, deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_payrunpayments (
    payrunpaymentid bigserial PRIMARY KEY, payrunid bigint, employeeid bigint, ledgerid bigint, installedappid bigint, payingamount numeric(18,2), actualamount numeric(18,2),
    paymentdate timestamp, refid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Salary templates, pay groups, and an employee's salary set-up and its revisions.
CREATE TABLE IF NOT EXISTS galmeliopayroll_salarytemplate (
    templateid bigserial PRIMARY KEY, templatename varchar(200), description text, annualctc numeric(18,2), code varchar(100), seriesid bigint, installedappid bigint, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_paygroup (
    paygroupid bigserial PRIMARY KEY, paygroupname varchar(200), employees text, designations text, installedappid bigint, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_employeesalarydetails (
    employeesalarydetailid bigserial PRIMARY KEY, employeeid bigint, salarytemplateid bigint, annualctc numeric(18,2), netpay numeric(18,2), revisecalculationtype int,
    revisepercentage numeric(18,2), isrevision boolean DEFAULT false, revisesalaryeffectivefrom timestamp, payoutmonth timestamp, installedappid bigint, stageid bigint, deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_employeesalarycomponents (
    employeesalarycomponentid bigserial PRIMARY KEY, employeesalaryid bigint, salarycomponentid bigint, salarycomponenttypeid int,
    amount numeric(18,2), amountmonthly numeric(18,2), amountannually numeric(18,2), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_employeesalarydetailsubcomponents (
    employeesalarydetailsubcomponentid bigserial PRIMARY KEY, employeesalarydetailid bigint, salarycomponentid bigint, earningtypeid int, reimbursementtypeid int,
    calculationtype int, calculationamount numeric(18,2), employeeamountmonthly numeric(18,2), employeeamountannually numeric(18,2), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Income tax: an employee's regime, TDS declarations and their investments, and the investment heads with their limits.
CREATE TABLE IF NOT EXISTS galmeliopayroll_regime (
    regimeid bigserial PRIMARY KEY, employeeid bigint, fiscalyearid bigint, isnewtaxregime boolean, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_tds (
    tdsid bigserial PRIMARY KEY, tdsname varchar(200), employeeid bigint, fiscalyearid bigint, selfoccupied boolean, prinicipalpaid numeric(18,2), interestpaid numeric(18,2),
    lendername varchar(200), lenderpan varchar(50), othersources numeric(18,2), savingsdeposit numeric(18,2), fixeddeposit numeric(18,2), nationalsavingscertificate numeric(18,2),
    installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_tdsinvestments (
    tdsinvestmentid bigserial PRIMARY KEY, tdsid bigint, employeeid bigint, tdstypeid int, investmentid bigint, subinvestmentid bigint, amount numeric(18,2),
    address text, landlordname varchar(200), landlordpan varchar(50), urbanizationtype varchar(10), rentalperiodfromdate timestamp, rentalperiodlastdate timestamp, totalrent numeric(18,2),
    annualrent numeric(18,2), municipaltaxes numeric(18,2), netannual numeric(18,2), standarddeduction numeric(18,2), netincome numeric(18,2),
    principalpaid numeric(18,2), interestpaid numeric(18,2), lendername varchar(200), lenderpan varchar(50), repayinghomeloan boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliopayroll_tdssubinvestments (
    tdssubinvestmentid bigserial PRIMARY KEY, tdsinvestmentname varchar(200), isparent boolean, tdsinvestmentparent bigint, maxlimit numeric(18,2),
    dinvestmentisparent boolean, dinvestmentparent bigint, otherinvestmentisparent boolean, otherinvestmentparent bigint, othermaxlimit numeric(18,2),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
