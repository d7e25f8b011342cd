-- TM Targets (027): procedures the target manager calls.

-- updateapputilityprocedure: refreshes the day's achievements of the counting target providers (those
-- whose achievement is a Count, every calculated type but 1, the Sum, as the breakup columns are built):
-- for each definition of such a provider that runs today and has its breakup columns, its
-- targetsvsachieve rows are deleted and rebuilt by the provider's UpdateTargetQuery, its placeholders
-- filled from the definition as the target action providers fill them.
CREATE OR REPLACE PROCEDURE galmeliomobil_utilityproviders_count_day()
LANGUAGE plpgsql AS $$
DECLARE
    d record;
    q text;
BEGIN
    FOR d IN
        SELECT td.targetdefinitionid, td.breakuptenureid, td.tagparentid, td.breakupcolumns, td.breakupachievedcolumns, tp.updatetargetquery
        FROM galmeliotm_targetdefinitions td
        JOIN galmeliotm_targetproviders tp ON tp.targetproviderid = td.providerid
        WHERE COALESCE(tp.calculatedtype, 0) <> 1
          AND current_date BETWEEN td.fromdate::date AND td.todate::date
          AND COALESCE(td.breakupcolumns, '') <> '' AND COALESCE(tp.updatetargetquery, '') <> ''
        ORDER BY td.targetdefinitionid
    LOOP
        DELETE FROM galmeliotm_targetsvsachieve WHERE targetdefinitionid = d.targetdefinitionid;
        q := replace(d.updatetargetquery, '{{breakupAchievedcolumns}}', COALESCE(d.breakupachievedcolumns, ''));
        q := replace(q, '{{breakupcolumns}}', rtrim(d.breakupcolumns, ','));
        q := replace(q, '{{TargetDefinitionId}}', d.targetdefinitionid::text);
        q := replace(q, '{{Breakuptenuretypeid}}', COALESCE(d.breakuptenureid, 0)::text);
        q := replace(q, '{{TagParentid}}', COALESCE(d.tagparentid, 0)::text);
        q := replace(q, '{{InvoiceTypeId}}', '0');
        EXECUTE q;
    END LOOP;
END $$;
