-- Platform tables and columns that Transact Wallets, Offers, Subscriptions, Taxes, Coupons, Automation
-- and Expenses read through the stand-in (series of an installed app, app keys).
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS installedappid bigint;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE unibase_series ADD COLUMN IF NOT EXISTS appkeyid bigint;
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS appkeyid bigint;
ALTER TABLE unibase_installedapps ADD COLUMN IF NOT EXISTS groupid bigint;
-- Coupons (015) and Automation (028) tables the jobs read.
CREATE TABLE IF NOT EXISTS galmeliotransact_coupons (
    couponid bigserial PRIMARY KEY, couponname varchar(200), couponno varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_couponsredeemed (
    couponredeemid bigserial PRIMARY KEY, couponid bigint, redeemdate timestamp, redeemvalue numeric(18,2),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_employeeleverages (
    employeeleverageid bigserial PRIMARY KEY, employeeid bigint, employeename varchar(200), leveragepercent numeric(18,2), lobid bigint, lobname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Contact defaults of the automation rules (028), which the Taxes AddContact action (012) checks and saves
-- (their payment terms are in 010_transact_accounting.sql).
CREATE TABLE IF NOT EXISTS galmeliotransact_contactdefault (
    contactdefaultid bigserial PRIMARY KEY, contactid bigint, lobid bigint, paymenttermid bigint, pricecodeid bigint, skurecommendationid bigint, collectionid bigint,
    orderapprovalid bigint, paymenttermportalid varchar(200), pricecodeportalid varchar(200), paymenttermruleid bigint, pricecoderuleid bigint, orderapprovalruleid bigint,
    manualpaymentterm boolean DEFAULT false, manualpricecode boolean DEFAULT false, manualorderapproval boolean DEFAULT false,
    isorderapprovalautomated bigint DEFAULT 0, isorderapprovalexcluded boolean DEFAULT false, ispaymenttermautomated bigint DEFAULT 0, ispaymenttermexcluded boolean DEFAULT false,
    ispricecodeautomated bigint DEFAULT 0, ispricecodeexcluded boolean DEFAULT false, ispricecodemanualcontact boolean DEFAULT false, ispaymenttermmanualcontact boolean DEFAULT false,
    isorderapprovalmanualcontact boolean DEFAULT false, branchids varchar(200), isdeleted boolean DEFAULT false, installedappid bigint,
    latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid bigint, ipaddress varchar(50), deviceid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Wallets (003): payout requests and the platform's view of stages with their status names.
CREATE TABLE IF NOT EXISTS galmeliotransact_payoutrequest (
    payoutrequestid bigserial PRIMARY KEY, walletid bigint, contactid bigint, stageid bigint, seriesid bigint, code varchar(100), description text,
    redeemvalue numeric(18,2), walletvalue numeric(18,2), requesttype int, payoutrequestdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE OR REPLACE VIEW vw_unibase_stageinfo AS
    SELECT s.stageid, s.installedappid, s.stagename, ss.refstatusid, s.stageindex, s.stagestatusid, ss.stagestatusname, s.tenantid
    FROM unibase_stages s LEFT JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid;
-- Expenses (030): the designation limits the expense tier form saves and the manager reads.
CREATE TABLE IF NOT EXISTS galmelioexpense_designationexplimit (
    expdesignid bigserial PRIMARY KEY, tireid bigint, designationid bigint, expensecategoryid bigint, explimit numeric(18,4), prooflimit numeric(18,4),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmelioexpense_tires (
    tireid bigserial PRIMARY KEY, tirename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Taxes (012): the tax groups, codes and rates the TaxManager reads (its Infos' queries).
CREATE TABLE IF NOT EXISTS galmeliotransact_taxgroups (
    taxgroupid bigserial PRIMARY KEY, taxgroupname varchar(200), taxgroupcode varchar(100), notes text, taxtypeid int, displaytext varchar(200), displaypercent varchar(100),
    reversetaxgroupid bigint, rate numeric(18,4), seriesid bigint, tcsapplicable boolean DEFAULT false, tdsapplicable boolean DEFAULT false, appliedon int,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxagencies (
    taxagencyid bigserial PRIMARY KEY, taxagencyname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxclassifications (
    taxclassid bigserial PRIMARY KEY, taxclassname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxcodes (
    taxcodeid bigserial PRIMARY KEY, taxcodename varchar(200), agencyid bigint, taxclassid bigint, notes text, taxtypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxes (
    taxid bigserial PRIMARY KEY, taxgroupid bigint, taxcodeid bigint, taxstatusid int, validfrom timestamp, validto timestamp, taxratetypeid int, amountpercent numeric(18,4),
    parentid bigint, rate numeric(18,4), ledgerid bigint, isbranchwiseledger boolean DEFAULT false, displayindex int, taxapplyon int, displaytext varchar(200), displaypercent varchar(100),
    fromdate timestamp, todate timestamp, tcspannoavail boolean DEFAULT false, latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmelio_branchwiseledgers (
    branchwiseledgerid bigserial PRIMARY KEY, taxid bigint, branchid bigint, ledgerid bigint, updateguid varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- Expenses (030): claims and their items (the columns the providers and the ExpenseManager name).
CREATE TABLE IF NOT EXISTS galmelioexpense_expenses (
    expenseid bigserial PRIMARY KEY, code varchar(100), expensename varchar(200), customerid bigint, submitto bigint, fromdate timestamp, todate timestamp,
    employeesid varchar(500), description text, lob bigint, installedappid bigint, stageid bigint, seriesid bigint, ispartial boolean DEFAULT false, expensetypeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmelioexpense_expenseitems (
    expenseitemid bigserial PRIMARY KEY, expenseid bigint, expensecategoryid bigint, fromdate timestamp, expensetypeid boolean, mileagerate numeric(18,4), mileagetypeid bigint,
    vehicletypeid bigint, startreading int, endreading int, mileage numeric(18,4), expamount numeric(18,4), claimamount numeric(18,4), reconciliationamount numeric(18,4),
    gstno varchar(50), documentid bigint, documenttypeid bigint, documentname varchar(500), files text, deviation text, reason text, description text,
    checkexpenseitem boolean DEFAULT false, installedappid bigint, nodays bigint, expenselimit bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int);
-- 007 Offers: the contacts enrolled in an offer (OffersContactEntity, OfferContact, OfferManager)
CREATE TABLE IF NOT EXISTS galmeliotransact_offercontacts (
    offercontactid bigserial PRIMARY KEY, organizationid bigint, offerid bigint, fromdate timestamp, todate timestamp,
    additionalnotes text, additionalamount numeric(18,4) DEFAULT 0, ismanualcontact boolean DEFAULT false,
    agreementstartdate timestamp, agreementenddate timestamp, installedappid bigint, previoustag bigint, currenttag bigint,
    actualtarget numeric(18,4) DEFAULT 0, salespersontarget numeric(18,4) DEFAULT 0, customertarget numeric(18,4) DEFAULT 0, targetupdatecount int DEFAULT 0,
    reducedactualtarget numeric(18,4) DEFAULT 0, reducedsalespersontarget numeric(18,4) DEFAULT 0, reducedcustomertarget numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- 007 Offers: offers, offer groups and plans with the lookups their Infos join (Offer, OfferGroup, Plan)
CREATE TABLE IF NOT EXISTS galmeliotransact_offers (
    offerid bigserial PRIMARY KEY, code text, coupongroupid bigint, creditnoteseriesid bigint, defaultitemid bigint, defaulttaxgroupid bigint,
    description text, desctemplate text, eligiblequantity numeric(18,4) DEFAULT 0, enableoptout boolean DEFAULT false, excludedtags text,
    finalizedby bigint, finalizeddate timestamp, finalizeditemid bigint, fromdate timestamp, fromtime timestamp, generateinvoiceon bigint,
    groupstatusid bigint, grouptypeid bigint, includedtags text, installedappid bigint, internalscheme boolean DEFAULT false, invoicedate timestamp,
    invoiceitemid bigint, invoiceseriesid bigint, iscumulative boolean DEFAULT false, isdaybasedoffer boolean DEFAULT false,
    isenddateundefined boolean DEFAULT false, isexcludeoffer text, isfinalizedtaxinclusive boolean DEFAULT false,
    isinvoicetaxinclusive boolean DEFAULT false, issystemgenerated boolean DEFAULT false, istimebasedoffer boolean DEFAULT false,
    itemwisepoints boolean DEFAULT false, ledgerid bigint, lockdate timestamp, offergroupid bigint, offername text,
    optoutpercent numeric(18,4) DEFAULT 0, optoutvalue numeric(18,4) DEFAULT 0, orderseriesid bigint, paymenttermid bigint, photourl text,
    pointvalue numeric(18,4) DEFAULT 0, portals text, prevofferid bigint, provideraccountid bigint, refreshcontacts boolean DEFAULT false,
    selecteddays text, seriesid bigint, shortcode text, stageid bigint, stageupdateddate timestamp, targetpercent numeric(18,4) DEFAULT 0,
    todate timestamp, totime timestamp, walletdate timestamp, walletseriesid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_offergroups (
    offergroupid bigserial PRIMARY KEY, accountid bigint, aplliedcontactgroupids text, code text, description text, hastargets boolean DEFAULT false,
    incentivetypeid bigint, internalscheme boolean DEFAULT false, invoiceapplytypeid bigint, latid bigint, lngid bigint, lobid bigint,
    offergroupname text, offerinstalledappid bigint, ownerid bigint, providerid bigint, recurring boolean DEFAULT false, recurringtenureid bigint,
    remoteid text, schemetypeid bigint, seriesid bigint, sourceid bigint, targetdefinitionid bigint, wallettypeid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_plans (
    planid bigserial PRIMARY KEY, allowlinearity boolean DEFAULT false, description text, eligiblequantity numeric(18,4) DEFAULT 0,
    isdefault boolean DEFAULT false, isplandates boolean DEFAULT false, isprimary boolean DEFAULT false, isretantion boolean DEFAULT false,
    itemexcludedtags text, itemincludedtags text, latid bigint, lngid bigint, offerid bigint, ownerid bigint, planname text, planpriority int,
    planstatusid bigint, remoteid text, salesgearno numeric(18,4) DEFAULT 0, sourceid bigint, validfrom timestamp, validto timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_schemetype (
    schemetypeid bigserial PRIMARY KEY, schemename text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_incentivetypes (
    incentivetypeid bigserial PRIMARY KEY, incentivetypename text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_offerproviders (
    offerproviderid bigserial PRIMARY KEY, offerprovidername text, uniqueid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- 007 Offers: plan items, volume slabs, item payouts and tab-scheme targets (PlanItem, PlanVolume, ItemVolumePayout, TabSchemeContact)
CREATE TABLE IF NOT EXISTS galmeliotransact_planitems (
    planitemid bigserial PRIMARY KEY, itemid bigint, planid bigint, points numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_planvolumes (
    planvolumeid bigserial PRIMARY KEY, discounttype bigint, incentivename text, includedquantity numeric(18,4) DEFAULT 0,
    iscalculate boolean DEFAULT false, latid bigint, linearitypercent numeric(18,4) DEFAULT 0, linearityvalue numeric(18,4) DEFAULT 0, lngid bigint,
    maxpayout numeric(18,4) DEFAULT 0, minpayout numeric(18,4) DEFAULT 0, opayoutpercent numeric(18,4) DEFAULT 0, opayoutvalue numeric(18,4) DEFAULT 0,
    ownerid bigint, payoutpercent numeric(18,4) DEFAULT 0, payoutvalue numeric(18,4) DEFAULT 0, planid bigint, remoteid text, sourceid bigint,
    volume numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_itemvolumepayouts (
    itemvolumepayoutid bigserial PRIMARY KEY, description text, discount numeric(18,4) DEFAULT 0, inclusivequantity numeric(18,4) DEFAULT 0,
    isfoc boolean DEFAULT false, itemid bigint, planvolumeid bigint, quantity numeric(18,4) DEFAULT 0, recur numeric(18,4) DEFAULT 0,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_tabschemecontactdetails (
    tabschemecontactid bigserial PRIMARY KEY, actualtarget numeric(18,4) DEFAULT 0, contactid bigint, description text,
    displaytarget numeric(18,4) DEFAULT 0, latid bigint, lngid bigint, offerid bigint, ownerid bigint, planid bigint, planvolumeid bigint,
    remoteid text, sourceid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
