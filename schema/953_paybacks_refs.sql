-- Paybacks (031): the organization lookup (017 GetOrganizationAsync) also matches an organization by its
-- OrgContactId (Organization.Property), which the loyalty-points scan calls.
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS orgcontactid bigint;
-- Coupon generation without GRN (CouponGenerationWithoutGRNPostActionProvider) generates the item's serial
-- numbers by its serial number settings (021's table; created there, here only when missing).
CREATE TABLE IF NOT EXISTS galmeliotransact_serialnumbersettings (snoseriessettingid bigserial PRIMARY KEY);
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS itemid bigint;
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS snoseriesid bigint;
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS seriestypeid int DEFAULT 0;
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS stageid bigint;
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS statusid int DEFAULT 1;
ALTER TABLE galmeliotransact_serialnumbersettings ADD COLUMN IF NOT EXISTS tenantid bigint;
