-- Paybacks (031): the organization lookup (017 GetOrganizationAsync) also matches an organization by its
-- OrgContactId (Organization.Property), which the loyalty-points scan calls.
ALTER TABLE galmeliocrm_organizations ADD COLUMN IF NOT EXISTS orgcontactid bigint;
