-- Columns the CRM routes (001_GalmelioCRMRoutes) read on tables created by earlier files.
-- The route a customer address is on and its place in the route (ContactAddressEntity; getassignedroute reads them).
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS routeid bigint;
ALTER TABLE galmeliocrm_contactaddress ADD COLUMN IF NOT EXISTS routeindex int;
