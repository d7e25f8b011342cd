-- Payroll (020): the platform's stage tables under the older names the given SQL uses, and the salary pivot.
CREATE OR REPLACE VIEW ellano_stages AS SELECT * FROM unibase_stages;
CREATE OR REPLACE VIEW ellano_stagestatus AS SELECT * FROM unibase_stagestatus;
-- generate_salary_pivot(): each pay-run employee's salary components turned into one row, the amounts keyed by
-- payslip name (the summary a pay run's approval or closing rebuilds over all pay runs).
CREATE OR REPLACE FUNCTION generate_salary_pivot()
RETURNS TABLE (payrunid bigint, payrunemployeeid bigint, employeeid bigint, components jsonb, total numeric)
LANGUAGE sql STABLE AS $$
    SELECT pe.payrunid, pe.payrunemployeeid, pe.employeeid,
           jsonb_object_agg(replace(coalesce(sc.payslipname, sc.salarycomponentid::text), ' ', ''), coalesce(prc.amount, prc.earningamount, 0)),
           sum(coalesce(prc.amount, prc.earningamount, 0))
    FROM galmeliopayroll_payrunemployees pe
    JOIN galmeliopayroll_payrunemployeesalarycomponents prc ON prc.payrunemployeeid = pe.payrunemployeeid
    JOIN galmeliopayroll_salarycomponents sc ON sc.salarycomponentid = prc.salarycomponentid
    GROUP BY pe.payrunid, pe.payrunemployeeid, pe.employeeid
$$;
