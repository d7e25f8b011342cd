-- CRM routes (001_GalmelioCRMRoutes) and the CRM tables they read: columns the code names.
CREATE TABLE IF NOT EXISTS galmeliocrm_contacts (
    contactid bigserial PRIMARY KEY, contactname varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_contactaddress (
    contactaddressid bigserial PRIMARY KEY, contactid bigint, aliasname varchar(200), addressname varchar(200), addressline1 varchar(500), addressline2 varchar(500),
    addrlatd varchar(50), addrlgtd varchar(50), geotaggeddate timestamp, cityid bigint, zipcode varchar(20), bizcontactid bigint, landmark varchar(200),
    defaulttransporterid bigint, assignedportalid bigint, gstindetailid bigint, iscashcustomer boolean, isgpslock boolean DEFAULT false, gpslockeddate timestamp,
    latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid int, ipaddress varchar(50), deviceid varchar(100), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_routedefinition (
    routedefinitionid bigserial PRIMARY KEY, routename varchar(200), code varchar(50), employeeid bigint, schedulertypeid int, schedulerdate text, seriesid bigint, inactiveroute boolean,
    latid varchar(50), lngid varchar(50), ownerid bigint, remoteid varchar(100), sourceid int, ipaddress varchar(50), deviceid varchar(100), installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_routeschedule (
    routescheduleid bigserial PRIMARY KEY, routeid bigint, scheduledate timestamp, assignedto bigint, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_routeaddresses (
    routeaddressid bigserial PRIMARY KEY, routeid bigint, contactaddressid bigint, routeindex int,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_changeroutemanagerdefinition (
    routemanagerdefinitionid bigserial PRIMARY KEY, routemanagerdefinitiontypeid int, olddsrid bigint, newdsrid bigint, fromdate timestamp, todate timestamp, stageid bigint, issystemlock boolean,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_changeroutemanager (
    routemanagerid bigserial PRIMARY KEY, routemanagerdefinitionid bigint, routemanagerdefinitiontypeid int, routeid bigint, refid bigint, routename varchar(200),
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliogpstracking_trips (
    tripid bigserial PRIMARY KEY, contactid bigint, toaddressid bigint, tripstatusid int, startdate timestamp, enddate timestamp, reacheddate timestamp,
    refguid varchar(50), refid bigint, tripgroupid bigint, visitcount int, stageid bigint, distance numeric(18,2), remarks text, installedappid bigint,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliogpstracking_triplogs (
    triplogid bigserial PRIMARY KEY, tripid bigint, triplogstatusid int, checkintime timestamp, checkouttime timestamp, imageurl text,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliogpstracking_tripgroups (
    tripgroupid bigserial PRIMARY KEY, tripgroupstatusid int, startdate timestamp,
    createdby bigint, createddate timestamp, lastupdatedby bigint, lastupdateddate timestamp, tenantid bigint, versionguid varchar(50), statusid int DEFAULT 1);
-- The places an address joins (Galmelio.CRM.Places.Infos.Address).
CREATE TABLE IF NOT EXISTS galmeliocrm_countries (countryid bigserial PRIMARY KEY, countryname varchar(100), tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_states (stateid bigserial PRIMARY KEY, statename varchar(100), statecode varchar(10), countryid bigint, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_districts (districtid bigserial PRIMARY KEY, districtname varchar(100), stateid bigint, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_cities (cityid bigserial PRIMARY KEY, cityname varchar(100), districtid bigint, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_gstindetails (gstindetailid bigserial PRIMARY KEY, gstinno varchar(20), istodateundefined boolean DEFAULT false, tenantid bigint, statusid int DEFAULT 1);
CREATE TABLE IF NOT EXISTS galmeliocrm_routeslog (
    routeslogid bigserial PRIMARY KEY, logtypeid int, routeid bigint, oldvalue text, refid bigint, createdby bigint, createddate timestamp DEFAULT now());

-- The routes log row, with its creator.
CREATE OR REPLACE PROCEDURE sp_saverouteslog(p_logtypeid int, p_routeid bigint, p_oldvalue text, p_refid bigint, p_createdby bigint)
LANGUAGE sql AS $$
    INSERT INTO galmeliocrm_routeslog (logtypeid, routeid, oldvalue, refid, createdby) VALUES (p_logtypeid, p_routeid, p_oldvalue, p_refid, p_createdby);
$$;

-- Copies the customer addresses of one route to another.
CREATE OR REPLACE PROCEDURE sp_routes_mapcustomers(p_oldrouteid bigint, p_newrouteid bigint)
LANGUAGE sql AS $$
    INSERT INTO galmeliocrm_routeaddresses (routeid, contactaddressid, routeindex, createddate, statusid)
    SELECT p_newrouteid, contactaddressid, routeindex, now(), 1 FROM galmeliocrm_routeaddresses WHERE routeid = p_oldrouteid AND statusid = 1;
$$;

-- Whether another manager change (not this definition) already covers the route in the period.
CREATE OR REPLACE FUNCTION fn_getroutemanager_routeids(p_routeid bigint, p_fromdate timestamp, p_todate timestamp, p_routemanagerdefinitionid bigint)
RETURNS boolean LANGUAGE sql AS $$
    SELECT EXISTS (SELECT 1 FROM galmeliocrm_changeroutemanager crm
        JOIN galmeliocrm_changeroutemanagerdefinition d ON d.routemanagerdefinitionid = crm.routemanagerdefinitionid
        WHERE crm.routeid = p_routeid AND crm.statusid = 1 AND d.routemanagerdefinitionid <> p_routemanagerdefinitionid
          AND d.fromdate::date <= p_todate::date AND d.todate::date >= p_fromdate::date);
$$;

-- Whether a trip to this contact address on this route was already started by the user on the day.
CREATE OR REPLACE FUNCTION fn_istripexists(p_contactid bigint, p_contactaddressid bigint, p_routeid bigint, p_userid bigint, p_date timestamp)
RETURNS boolean LANGUAGE sql AS $$
    SELECT EXISTS (SELECT 1 FROM galmeliogpstracking_trips WHERE contactid = p_contactid AND toaddressid = p_contactaddressid
        AND refid = p_routeid AND createdby = p_userid AND startdate::date = p_date::date);
$$;
