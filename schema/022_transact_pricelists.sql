-- Price lists (022_GalmelioTransactPriceLists): the tables their jobs read and write, columns the code names.
CREATE TABLE IF NOT EXISTS galmeliotransact_mrps (
    mrpid bigserial PRIMARY KEY, mrp numeric(18,4), itemid bigint, fromdate timestamp, todate timestamp, quantity numeric(18,4), mrpquantity numeric(18,4), itemdcid bigint, batchid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
