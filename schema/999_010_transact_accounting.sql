-- last_value(x) as an aggregate over a group (LedgerManager's ledger tree: one row a ledger, with its group): the group's last value.
CREATE OR REPLACE FUNCTION fn_last_value_step(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT $2';
CREATE OR REPLACE AGGREGATE last_value(bigint) (SFUNC = fn_last_value_step, STYPE = bigint);
CREATE OR REPLACE AGGREGATE last_value(varchar) (SFUNC = fn_last_value_step, STYPE = varchar);
