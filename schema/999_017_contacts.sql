-- 017 (CRM contacts): views, after every table.
-- The older name of the place table that CityPreActionprovider reads a form's state by id from (over the states).
CREATE OR REPLACE VIEW galmelio_country AS SELECT s.stateid AS id, s.* FROM galmeliocrm_states s;
