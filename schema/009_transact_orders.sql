-- Orders (009_GalmelioTransactOrders): the tables its providers in the build write, columns the code names.
CREATE TABLE IF NOT EXISTS unibase_comments (
    commentid bigserial PRIMARY KEY, commentsubject text, parentid bigint, fromuserid bigint, refid bigint, refguid varchar(50), issystemgenerated boolean, commenttypeid int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
