-- 017 (CRM contacts): views, after every table.
-- The older name of the place table that CityPreActionprovider reads a form's state by id from (over the states).
CREATE OR REPLACE VIEW galmelio_country AS SELECT s.stateid AS id, s.* FROM galmeliocrm_states s;
-- The organizations the organization autocomplete (OrganizationManager.AutoOrganizationAsync) offers: each with its contact's name.
CREATE OR REPLACE VIEW vw_galmeliopaybacks_organizationautocompleteinfo AS
SELECT o.organizationid, c.contactname AS organizationname
FROM galmeliocrm_organizations o JOIN galmeliocrm_contacts c ON c.contactid = o.organizationid;
