-- Orders (009_GalmelioTransactOrders): the tables its providers in the build write, columns the code names.
CREATE TABLE IF NOT EXISTS unibase_comments (
    commentid bigserial PRIMARY KEY, commentsubject text, parentid bigint, fromuserid bigint, refid bigint, refguid varchar(50), issystemgenerated boolean, commenttypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentgatewaytransaction (
    paymentgatewaytransactionid bigserial PRIMARY KEY, contactid bigint, refid bigint, refno varchar(100), orderstatus varchar(50), ref_transactionid varchar(100),
    paymentresponse text, currencyvalue varchar(50), totalorderamount numeric, paymentlink text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS unibase_auditprocess (
    auditprocessid bigserial PRIMARY KEY, oldentity text, newentity text, tablename varchar(200), transactionid varchar(100), authtoken text, refguid varchar(50),
    refid bigint, syncstatusid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliotransact_purchaseplancalculations (
    purchaseplancalculationid bigserial PRIMARY KEY, estimateid bigint, itemid bigint, tenant_id bigint, branch_id bigint, itemname varchar(500), sku varchar(200), calculations text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
