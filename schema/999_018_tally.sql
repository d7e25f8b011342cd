-- Older names of the platform's tables that 029's Payment and Journal queries use (018 Tally, 002 Busy exports).
CREATE OR REPLACE VIEW ellano_series AS SELECT * FROM unibase_series;
CREATE OR REPLACE VIEW ellano_installedapps AS SELECT * FROM unibase_installedapps;
