-- Price lists (022_GalmelioTransactPriceLists): the tables their jobs read and write, columns the code names.
CREATE TABLE IF NOT EXISTS galmeliotransact_pricelists (
    pricelistid bigserial PRIMARY KEY, pricelistname varchar(200), pricelistdate timestamp, isdefault boolean DEFAULT false, lobid bigint, code varchar(100), seriesid bigint,
    description text, ispoints boolean DEFAULT false, remoteid varchar(100), installedappid bigint, averageprice numeric(18,4),
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_pricevalues (
    pricevalueid bigserial PRIMARY KEY, pricelistid bigint, itemid bigint, listprice numeric(18,4) DEFAULT 0, purchaseprice numeric(18,4) DEFAULT 0, packprice numeric(18,4) DEFAULT 0,
    pieceprice numeric(18,4) DEFAULT 0, contactid bigint, mrpid bigint, mrp numeric(18,4) DEFAULT 0, pricestatusid bigint, excise numeric(18,4) DEFAULT 0, excisepercent numeric(18,4) DEFAULT 0,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_pricecodes (
    pricecodeid bigserial PRIMARY KEY, pricecodename varchar(200), description text, lobid bigint, code varchar(100), seriesid bigint, percentage numeric(18,4), fixedvalue numeric(18,4),
    isitemwise boolean DEFAULT false, roundingid int DEFAULT 0, taxinclusive boolean DEFAULT false, includeexcise boolean DEFAULT false, installedappid bigint,
    latid varchar(50), lngid varchar(50), sourceid bigint, ownerid bigint, remoteid varchar(100),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_customprices (
    custompriceid bigserial PRIMARY KEY, pricecodeid bigint, pricevalue numeric(18,4) DEFAULT 0, pricelistid bigint, itemid bigint, pricestatusid bigint, pricevalueid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_mrps (
    mrpid bigserial PRIMARY KEY, mrp numeric(18,4), itemid bigint, fromdate timestamp, todate timestamp, mrpquantity numeric(18,4), itemdcid bigint, batchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
