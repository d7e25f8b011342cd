-- GST return sections (013): B2C small and large invoices, one row an invoice and tax rate, from the invoice's
-- journal lines under that rate, its GSTINs and the states of its bill-from and bill-to addresses.
CREATE OR REPLACE VIEW vw_bizgzetransact_b2cs AS
SELECT i.invoiceid, i.invoicetypeid, j.journalno AS invoiceno, j.journaldate AS invoicedate, j.taxclassificationid::int AS taxclassificationid,
    tg.rate, fromgst.gstinno AS fromgstno, togst.gstinno AS togstno, tostate.statecode || '-' || tostate.statename AS pos,
    CASE WHEN fromstate.stateid = tostate.stateid THEN 'INTRA' ELSE 'INTER' END AS supplytype, 'OE'::varchar AS modeofsupply, 'OE'::varchar AS type,
    sum(ji.rowtotal) AS taxablevalue, round(sum(ji.rowtotal) * tg.rate / 100, 2) AS taxamount,
    CASE WHEN fromstate.stateid = tostate.stateid THEN round(sum(ji.rowtotal) * tg.rate / 200, 2) ELSE 0 END AS cgst,
    CASE WHEN fromstate.stateid = tostate.stateid THEN round(sum(ji.rowtotal) * tg.rate / 200, 2) ELSE 0 END AS sgst,
    CASE WHEN fromstate.stateid = tostate.stateid THEN 0 ELSE round(sum(ji.rowtotal) * tg.rate / 100, 2) END AS igst,
    i.assessableamount + i.taxamount AS totalamount, ''::varchar AS cessamount, ''::varchar AS applicableoftaxrate, ''::varchar AS gstr1type, ''::varchar AS flag
FROM galmeliotransact_invoices i
JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid
JOIN galmeliotransact_journalentries je ON je.journalid = i.invoiceid
JOIN galmeliotransact_taxgroups tg ON tg.taxgroupid = je.taxgroupid
JOIN galmeliotransact_journalitems ji ON ji.journalentryid = je.journalentryid
LEFT JOIN galmeliocrm_contactaddress billfrom ON billfrom.contactaddressid = i.billfromaddressid
LEFT JOIN galmeliocrm_gstindetails fromgst ON fromgst.gstindetailid = billfrom.gstindetailid
LEFT JOIN galmeliocrm_cities fromcity ON fromcity.cityid = billfrom.cityid
LEFT JOIN galmeliocrm_districts fromdistrict ON fromdistrict.districtid = fromcity.districtid
LEFT JOIN galmeliocrm_states fromstate ON fromstate.stateid = fromdistrict.stateid
LEFT JOIN galmeliocrm_contactaddress billto ON billto.contactaddressid = i.billtoaddressid
LEFT JOIN galmeliocrm_gstindetails togst ON togst.gstindetailid = billto.gstindetailid
LEFT JOIN galmeliocrm_cities tocity ON tocity.cityid = billto.cityid
LEFT JOIN galmeliocrm_districts todistrict ON todistrict.districtid = tocity.districtid
LEFT JOIN galmeliocrm_states tostate ON tostate.stateid = todistrict.stateid
GROUP BY i.invoiceid, i.invoicetypeid, j.journalno, j.journaldate, j.taxclassificationid, tg.rate, fromgst.gstinno, togst.gstinno,
    tostate.statecode, tostate.statename, fromstate.stateid, tostate.stateid, i.assessableamount, i.taxamount;
CREATE OR REPLACE VIEW vw_galmeliotransact_b2cl AS SELECT * FROM vw_bizgzetransact_b2cs;
-- The HSN summary section: one row an invoice line with its HSN, unit, quantity, value and tax split by the states of
-- the invoice's bill-from and bill-to addresses.
CREATE OR REPLACE VIEW vw_galmeliotransact_hsn AS
SELECT i.invoiceid, i.invoicetypeid, j.journalno AS invoiceno, j.journaldate AS invoicedate, j.taxclassificationid::int AS taxclassificationid, ''::varchar AS gstr1type,
    fromgst.gstinno AS fromgstno, togst.gstinno AS togstno, uom.unitname AS uom, hsn.hsncode AS hsn,
    CASE WHEN fromdistrict.stateid = todistrict.stateid THEN 'INTRA' ELSE 'INTER' END AS supplytype, item.itemname AS displaytext,
    ji.quantity, ji.rowtotal, coalesce(ji.rowdiscount, 0) AS rowdiscount, ji.rowtotal - coalesce(ji.rowdiscount, 0) AS assessableamt, tg.rate,
    round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * tg.rate / 100, 2) AS taxamount, round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * tg.rate / 100, 2) AS taxamt,
    round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * (1 + tg.rate / 100), 2) AS totalamount,
    CASE WHEN fromdistrict.stateid = todistrict.stateid THEN round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * tg.rate / 200, 2) ELSE 0 END AS centraltaxamount,
    CASE WHEN fromdistrict.stateid = todistrict.stateid THEN round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * tg.rate / 200, 2) ELSE 0 END AS statetaxamount,
    CASE WHEN fromdistrict.stateid = todistrict.stateid THEN 0 ELSE round((ji.rowtotal - coalesce(ji.rowdiscount, 0)) * tg.rate / 100, 2) END AS integratedtaxamount,
    ss.refstatusid, product.inventorytypeid, coalesce(i.isobinvoice, false) AS isobinvoice, i.tenantid
FROM galmeliotransact_invoices i
JOIN galmeliotransact_journals j ON j.journalid = i.invoiceid
JOIN galmeliotransact_journalentries je ON je.journalid = i.invoiceid
JOIN galmeliotransact_taxgroups tg ON tg.taxgroupid = je.taxgroupid
JOIN galmeliotransact_journalitems ji ON ji.journalentryid = je.journalentryid
JOIN galmeliotransact_items item ON item.itemid = ji.itemid
JOIN galmeliotransact_products product ON product.productid = item.productid
LEFT JOIN galmeliotransact_hsns hsn ON hsn.hsnid = product.hsnid
LEFT JOIN galmeliotransact_unitofmeasurement uom ON uom.unitid = product.unitid
LEFT JOIN unibase_stages stage ON stage.stageid = i.stageid
LEFT JOIN unibase_stagestatus ss ON ss.stagestatusid = stage.stagestatusid
LEFT JOIN galmeliocrm_contactaddress billfrom ON billfrom.contactaddressid = i.billfromaddressid
LEFT JOIN galmeliocrm_gstindetails fromgst ON fromgst.gstindetailid = billfrom.gstindetailid
LEFT JOIN galmeliocrm_cities fromcity ON fromcity.cityid = billfrom.cityid
LEFT JOIN galmeliocrm_districts fromdistrict ON fromdistrict.districtid = fromcity.districtid
LEFT JOIN galmeliocrm_contactaddress billto ON billto.contactaddressid = i.billtoaddressid
LEFT JOIN galmeliocrm_gstindetails togst ON togst.gstindetailid = billto.gstindetailid
LEFT JOIN galmeliocrm_cities tocity ON tocity.cityid = billto.cityid
LEFT JOIN galmeliocrm_districts todistrict ON todistrict.districtid = tocity.districtid;
-- The nil-rated section: one row an invoice and tax rate, its value as nil-rated supplies when the rate is 0, under its
-- supply type (intra- or inter-state, to a registered buyer or a consumer).
CREATE OR REPLACE VIEW vw_galmeliotransact_nil AS
SELECT b.invoiceid, b.invoicetypeid, b.invoiceno, b.invoicedate, b.taxclassificationid, b.gstr1type, b.fromgstno, b.togstno, b.rate,
    CASE WHEN b.supplytype = 'INTRA' THEN 'INTRA' ELSE 'INTR' END || CASE WHEN coalesce(b.togstno, '') = '' THEN 'B2C' ELSE 'B2B' END AS supplytype,
    CASE WHEN b.rate = 0 THEN b.taxablevalue ELSE 0 END AS nilratedsupplies, 0 AS exemptedamount, 0 AS nongstsuppies,
    CASE WHEN b.rate = 0 AND b.supplytype = 'INTRA' AND coalesce(b.togstno, '') <> '' THEN b.taxablevalue ELSE 0 END AS intrab2b,
    CASE WHEN b.rate = 0 AND b.supplytype = 'INTRA' AND coalesce(b.togstno, '') = '' THEN b.taxablevalue ELSE 0 END AS intrab2c,
    CASE WHEN b.rate = 0 AND b.supplytype = 'INTER' AND coalesce(b.togstno, '') <> '' THEN b.taxablevalue ELSE 0 END AS intrb2b,
    CASE WHEN b.rate = 0 AND b.supplytype = 'INTER' AND coalesce(b.togstno, '') = '' THEN b.taxablevalue ELSE 0 END AS intrb2c
FROM vw_bizgzetransact_b2cs b;
-- The credit/debit note section: one row a note (a return invoice) with the invoice it refers to, its GSTINs, place
-- of supply and value.
CREATE OR REPLACE VIEW vw_galmeliotransact_gstcrdrnotedetails AS
SELECT cn.invoiceid, cn.invoicetypeid, it.invoicetypename, cnj.journalno AS salesreturnnumber, cnj.journaldate AS returndate,
    coalesce(orig.journalno, cnj.journalno) AS invoiceno, coalesce(orig.journaldate, cnj.journaldate) AS invoicedate, cnj.taxclassificationid::int AS taxclassificationid,
    fromgst.gstinno AS fromgstno, togst.gstinno AS togstno, tostate.statecode || '-' || tostate.statename AS placeofsupply,
    'N'::varchar AS reversecharge, cn.assessableamount + cn.taxamount AS totalamount
FROM galmeliotransact_invoices cn
JOIN galmeliotransact_journals cnj ON cnj.journalid = cn.invoiceid
LEFT JOIN galmeliotransact_journals orig ON orig.journalid = cn.refinvoiceid
LEFT JOIN galmeliotransact_invoicetypes it ON it.invoicetypeid = cn.invoicetypeid
LEFT JOIN galmeliocrm_contactaddress billfrom ON billfrom.contactaddressid = cn.billfromaddressid
LEFT JOIN galmeliocrm_gstindetails fromgst ON fromgst.gstindetailid = billfrom.gstindetailid
LEFT JOIN galmeliocrm_contactaddress billto ON billto.contactaddressid = cn.billtoaddressid
LEFT JOIN galmeliocrm_gstindetails togst ON togst.gstindetailid = billto.gstindetailid
LEFT JOIN galmeliocrm_cities tocity ON tocity.cityid = billto.cityid
LEFT JOIN galmeliocrm_districts todistrict ON todistrict.districtid = tocity.districtid
LEFT JOIN galmeliocrm_states tostate ON tostate.stateid = todistrict.stateid;
