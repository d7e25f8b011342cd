-- Integrations (002 Busy, 013 GST, 018 Tally, 029 Transact Integrations): the tables their jobs read and write.
ALTER TABLE unibase_templates ADD COLUMN IF NOT EXISTS templateimageurl varchar(500);
CREATE TABLE IF NOT EXISTS unibase_templatesettings (
    templatesettingid bigserial PRIMARY KEY, objecttypeid bigint, additionalid bigint, installedappid bigint, templateid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
ALTER TABLE unibase_apilogs ADD COLUMN IF NOT EXISTS parentid varchar(100);
-- E-way bills (029) and their lookups.
CREATE TABLE IF NOT EXISTS galmeliotransact_supplytypes (
    supplytypeid bigserial PRIMARY KEY, supplytype varchar(10), supplytypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_subsupplytypes (
    subsupplytypeid bigint, supplytypeid bigint, subsupplytype varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_doctypes (
    doctypeid bigserial PRIMARY KEY, doctype bigint, subsupplytypeid bigint, doctypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_unittypes (
    unittypeid bigserial PRIMARY KEY, unittype varchar(20), unittypename varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_ewaybill (
    ewaybillid bigserial PRIMARY KEY, transactiontypeid bigint, supplytypeid bigint, subsupplytypeid bigint, doctypeid bigint,
    approxdistance bigint, frompincode bigint, topincode bigint, transporterdocdate timestamp, transporterdocno varchar(50),
    shiptogstin varchar(20), shiptotradename varchar(200), dispatchfromgstin varchar(20), dispatchfromtradename varchar(200),
    transporttypeid bigint, invoiceid bigint, dcid bigint, isdc boolean DEFAULT false, refid bigint,
    transportername varchar(200), transportergstin varchar(20), transporterid bigint, vehicleno varchar(20), vehicletype varchar(50),
    unittypeid bigint, transmode int, installedappid bigint, branchid bigint,
    ewaybillno varchar(20), ewaybilldate varchar(30), validupto varchar(30), cancelrmrk varchar(200), cancelrsncode int,
    cancelleddate timestamp, cancelled_date varchar(30), fromplace varchar(100), fromstatecode int, toplace varchar(100), tostatecode int,
    reasoncode int, reasonrem varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- error log of the platform (IRuleManager.SaveErrorLogAsync): e-invoice refresh failures and the like
CREATE TABLE IF NOT EXISTS unibase_errorlogs (
    errorlogid bigserial PRIMARY KEY, message text, source varchar(200), reference varchar(200), referenceid bigint, data text,
    createdby bigint, createddate timestamp, tenantid bigint);
-- GST return filing (013): the filing jobs, a log row a section of a return and one an invoice of it
CREATE TABLE IF NOT EXISTS galmeliotransact_gstintegrators (
    gstintegratorid bigserial PRIMARY KEY, integratorname varchar(200), returnperiod varchar(20), description text, gststatusid int,
    fromdate timestamp, todate timestamp, installedappid bigint, stageid bigint, stageupdateddate timestamp, latid varchar(50), lngid varchar(50),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_gstrshowlog (
    gstrlogid bigserial PRIMARY KEY, taxclassificationid int, note text, synclogstatusid int DEFAULT 0, returnperiod varchar(20), gstr1type varchar(20),
    gststatusid int, invoicetypeid int, gstintegratorid bigint, stageid bigint, stageupdateddate timestamp, pos varchar(10),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_gstrinvoicelog (
    gstlogid bigserial PRIMARY KEY, invoiceid bigint, gststatusid int, note text, gstintegratorid bigint, synclogstatusid int DEFAULT 0,
    invoiceno varchar(100), stageid bigint, returnperiod varchar(20), gstrlogid bigint, taxclassificationid int, fromgstno varchar(20), togstno varchar(20),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- the GSTIN's portal user name, sent as the username header of the return's calls
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS gstusername varchar(100);
-- the GSTIN's e-way bill (GSP) and e-invoice credentials, sent as the headers of those calls
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS ewbillgspusername varchar(100);
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS ewbillgsppassword varchar(100);
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS einvgstusername varchar(100);
ALTER TABLE galmeliocrm_gstindetails ADD COLUMN IF NOT EXISTS einvgstpassword varchar(100);
-- e-invoices (029): the IRN of an invoice and its portal acknowledgement; einvoicestatusid 1 Generated, 2 Cancelled
CREATE TABLE IF NOT EXISTS galmeliotransact_einvoice (
    einvoiceid bigserial PRIMARY KEY, invoiceid bigint, einvoicestatusid int, irn varchar(100), ackno varchar(50), ackdt timestamp,
    signedinvoice text, signedqrcode text, canceldate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- the item amounts of an e-invoice, read by savingeinvoiceitems into the e-invoice's item rows
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS assamt numeric(18,2);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS barcde varchar(50);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS cesamt numeric(18,2);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS cesnonadvlamt numeric(18,2);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS cesrt int;
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS cgstamt numeric(18,2);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS discount numeric(18,2);
ALTER TABLE galmeliotransact_einvoice ADD COLUMN IF NOT EXISTS freeqty int;
CREATE TABLE IF NOT EXISTS galmeliotransact_einvoiceitems (
    einvoiceitemid bigserial PRIMARY KEY, assamt numeric(18,2), barcode varchar(50), cesamt numeric(18,2), cesnonadvlamt numeric(18,2), cesrt int,
    cgstamt numeric(18,2), discount numeric(18,2), freeqty int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- the buyer's and seller's first address lines the IRN with e-way bill job copies onto the bill
ALTER TABLE galmeliotransact_ewaybill ADD COLUMN IF NOT EXISTS toaddr1 varchar(200);
ALTER TABLE galmeliotransact_ewaybill ADD COLUMN IF NOT EXISTS fromaddr1 varchar(200);
