-- Transact accounting (parts 010 and 026): journals, entries, allocations, ledgers, payment terms.
CREATE TABLE IF NOT EXISTS galmeliotransact_journaltypes (
    journaltypeid serial PRIMARY KEY, journaltypename varchar(200), systemname varchar(300), urlformat varchar(300), applytypeid int,
    accountid bigint, installedappid bigint, seriesid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_journals (
    journalid bigserial PRIMARY KEY, journaldate timestamp, refdate timestamp, journaltypeid int, refid varchar(100), refno varchar(100),
    journalno varchar(100), tempjournalno varchar(100), issystemgenerated boolean DEFAULT false, issystemlock boolean DEFAULT false, seriesid bigint,
    totalamount numeric(18,4) DEFAULT 0, firstledgerid bigint, secondledgerid bigint, branchid bigint, journalstatusid int,
    reconcileno varchar(100), reconciledate timestamp, bankid bigint, bankbranch varchar(200), bankrefno varchar(100), bankrefdate timestamp,
    paymentmodeid int, contactid bigint, decimalpoints int, notes text, operatortype varchar(20), installedappid bigint, taxclassificationid int,
    conversionrate numeric(18,6) DEFAULT 1, currencyid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_journalentries (
    journalentryid bigserial PRIMARY KEY, journalid bigint, ledgerid bigint, debit numeric(18,4) DEFAULT 0, credit numeric(18,4) DEFAULT 0,
    caninclude boolean DEFAULT true, description text, contactid bigint, refno varchar(100), taxgroupid bigint, entryindex int, paymentmodeid int,
    refdate timestamp, chequeno varchar(100), chequedate timestamp, bankid bigint, bankbranch varchar(200), paymentsettingtypeid int,
    reconcileno varchar(100), reconciledate timestamp, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_journalallocs (
    journalallocid bigserial PRIMARY KEY, alloctypeid int, journalid bigint, journalentryid bigint, ledgerid bigint, refallocid bigint DEFAULT 0,
    refno varchar(100), notes text, debit numeric(18,4) DEFAULT 0, credit numeric(18,4) DEFAULT 0, adjustedamount numeric(18,4) DEFAULT 0,
    clearanceamount numeric(18,4) DEFAULT 0, discountamount numeric(18,4) DEFAULT 0, exchangeratedifference numeric(18,4) DEFAULT 0,
    tdsamount numeric(18,4) DEFAULT 0, installedappid bigint, duedays int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_vouchers (
    voucherid bigint PRIMARY KEY, stageid bigint, installedappid bigint, templateid bigint, issystemlock boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_recurjournals (
    recurjournalid bigint PRIMARY KEY, recurtypeid int, startdate timestamp, enddate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_productlandingcost (
    productlandingcostid bigserial PRIMARY KEY, invoiceid bigint, voucherid bigint, amount numeric(18,4),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgertypes (
    ledgertypeid serial PRIMARY KEY, ledgertypename varchar(200), seriesid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgergroups (
    ledgergroupid bigserial PRIMARY KEY, groupname varchar(200), seriesid bigint, installedappid bigint, code varchar(100), ledgertypeid int,
    parentid bigint, description text, providerkey varchar(200), seriesgroupid bigint, systemgenerated boolean DEFAULT false, portalgroupids varchar(500),
    isbalancesheet boolean DEFAULT false, istrialbalance boolean DEFAULT false, isprofitandloss boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgers (
    ledgerid bigserial PRIMARY KEY, fiscalyearid bigint, ledgergroupid bigint, seriesid bigint, installedappid bigint, parentid bigint,
    cb numeric(18,4) DEFAULT 0, ob numeric(18,4) DEFAULT 0, ledgername varchar(300), shortcode varchar(100), obaction varchar(20), description text,
    notes text, obamount numeric(18,4) DEFAULT 0, obdate timestamp, mincredit numeric(18,4), mindebit numeric(18,4), maxcredit numeric(18,4),
    maxdebit numeric(18,4), objournalid bigint, refguid varchar(100), issystemgenerated boolean DEFAULT false, defaulttaxgroupid bigint,
    portalgroupids varchar(500), portalids varchar(500), enabletds boolean DEFAULT false, enablereversechg boolean DEFAULT false,
    enableitc boolean DEFAULT false, enabletcs boolean DEFAULT false, contactid bigint, code varchar(100), obactionid bigint,
    ledgerdefinitionid bigint, accounttypeid bigint DEFAULT 0, latid varchar(50), lngid varchar(50), sourceid int, ownerid bigint, remoteid varchar(100),
    isreconciliation boolean DEFAULT false, portabilityid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgerparents (
    ledgerparentid bigserial PRIMARY KEY, parentid bigint, ledgerid bigint, ledgername varchar(300),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_banks (
    bankid bigserial PRIMARY KEY, bankname varchar(200), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentmodes (
    paymentmodeid serial PRIMARY KEY, paymentmodename varchar(100), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentterms (
    paymenttermid bigserial PRIMARY KEY, paymenttermname varchar(200), description text, terms text, duedays int, code varchar(100), seriesid bigint,
    partialpaymentterm boolean DEFAULT false, applyonamount boolean DEFAULT false, paymenttermtypeid int, isdefault boolean DEFAULT false,
    lock boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymenttermitems (
    paymenttermitemid bigserial PRIMARY KEY, paymenttermid bigint, description text, duetypeid int, duerate int, latefee numeric(18,4),
    latefeetypeid int, latetenure int, latetenuretypeid int, duetypevalue varchar(100), gracedays int, enableaging boolean DEFAULT false,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_fiscalyears (
    fiscalyearid bigserial PRIMARY KEY, fiscalyearname varchar(100), fromdate timestamp, todate timestamp, partitionid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_balancesheetgroups (
    balsheetid bigserial PRIMARY KEY, ledgertypeid bigint, ledgergroupid bigint, reporttypeid bigint, index int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_reconciliation (
    bankreconcileid bigserial PRIMARY KEY, portabilityid bigint, ledgerid bigint, fromdate timestamp, todate timestamp, statementfromdate timestamp,
    statementtodate timestamp, filepathname varchar(500), filepathid bigint, installedappid bigint, stageid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_reconciliationdetails (
    reconciliationdetailsid bigserial PRIMARY KEY, bankreconcileid bigint, ledgerid bigint, refid2 bigint, refid3 bigint,
    narration text, transactiondate timestamp, refno varchar(100), debit numeric(18,4) DEFAULT 0, credit numeric(18,4) DEFAULT 0,
    portabilityid bigint, reconciliatiodetailsid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Platform tables and columns the accounting code names (partitions, template copies, series of apps).
CREATE TABLE IF NOT EXISTS unibase_partitions (
    partitionid bigserial PRIMARY KEY, partitionname varchar(100), fromdate timestamp, todate timestamp, refid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_partitionlogs (
    partitionlogid bigserial PRIMARY KEY, partitionid bigint, doctypeid bigint, partitiontablename varchar(300),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_templatecopyitems (
    copyitemid bigserial PRIMARY KEY, templateid bigint, copyitemname varchar(100), displayindex int DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS isdefault int DEFAULT 0;
ALTER TABLE unibase_doctypes ADD COLUMN IF NOT EXISTS enablepartition boolean DEFAULT false;
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS ischild boolean DEFAULT false;
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS parentgroup varchar(200);
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS latid varchar(50);
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS lngid varchar(50);
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS providerkeyid bigint;
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS createurl varchar(500);
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS widgeturl varchar(500);
ALTER TABLE galmeliotransact_ledgergroups ADD COLUMN IF NOT EXISTS providerclass varchar(500);
CREATE TABLE IF NOT EXISTS galmeliotransact_journalalloctypes (
    journalalloctypeid int PRIMARY KEY, journalalloctypename varchar(100));
INSERT INTO galmeliotransact_journalalloctypes (journalalloctypeid, journalalloctypename) VALUES (1, 'NewRef'), (2, 'Adjust'), (3, 'Advance'), (4, 'Ledger')
    ON CONFLICT DO NOTHING;
CREATE TABLE IF NOT EXISTS galmeliotransact_lobledgers (
    lobledgerid bigserial PRIMARY KEY, lobid bigint, updateguid varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_lobledgersettings (
    lobledgersettingid bigserial PRIMARY KEY, lobid bigint, branchid bigint DEFAULT 0, settingname varchar(200), settingvalue1 varchar(200),
    settingvalue2 varchar(200), updateguid varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentsettings (
    paymentsettingid bigserial PRIMARY KEY, settingname varchar(200), paymenttypeid int, branchid bigint DEFAULT 0, settingtypeid int,
    settingledgerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The reports' amounts in the journal's currency: eval('100 * 1.5') gives the product.
CREATE OR REPLACE FUNCTION eval(expression text) RETURNS numeric AS $$
DECLARE result numeric;
BEGIN
    EXECUTE 'SELECT (' || expression || ')::numeric' INTO result;
    RETURN result;
END;
$$ LANGUAGE plpgsql;
-- A journal saved with no operator (GenerateVouchers gives none) is stored as multiplying by its rate, as the ledger balance reads a NULL
-- operatortype (LedgerManager.cs), so the reports' eval(debit || ' ' || operatortype || ' ' || rate) has an expression.
CREATE OR REPLACE FUNCTION fn_journaloperatortype() RETURNS trigger AS $$ BEGIN NEW.operatortype := COALESCE(NEW.operatortype, '*'); RETURN NEW; END; $$ LANGUAGE plpgsql;
CREATE OR REPLACE TRIGGER tr_journaloperatortype BEFORE INSERT OR UPDATE ON galmeliotransact_journals FOR EACH ROW EXECUTE FUNCTION fn_journaloperatortype();
CREATE TABLE IF NOT EXISTS galmeliotransact_reporttypes (
    reporttypeid bigint PRIMARY KEY, reporttype varchar(100));
INSERT INTO galmeliotransact_reporttypes (reporttypeid, reporttype) VALUES (1, 'Balance Sheet'), (2, 'Trial Balance'), (3, 'Profit And Loss'),
    (4, 'Operating Income'), (5, 'Operating Expense'), (6, 'Non Operating Income'), (7, 'Non Operating Expense') ON CONFLICT DO NOTHING;
-- Ledgers and ledger groups are one tree (galmeliotransact_ledgerparents links both; the reports join groups and ledgers by id): a ledger draws its id from the groups' sequence.
ALTER TABLE galmeliotransact_ledgers ALTER COLUMN ledgerid SET DEFAULT nextval('galmeliotransact_ledgergroups_ledgergroupid_seq');
-- Ledger types are that tree's roots (a top-level group's parent is its type; the ledger-parent links end there): they draw their ids from it too.
ALTER TABLE galmeliotransact_ledgertypes ALTER COLUMN ledgertypeid SET DEFAULT nextval('galmeliotransact_ledgergroups_ledgergroupid_seq');
-- A landing cost links the voucher (invoiceid) to the purchase invoice it loads (refjournalid) and its items (VoucherProductLandingCostPost, DeleteProductLandingCostAsync).
ALTER TABLE galmeliotransact_productlandingcost ADD COLUMN IF NOT EXISTS refjournalid bigint;
ALTER TABLE galmeliotransact_productlandingcost ADD COLUMN IF NOT EXISTS journalitemid bigint;
ALTER TABLE galmeliotransact_productlandingcost ADD COLUMN IF NOT EXISTS rounddifference numeric(18,4) DEFAULT 0;
ALTER TABLE galmeliotransact_productlandingcost ADD COLUMN IF NOT EXISTS perunitcost numeric(18,4) DEFAULT 0;
-- A ledger's opening balance per branch group (LedgerActionProviders, LedgerOpeningBalanceActionProviders and its pre-check).
CREATE TABLE IF NOT EXISTS galmeliotransact_portalgroupledgersopbaldetails (
    portalgroupopballedgerid bigserial PRIMARY KEY, ledgerid bigint, objournalid bigint, obamount numeric(18,4) DEFAULT 0, obdate timestamp, obactionid int,
    portalids varchar(500), portalgroupid bigint, branchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The ledger save writes the ledger's type beside its group (LedgerActionProviders).
ALTER TABLE galmeliotransact_ledgers ADD COLUMN IF NOT EXISTS ledgertypeid bigint;
-- A ledger's charge defaults (the Item Info's query joins them by ledger; the ledger form saves a charge row beside its ledger).
CREATE TABLE IF NOT EXISTS galmeliotransact_charges (
    chargeid bigserial PRIMARY KEY, ledgerid bigint, defaultpercent numeric(18,4) DEFAULT 0, defaultvalue numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A ledger type's serial code (GenerateLedgerTypeSerialNumber).
ALTER TABLE galmeliotransact_ledgertypes ADD COLUMN IF NOT EXISTS code varchar(100);
-- A ledger merger: the duplicate ledger whose journals, entries, allocations and expense settings move to the actual one, and their former ids and names (LedgermergerPostActionprovider).
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgermerger (
    ledgermergerid bigserial PRIMARY KEY, actualledgerid bigint, duplicateledgerid bigint, isduplicateledger boolean DEFAULT false,
    oldactualledgerid bigint, oldactualledgername varchar(300), oldduplicateledgerid bigint, oldduplicateledgername varchar(300),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- A fiscal year's closing balance of each ledger over a range of dates (savefiscalyearclosingbalance).
CREATE TABLE IF NOT EXISTS galmeliotransact_fiscalyearclosingbalance (
    fiscalyearclosingbalanceid bigserial PRIMARY KEY, fiscalyearid bigint, ledgerid bigint, fromdate timestamp, todate timestamp,
    debit numeric(18,4) DEFAULT 0, credit numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The payment term types (refreshtermtypes writes them with their own ids).
CREATE TABLE IF NOT EXISTS galmeliotransact_paymenttermtypes (
    termtypeid bigint PRIMARY KEY, termtypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
