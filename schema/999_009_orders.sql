-- Orders (009): views and procedures, after every table.
-- vw_galmeliotransact_invoiceinfo: an invoice with its journal's total and date, as the customer's credit health and sales frequency
-- (OrderManager.Members.cs) read them.
CREATE OR REPLACE VIEW vw_galmeliotransact_invoiceinfo AS
    SELECT i.invoiceid, i.organizationid, i.orgcontactid, j.totalamount, coalesce(i.paidamount, 0) AS paidamount, i.duedate, j.journaldate AS invoicedate,
           i.lastupdateddate, j.tenantid
    FROM galmeliotransact_invoices i
    JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid;
-- The template token maintenance (OrderManager refreshtokens, replacetokens, updatetokenstolowercase) over the communication templates'
-- text; v_templateids is a comma-separated list of template ids, empty for every template.
CREATE OR REPLACE FUNCTION fn_template_ids_match(v_templateid bigint, v_templateids text) RETURNS boolean
LANGUAGE sql IMMUTABLE AS $$
    SELECT coalesce(v_templateids, '') = '' OR v_templateid::text = ANY (string_to_array(replace(v_templateids, ' ', ''), ','));
$$;
-- sp_refresh_tokens: lists anew the tokens each template's text holds (a token no longer in the text is dropped, a new one added).
CREATE OR REPLACE PROCEDURE sp_refresh_tokens(v_templateids text DEFAULT '')
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM templatetext_tokens k USING galmeliocommunications_templates t
    WHERE k.templateid = t.templateid AND fn_template_ids_match(t.templateid, v_templateids)
      AND position(k.token IN coalesce(t.templatetext, '')) = 0;
    INSERT INTO templatetext_tokens (templateid, token, updateddate, createddate, tenantid, statusid)
    SELECT DISTINCT t.templateid, m[1], now(), now(), t.tenantid, 1
    FROM galmeliocommunications_templates t, regexp_matches(coalesce(t.templatetext, ''), '(\{\{[^{}]+\}\})', 'g') AS m
    WHERE fn_template_ids_match(t.templateid, v_templateids)
      AND NOT EXISTS (SELECT 1 FROM templatetext_tokens k WHERE k.templateid = t.templateid AND k.token = m[1]);
END $$;
-- sp_replacetokens: replaces v_fromvalue by v_tovalue in the named template columns (v_columns, comma-separated; the template text
-- when none); with no values given, replaces each token by the new token stored for it and keeps the stored token in step.
CREATE OR REPLACE PROCEDURE sp_replacetokens(v_fromvalue text DEFAULT '', v_tovalue text DEFAULT '', v_templateids text DEFAULT '', v_columns text DEFAULT 'templatetext')
LANGUAGE plpgsql AS $$
DECLARE
    col text;
    k record;
BEGIN
    IF coalesce(v_fromvalue, '') <> '' THEN
        FOREACH col IN ARRAY string_to_array(replace(coalesce(nullif(v_columns, ''), 'templatetext'), ' ', ''), ',') LOOP
            EXECUTE format('UPDATE galmeliocommunications_templates SET %I = replace(%I, $1, $2), lastupdateddate = now() WHERE fn_template_ids_match(templateid, $3)', col, col)
                USING v_fromvalue, coalesce(v_tovalue, ''), v_templateids;
        END LOOP;
    ELSE
        FOR k IN SELECT * FROM templatetext_tokens WHERE coalesce(newtoken, '') <> '' AND newtoken <> token AND fn_template_ids_match(templateid, v_templateids) LOOP
            UPDATE galmeliocommunications_templates SET templatetext = replace(templatetext, k.token, k.newtoken), lastupdateddate = now() WHERE templateid = k.templateid;
            UPDATE templatetext_tokens SET token = k.newtoken, updateddate = now() WHERE tokenid = k.tokenid;
        END LOOP;
    END IF;
END $$;
-- sp_updatetokenstolowercase: writes every token of the templates' text in lower case.
CREATE OR REPLACE PROCEDURE sp_updatetokenstolowercase(v_templateids text DEFAULT '')
LANGUAGE plpgsql AS $$
DECLARE
    k record;
BEGIN
    FOR k IN SELECT DISTINCT t.templateid, m[1] AS token
             FROM galmeliocommunications_templates t, regexp_matches(coalesce(t.templatetext, ''), '(\{\{[^{}]+\}\})', 'g') AS m
             WHERE fn_template_ids_match(t.templateid, v_templateids) AND m[1] <> lower(m[1]) LOOP
        UPDATE galmeliocommunications_templates SET templatetext = replace(templatetext, k.token, lower(k.token)), lastupdateddate = now() WHERE templateid = k.templateid;
    END LOOP;
    UPDATE templatetext_tokens SET token = lower(token), updateddate = now() WHERE token <> lower(token) AND fn_template_ids_match(templateid, v_templateids);
END $$;
-- cash_words(numeric): an amount in words in the Indian grouping (crore, lakh, thousand, hundred), in rupees and paise, as the order
-- print's itemamountinwords_ind reads it.
CREATE OR REPLACE FUNCTION fn_number_words_below_thousand(n int) RETURNS text
LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    ones text[] := ARRAY['one','two','three','four','five','six','seven','eight','nine','ten','eleven','twelve','thirteen','fourteen','fifteen',
                         'sixteen','seventeen','eighteen','nineteen'];
    tens text[] := ARRAY['', 'twenty','thirty','forty','fifty','sixty','seventy','eighty','ninety'];
    words text := '';
BEGIN
    IF n >= 100 THEN
        words := ones[n / 100] || ' hundred';
        n := n % 100;
    END IF;
    IF n >= 20 THEN
        words := trim(words || ' ' || tens[n / 10]);
        n := n % 10;
    END IF;
    IF n > 0 THEN
        words := trim(words || ' ' || ones[n]);
    END IF;
    RETURN words;
END $$;
CREATE OR REPLACE FUNCTION cash_words(amount numeric) RETURNS text
LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE
    whole bigint := trunc(abs(coalesce(amount, 0)));
    paise int := round((abs(coalesce(amount, 0)) - trunc(abs(coalesce(amount, 0)))) * 100);
    words text := '';
BEGIN
    IF whole >= 10000000 THEN
        words := cash_words_group(whole / 10000000) || ' crore';
        whole := whole % 10000000;
    END IF;
    IF whole >= 100000 THEN
        words := trim(words || ' ' || fn_number_words_below_thousand((whole / 100000)::int) || ' lakh');
        whole := whole % 100000;
    END IF;
    IF whole >= 1000 THEN
        words := trim(words || ' ' || fn_number_words_below_thousand((whole / 1000)::int) || ' thousand');
        whole := whole % 1000;
    END IF;
    IF whole > 0 THEN
        words := trim(words || ' ' || fn_number_words_below_thousand(whole::int));
    END IF;
    IF words = '' THEN
        words := 'zero';
    END IF;
    words := words || ' rupees and ' || CASE WHEN paise = 0 THEN 'zero' ELSE fn_number_words_below_thousand(paise) END || ' paise';
    RETURN upper(left(words, 1)) || substr(words, 2);
END $$;
-- The crores themselves in words (a crore of crores is written as crores of the lower groups).
CREATE OR REPLACE FUNCTION cash_words_group(n bigint) RETURNS text
LANGUAGE sql IMMUTABLE AS $$
    SELECT lower(regexp_replace(cash_words(n::numeric), ' rupees and .*$', ''));
$$;
-- cash_words(numeric, currency): the amount in words in the currency's name (the platform's words of a money amount, its dollars and
-- cents named after the currency), as the order print's itemamountinwords_currency reads it.
CREATE OR REPLACE FUNCTION cash_words(amount numeric, v_currencyid bigint) RETURNS text
LANGUAGE sql STABLE AS $$
    SELECT replace(cash_words(coalesce(amount, 0)::money), 'dollars', coalesce((SELECT lower(currencyname) FROM unibase_currency WHERE currencyid = v_currencyid), 'dollars'));
$$;
-- The quantities of each order line on its delivery challans, one view a challan type (inward 1, outward 2, claim inward 3,
-- claim outward 4; rejected challan lines left out), as the order item quantity summary (OrderItemQuantitySummary) reads them:
-- what the challans carry, what was delivered, damaged, and missing (carried, neither delivered nor damaged).
CREATE OR REPLACE VIEW vw_galmeliotransact_orderiteminward AS
    SELECT di.orderitemid, sum(coalesce(di.in_deliveredqty, 0)) AS inward_deliveredqty, sum(coalesce(di.in_quantity, 0)) AS inward_quantity,
           sum(coalesce(di.in_quantity, 0) - coalesce(di.in_deliveredqty, 0) - coalesce(di.in_damagedqty, 0)) AS inward_missing
    FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs d ON d.dcid = di.dcid
    WHERE d.dctypeid = 1 AND coalesce(di.dcitemstatusid, 0) <> 2 GROUP BY di.orderitemid;
CREATE OR REPLACE VIEW vw_galmeliotransact_orderitemoutward AS
    SELECT di.orderitemid, sum(coalesce(di.out_deliveredqty, 0)) AS outward_deliveredqty, sum(coalesce(di.out_quantity, 0)) AS outward_quantity,
           sum(coalesce(di.out_damagedqty, 0)) AS outward_damaged,
           sum(coalesce(di.out_quantity, 0) - coalesce(di.out_deliveredqty, 0) - coalesce(di.out_damagedqty, 0)) AS outward_missing
    FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs d ON d.dcid = di.dcid
    WHERE d.dctypeid = 2 AND coalesce(di.dcitemstatusid, 0) <> 2 GROUP BY di.orderitemid;
CREATE OR REPLACE VIEW vw_galmeliotransact_orderitemclaiminward AS
    SELECT di.orderitemid, sum(coalesce(di.in_deliveredqty, 0)) AS claiminward_deliveredqty, sum(coalesce(di.in_quantity, 0)) AS claiminward_quantity
    FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs d ON d.dcid = di.dcid
    WHERE d.dctypeid = 3 AND coalesce(di.dcitemstatusid, 0) <> 2 GROUP BY di.orderitemid;
CREATE OR REPLACE VIEW vw_galmeliotransact_orderitemclaimoutward AS
    SELECT di.orderitemid, sum(coalesce(di.out_deliveredqty, 0)) AS claimoutward_deliveredqty, sum(coalesce(di.out_quantity, 0)) AS claimoutward_quantity
    FROM galmeliotransact_dcitems di JOIN galmeliotransact_dcs d ON d.dcid = di.dcid
    WHERE d.dctypeid = 4 AND coalesce(di.dcitemstatusid, 0) <> 2 GROUP BY di.orderitemid;
-- galmeliotransact_tenantwisepurchaseplancalculations: the purchase plan calculations of an estimate's item over all branches of a
-- tenant (the branches' calculations as one list), as GetTenantWisePurchasePlanCalculationsAsync reads them.
CREATE OR REPLACE VIEW galmeliotransact_tenantwisepurchaseplancalculations AS
    SELECT estimateid, itemid, tenant_id, max(itemname) AS itemname, max(sku) AS sku,
           '[' || string_agg(coalesce(calculations, 'null'), ',' ORDER BY branch_id) || ']' AS calculations
    FROM galmeliotransact_purchaseplancalculations
    GROUP BY estimateid, itemid, tenant_id;
-- sp_convert_estimate_or_opportunity_to_order: makes a sales order of an estimate (v_ordertype 7, a sales estimate) or of an opportunity
-- (any other type) with its lines, in the stage v_stageid (its app and status), referring back to the document it came from.
CREATE OR REPLACE PROCEDURE sp_convert_estimate_or_opportunity_to_order(v_pkid bigint, v_ordertype bigint, v_stageid bigint)
LANGUAGE plpgsql AS $$
DECLARE
    v_orderid bigint;
    v_appid bigint;
    v_refstatusid int;
BEGIN
    SELECT s.installedappid, ss.refstatusid INTO v_appid, v_refstatusid
    FROM unibase_stages s LEFT JOIN unibase_stagestatus ss ON ss.stagestatusid = s.stagestatusid WHERE s.stageid = v_stageid;
    IF v_ordertype = 7 THEN
        INSERT INTO galmeliotransact_orders (orderno, ordertypeid, orderdate, organizationid, orgcontactid, lobid, branchid, companyid, seriesid, salespersonid,
            billingaddressid, shippingaddressid, shipfromaddressid, billfromaddressid, paymenttermid, pricelistid, currencyid, conversionrate, istaxinclusive,
            totalamount, taxamount, discountamount, terms, description, refestimateid, refopportunityid, stageid, orderstatusid, installedappid,
            createddate, lastupdateddate, tenantid, versionguid, statusid)
        SELECT e.estimateno, 1, now(), e.organizationid, e.orgcontactid, e.lobid, e.branchid, e.companyid, e.seriesid, e.salespersonid,
            e.billingaddressid, e.shippingaddressid, e.shipfromaddressid, e.billingaddressid, e.paymenttermid, e.pricelistid, e.currencyid, e.conversionrate, e.istaxinclusive,
            e.totalamount, e.taxamount, e.discountamount, e.terms, e.description, e.estimateid, e.opportunityid, v_stageid, v_refstatusid, v_appid,
            now(), now(), e.tenantid, gen_random_uuid()::text, 1
        FROM galmeliotransact_estimates e WHERE e.estimateid = v_pkid
        RETURNING orderid INTO v_orderid;
        INSERT INTO galmeliotransact_orderitems (orderid, itemid, description, quantity, unitprice, discountpercent, discountvalue, rowdiscount, rowtotal, taxtotal,
            taxgroupid, packs, pieces, isfoc, parentid, pricetypeid, pricelistid, refitemids, createddate, lastupdateddate, tenantid, versionguid, statusid)
        SELECT v_orderid, ei.itemid, ei.description, ei.quantity, ei.unitprice, ei.discountpercent, ei.discountvalue, ei.rowdiscount, ei.rowtotal, ei.taxtotal,
            ei.taxgroupid, ei.packs, ei.pieces, coalesce(ei.isfoc, false), coalesce(ei.parentid, 0), coalesce(ei.pricetypeid, 0), coalesce(ei.pricelistid, 0), ei.refitemids,
            now(), now(), ei.tenantid, gen_random_uuid()::text, 1
        FROM galmeliotransact_estimateitems ei WHERE ei.estimateid = v_pkid AND coalesce(ei.statusid, 1) = 1 ORDER BY ei.estimateitemid;
    ELSE
        INSERT INTO galmeliotransact_orders (orderno, ordertypeid, orderdate, organizationid, lobid, branchid, companyid, seriesid, salespersonid,
            billingaddressid, shippingaddressid, shipfromaddressid, currencyid, conversionrate, istaxinclusive, totalamount, taxamount, discountamount,
            refopportunityid, stageid, orderstatusid, installedappid, createddate, lastupdateddate, tenantid, versionguid, statusid)
        SELECT o.opportunityno, 1, now(), o.organizationid, o.lobid, o.branchid, o.companyid, o.seriesid, o.salespersonid,
            o.billingaddressid, o.shippingaddressid, o.shipfromaddressid, o.currencyid, o.conversionrate, o.istaxinclusive, o.totalamount, o.taxamount, o.discountamount,
            o.opportunityid, v_stageid, v_refstatusid, v_appid, now(), now(), o.tenantid, gen_random_uuid()::text, 1
        FROM galmeliotransact_opportunities o WHERE o.opportunityid = v_pkid
        RETURNING orderid INTO v_orderid;
        INSERT INTO galmeliotransact_orderitems (orderid, itemid, description, quantity, unitprice, discountpercent, discountvalue, rowdiscount, rowtotal, taxtotal,
            taxgroupid, packs, pieces, isfoc, parentid, pricetypeid, refitemids, createddate, lastupdateddate, tenantid, versionguid, statusid)
        SELECT v_orderid, oi.itemid, oi.description, oi.quantity, oi.unitprice, oi.discountpercent, oi.discountvalue, oi.rowdiscount, oi.rowtotal, oi.taxtotal,
            oi.taxgroupid, oi.packs, oi.pieces, coalesce(oi.isfoc, false), coalesce(oi.parentid, 0), coalesce(oi.pricetypeid, 0), oi.refitemids,
            now(), now(), oi.tenantid, gen_random_uuid()::text, 1
        FROM galmeliotransact_opportunityitems oi WHERE oi.opportunityid = v_pkid AND coalesce(oi.statusid, 1) = 1 ORDER BY oi.opportunityitemid;
    END IF;
END $$;
