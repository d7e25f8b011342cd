/*
 * Describes one printable invoice row and the query that produces it. GetQuery builds a single
 * select over the invoices table. It joins the journal row sharing the invoice id, branch,
 * company, stage, line of business and salesperson, the bill-to, bill-from, ship-to and ship-from
 * addresses with their place chains, GSTIN details, delivery challan, order, offer, TCS tax code,
 * e-invoice and e-way bill rows. It formats dates, substitutes 'Un Registered' for missing GSTINs
 * and splits tax between SGST, CGST and IGST in SQL, so the properties mostly receive finished
 * values. The Property enum, __TableName and GetDefaultSort describe the same data to filtering
 * and sorting code.
 */
using System;
using System.Xml.Serialization;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
namespace Galmelio.Transact.Invoices.Infos
{
	/// <summary>
	/// The class holds nothing but auto-properties, so an instance carries exactly one row's
	/// values. Several columns in the query have no property, and MyProperty, GSTInvoiceType and
	/// DcDateStr's siblings are matched only by alias, so a property is only filled where its name
	/// matches an alias produced by GetQuery.
	/// </summary>
	[Serializable]
	public  class InvoicePrint : BaseInfo, IInfo
	{
		/// <summary>
		/// This builds the select behind the print view. Columns are given by alias, so renaming an
		/// alias breaks its mapping to a property.
		/// </summary>
		public override Select GetQuery()
		{
			
			// The SGST and CGST columns each take taxamount/2 truncated to 2 places only when the
			// bill-from and bill-to addresses share a state; otherwise both are 0 and IGST carries
			// the whole taxamount. Truncating each half can lose a paisa: taxamount 100.05 gives
			// SGST 50.02 and CGST 50.02, which sum to 100.04.
			return new Select("galmeliotransact_invoices").Columns("galmeliotransact_invoices.shipfromaddressid", "galmeliotransact_invoices.qrcodeage", "galmeliotransact_invoices.qrcodeirn", "tblshipfromaddress.addressline1 as ShipFrom_AddressLine1", "tblshipfromaddress.addressline2 as ShipFrom_AddressLine2", "tblshipfromaddress.zipcode as shipfrom_zipcode", "shipfromciteis.cityname as shipfrom_cityname", "COALESCE(tblspoc.contactname, tblspoc.aliasname) AS spocname", "tblorganization.contactname AS organizationname", "tblbilltoaddress.addressname AS billto_addressname", "tblbilltoaddress.addressline1 AS billto_addressline1", "tblbilltoaddress.addressline2 AS billto_addressline2", "tblbilltoaddress.zipcode AS billto_zipcode", "tblbilltoaddress.aliasname AS billto_addressaliasname", "billtocities.cityname AS billto_cityname", "billtodistricts.districtname AS billto_districtname", "billtostates.statename AS billto_statename", "billtocountries.countryname AS billto_countryname", "tblshiptoaddress.addressname AS shipping_addressname", "tblshiptoaddress.addressline1 AS shipping_addressline1", "tblshiptoaddress.addressline2 AS shipping_addressline2", "tblshiptoaddress.zipcode AS shipping_zipcode", "tblshiptoaddress.aliasname AS shipping_addressaliasname", "shiptocities.cityname AS shipping_cityname", "shiptodistricts.districtname AS shipping_districtname", "shiptostates.statename AS shipping_statename", "shiptocountries.countryname AS shipping_countryname", "galmeliotransact_invoices.invoiceid", "galmeliotransact_invoices.invoicetypeid", "galmeliotransact_invoices.duedate", "galmeliotransact_invoices.systemnotes", "galmeliotransact_invoices.tcsamount", "trunc(galmeliotransact_invoices.adjustment, 2) AS adjustment", "galmeliotransact_invoices.istaxinclusive", "galmeliotransact_invoices.billfromaddressid", "galmeliotransact_invoices.billtoaddressid", "galmeliotransact_einvoice.irn", "galmeliotransact_einvoice.ackno", "galmeliotransact_einvoice.signedinvoice", "galmeliotransact_einvoice.signedqrcode", "case when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=1 then 'Active' when coalesce(galmeliotransact_einvoice.einvoicestatusid,'0'::int)=2 then 'Cancelled' else 'NA' end as einvoicestatus", "COALESCE(galmeliotransact_einvoice.einvoicestatusid,0) as einvoicestatusid","COALESCE(galmeliotransact_ewaybill.statusid,0) as ewaybillstatusid", "galmeliotransact_invoices.paymenttermitemid", "trunc(galmeliotransact_invoices.assessableamount, 2) AS assessableamount", "galmeliotransact_invoices.invoicemodeid", "trunc(galmeliotransact_invoices.discountamount, 2) AS expr1", "galmeliotransact_invoices.expenseamount", "galmeliotransact_invoices.taxamount", "galmeliotransact_invoices.templateid", "galmeliotransact_journals.journaldate AS invoicedate", "galmeliotransact_journals.journalno AS invoiceno", "galmeliotransact_journals.refno", "galmeliotransact_journals.taxclassificationid", "to_char(galmeliotransact_journals.refdate, 'dd/mm/yyyy'::text) AS refdate", "galmeliotransact_journals.branchid", "tblbillfromaddress.addressname AS billfrom_addressname", "tblbillfromaddress.addressline1 AS billfrom_addressline1", "tblbillfromaddress.addressline2 AS billfrom_addressline2", "tblbillfromaddress.zipcode AS billfrom_zipcode", "billfromcities.cityname AS billfrom_cityname", "billfromdistricts.districtname AS billfrom_districtname", "billfromstates.statename AS billfrom_statename", "billfromcountries.countryname", "galmeliotransact_paymentterms.paymenttermname", "round(galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.taxamount - galmeliotransact_invoices.aftertaxdiscount + galmeliotransact_invoices.aftertaxexpense + galmeliotransact_invoices.adjustment + coalesce(galmeliotransact_invoices.taxadjustment,0)::numeric, 2) AS totalamount", "round(galmeliotransact_invoices.assessableamount + galmeliotransact_invoices.taxamount - galmeliotransact_invoices.aftertaxdiscount + galmeliotransact_invoices.aftertaxexpense + galmeliotransact_invoices.adjustment + coalesce(galmeliotransact_invoices.taxadjustment,0) - galmeliotransact_invoices.tcsamount ::numeric , 2) AS totalamountwithouttcs", "COALESCE(galmeliocrm_contactphones_1.phonenumber, ''::character varying) AS spoc_phonenumber", "galmeliotransact_invoices.versionguid", "unibase_stagestatus.refstatusid AS invoicestatusid", "galmeliocmn_lobs.lobname", "tbltenantitdetails.itno AS tenant_panno", "CASE WHEN COALESCE(tbltenantitdetails.gstno, ''::character varying)::text = ''::text OR tbltenantitdetails.gstno::text = ''::text THEN 'Un Registered'::character varying ELSE tbltenantitdetails.gstno END AS tenant_gstno", "galmeliotransact_contactdetails.panno AS contact_panno", "galmeliotransact_contactdetails.gstno AS contact_gstno", "tblcontactphone.phonenumber AS contact_phone", "tblcontactemail.emailaddress AS contact_email", "galmeliotransact_dcs.shipperrefno", "to_char(galmeliotransact_dcs.shipmentdate, 'dd/mm/yyyy'::text) AS shipmenttime", "galmeliotransact_invoices.isseperateexcise", "galmeliotransact_invoices.excisetotal", "CASE WHEN COALESCE(billfromgst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE billfromgst.gstinno END AS billfrom_gstno", "CASE WHEN COALESCE(shiptogst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE shiptogst.gstinno END AS shipto_gstno", "CASE WHEN COALESCE(billtogst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE billtogst.gstinno END AS billto_gstno", "galmeliocrm_branches.companyid", "galmeliotransact_dcs.shippername", "galmeliotransact_dcs.dcno", "to_char(galmeliotransact_dcs.dcdate, 'dd/mm/yyyy'::text) AS dcdate", "galmeliotransact_dcs.lrno", "coalesce(galmeliotransact_dcs.lrdate,'1900/01/01') as lrdate", "to_char(galmeliotransact_dcs.lrdate, 'dd/mm/yyyy'::text) AS lrdatestr", "to_char(galmeliotransact_dcs.dcdate, 'dd/mm/yyyy'::text) AS dcdatestr", "shiptostates.statecode AS shipstatecode", "billtostates.statecode AS billto_statecode", "billtostates.StateCode ||'-'|| billtostates.StateName as POS", "galmeliotransact_invoices.paymenttermid", "galmeliotransact_invoices.salespersonid", "galmeliocrm_contacts.contactname AS salespersonname", "galmeliocrm_contactnumbers.phonenumber AS salespersonphonenumber", "galmeliocrm_contacts.contactid", "tblorganization.legalname", "billfromstates.statecode AS billfrom_statecode", "galmeliotransact_orders.refno AS orderrefno", "galmeliotransact_invoices.discountamount", "galmeliotransact_invoices.clearanceamount", "galmeliotransact_invoices.tcstaxcodeid", "galmeliotransact_invoices.paidamount", "galmeliotransact_offers.description AS campaindescr", "to_char(galmeliotransact_offers.fromdate, 'dd/mm/yyyy'::text) AS campaignfromdate", "to_char(galmeliotransact_offers.todate, 'dd/mm/yyyy'::text) AS campaigntodate", "to_char(galmeliotransact_offers.walletdate, 'dd/mm/yyyy'::text) AS walletdate", "galmeliotransact_orders.orderno", "to_char(galmeliotransact_orders.orderdate, 'dd/mm/yyyy'::text) AS orderdate", "galmeliocrm_contactaddress_1.aliasname as branchname", "galmeliotransact_invoices.orgcontactid", "galmeliotransact_invoices.lobid", "galmeliotransact_invoices.organizationid", "galmeliotransact_invoices.orderid", "CASE WHEN tblbillfromaddress.stateid = tblbilltoaddress.stateid THEN trunc(galmeliotransact_invoices.taxamount / 2::numeric, 2) ELSE 0::numeric END AS sgst", "CASE WHEN tblbillfromaddress.stateid = tblbilltoaddress.stateid THEN trunc(galmeliotransact_invoices.taxamount / 2::numeric, 2) ELSE 0::numeric END AS cgst", "CASE WHEN tblbillfromaddress.stateid <> tblbilltoaddress.stateid THEN galmeliotransact_invoices.taxamount ELSE 0::numeric END AS igst", "coalesce(galmeliotransact_dcs.dcid,0) as dcid", "tcstaxcode.taxcodename as tcstaxcode", "galmeliotransact_dcs.transdocno", "galmeliotransact_dcs.waybillno", "galmeliotransact_dcs.qrcodepath", "galmeliotransact_dcs.waybillvaliddate", "galmeliotransact_dcs.waybilldate", "galmeliotransact_dcs.ewaybillcanceldate", "galmeliotransact_ewaybill.ewaybillno", "galmeliocrm_companies.companyname", "tblshiptoaddress.contactaddressid", "billfromgst.einvgstusername", "billfromgst.einvgstpassword", "coalesce(galmeliotransact_ewaybill.ewaybillid,0) as ewaybillid", "CASE WHEN COALESCE(shipfromgst.gstinno, ''::character varying)::text = ''::text THEN 'Un Registered'::character varying ELSE shipfromgst.gstinno END AS shipfrom_gstno", "COALESCE(galmeliotransact_dcs.dcdate, '0001-01-01 00:00:00'::timestamp without time zone) AS deliverychallandate")
.InnerJoin("galmeliocrm_contacts tblorganization", Exp.EqColumns("galmeliotransact_invoices.organizationid","tblorganization.contactid"))
.InnerJoin("galmeliocrm_contactaddress tblbilltoaddress", Exp.EqColumns("galmeliotransact_invoices.billtoaddressid","tblbilltoaddress.contactaddressid"))
.InnerJoin("galmeliocrm_cities billtocities", Exp.EqColumns("billtocities.cityid","tblbilltoaddress.cityid"))
.InnerJoin("galmeliocrm_districts billtodistricts", Exp.EqColumns("billtodistricts.districtid","billtocities.districtid"))
.InnerJoin("galmeliocrm_states billtostates", Exp.EqColumns("billtostates.stateid","billtodistricts.stateid"))
.InnerJoin("galmeliocrm_countries billtocountries", Exp.EqColumns("billtocountries.countryid","billtostates.countryid"))
.LeftOuterJoin("galmeliocrm_contactaddress tblbillfromaddress", Exp.EqColumns("galmeliotransact_invoices.billfromaddressid","tblbillfromaddress.contactaddressid"))
.LeftOuterJoin("galmeliocrm_cities billfromcities", Exp.EqColumns("billfromcities.cityid","tblbillfromaddress.cityid"))
.LeftOuterJoin("galmeliocrm_districts billfromdistricts", Exp.EqColumns("billfromdistricts.districtid","billfromcities.districtid"))
.LeftOuterJoin("galmeliocrm_states billfromstates", Exp.EqColumns("billfromstates.stateid","billfromdistricts.stateid"))
.LeftOuterJoin("galmeliocrm_countries billfromcountries", Exp.EqColumns("billfromcountries.countryid","billfromstates.countryid"))
.LeftOuterJoin("galmeliocrm_contactaddress tblshiptoaddress", Exp.EqColumns("galmeliotransact_invoices.shiptoaddressid","tblshiptoaddress.contactaddressid"))
.LeftOuterJoin("galmeliocrm_cities shiptocities", Exp.EqColumns("shiptocities.cityid","tblshiptoaddress.cityid"))
.LeftOuterJoin("galmeliocrm_districts shiptodistricts", Exp.EqColumns("shiptodistricts.districtid","shiptocities.districtid"))
.LeftOuterJoin("galmeliocrm_states shiptostates", Exp.EqColumns("shiptostates.stateid","shiptodistricts.stateid"))
.LeftOuterJoin("galmeliocrm_countries shiptocountries", Exp.EqColumns("shiptocountries.countryid","shiptostates.countryid"))
.LeftOuterJoin("galmeliocrm_orgcontacts", Exp.EqColumns("galmeliotransact_invoices.orgcontactid","galmeliocrm_orgcontacts.orgcontactid"))
.LeftOuterJoin("galmeliocrm_contacts tblspoc", Exp.EqColumns("galmeliotransact_invoices.orgcontactid","tblspoc.contactid"))
.LeftOuterJoin("galmeliotransact_paymentterms", Exp.EqColumns("galmeliotransact_invoices.paymenttermid","galmeliotransact_paymentterms.paymenttermid"))
.InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliotransact_invoices.branchid","galmeliocrm_branches.branchid"))
.InnerJoin("galmeliocrm_contactaddress galmeliocrm_contactaddress_1", Exp.EqColumns("galmeliocrm_contactaddress_1.contactaddressid","galmeliocrm_branches.branchid"))
.InnerJoin("galmeliocrm_companies", Exp.EqColumns("galmeliocrm_branches.companyid","galmeliocrm_companies.companyid"))
.InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid","unibase_stages.stageid"))
.InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid","unibase_stagestatus.stagestatusid"))
.LeftOuterJoin("galmeliotransact_orders", Exp.EqColumns("galmeliotransact_invoices.orderid","galmeliotransact_orders.orderid"))
.InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_invoices.lobid","galmeliocmn_lobs.lobid"))
.InnerJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid","galmeliotransact_journals.journalid"))
.InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliotransact_invoices.salespersonid","galmeliocrm_contacts.contactid"))
.LeftOuterJoin("galmeliocrm_contactnumbers galmeliocrm_contactphones_1", Exp.EqColumns("tblspoc.defaultnumberid","galmeliocrm_contactphones_1.contactnumberid"))
.LeftOuterJoin("galmeliotransact_dcs", Exp.EqColumns("galmeliotransact_invoices.dcid","galmeliotransact_dcs.dcid::numeric"))
.LeftOuterJoin("galmeliotransact_contactdetails tbltenantitdetails", Exp.EqColumns("galmeliotransact_invoices.tenantid","tbltenantitdetails.contactid"))
.LeftOuterJoin("galmeliotransact_contactdetails", Exp.EqColumns("tblorganization.contactid","galmeliotransact_contactdetails.contactid"))
.LeftOuterJoin("galmeliocrm_contactnumbers tblcontactphone", Exp.EqColumns("tblorganization.defaultnumberid","tblcontactphone.contactnumberid"))
.LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid","galmeliocrm_contactnumbers.contactnumberid"))
.LeftOuterJoin("galmeliocrm_contactemails tblcontactemail", Exp.EqColumns("tblorganization.defaultemailid","tblcontactemail.contactemailid"))
.LeftOuterJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_offers.versionguid::text","galmeliotransact_journals.refid::text"))
.LeftOuterJoin("galmeliotransact_taxcodes tcstaxcode", Exp.EqColumns("galmeliotransact_invoices.tcstaxcodeid","tcstaxcode.taxcodeid"))
.LeftOuterJoin("galmeliocrm_contactaddress tblshipfromaddress", Exp.EqColumns("galmeliotransact_invoices.shipfromaddressid","tblshipfromaddress.contactaddressid"))
.LeftOuterJoin("galmeliocrm_cities shipfromciteis", Exp.EqColumns("tblshipfromaddress.cityid","shipfromciteis.cityid"))
.LeftOuterJoin("galmeliocrm_gstinDetails billfromgst", Exp.EqColumns("tblbillfromaddress.gstindetailid","billfromgst.gstindetailid"))
.LeftOuterJoin("galmeliocrm_gstinDetails shiptogst", Exp.EqColumns("tblshiptoaddress.gstindetailid","shiptogst.gstindetailid"))
.LeftOuterJoin("galmeliocrm_gstinDetails billtogst", Exp.EqColumns("tblbilltoaddress.gstindetailid","billtogst.gstindetailid"))
.LeftOuterJoin("galmeliotransact_einvoice", Exp.EqColumns("galmeliotransact_invoices.invoiceid","galmeliotransact_einvoice.invoiceid"))
.LeftOuterJoin("galmeliotransact_ewaybill", Exp.EqColumns("galmeliotransact_invoices.invoiceid","galmeliotransact_ewaybill.invoiceid"))
.LeftOuterJoin("galmeliocrm_gstinDetails shipfromgst", Exp.EqColumns("tblshipfromaddress.gstindetailid","shipfromgst.gstindetailid"));
		}
		/// <summary>
		/// Leaves every property at its language default: 0 for numbers, false for bools, null for
		/// strings and DateTime.MinValue for dates.
		/// </summary>
		public InvoicePrint()
		{
		}
		/// <summary>
		/// These are the property names available for filtering and selecting. Not every property
		/// has an entry here, and GSTInvoiceType has no matching column in GetQuery.
		/// </summary>
		public enum Property
		{
			
			/// <summary>
			/// Members take implicit values from 0 in declaration order, so inserting or removing a
			/// member shifts the number of every later member; append new names at the end if any
			/// code stores them as numbers. TaxClassificationId comes from the journal row, not
			/// from the invoice.
			/// </summary>
			TaxClassificationId,
			/// <summary>
			/// InvoiceNo and Invoiceno further down are separate members differing only in case;
			/// both correspond to the journal number aliased invoiceno.
			/// </summary>
			InvoiceNo,
			/// <summary>
			/// Built as the bill-to state code, a dash and the state name, so code 29 and name X
			/// give "29-X". Because PostgreSQL's || yields null when either side is null, a state
			/// with no code gives a null POS rather than "-X".
			/// </summary>
			POS,
			/// <summary>
			/// Uses the SPOC contact's name and falls back to its alias name when the name is null.
			/// The SPOC is found by matching the invoice's orgcontactid against contacts.contactid.
			/// </summary>
			SpocName,
			/// <summary>
			/// Comes from an inner join on the invoice's organization, so an invoice whose
			/// organization id has no contact row does not appear in the result at all.
			/// </summary>
			OrganizationName,
			/// <summary>
			/// The whole bill-to chain (address, city, district, state, country) is joined with
			/// inner joins, so a break at any link removes the invoice from the output. The
			/// bill-from, ship-to and ship-from chains use left joins and yield nulls instead.
			/// </summary>
			BillTo_AddressName,
			BillTo_AddressLine1,
			BillTo_AddressLine2,
			BillTo_Zipcode,
			BillTo_AddressaliasName,
			BillTo_CityName,
			BillTo_DistrictName,
			BillTo_StateName,
			BillTo_CountryName,
			/// <summary>
			/// Shipping_ names carry ship-to address values. With no ship-to address every
			/// Shipping_ field is null.
			/// </summary>
			Shipping_AddressName,
			Shipping_CityName,
			Shipping_DistrictName,
			Shipping_StateName,
			Shipping_CountryName,
			InvoiceId,
			InvoiceTypeId,
			Duedate,
			Systemnotes,
			TcsAmount,
			/// <summary>
			/// Truncated, not rounded, to 2 places in the query: 12.349 becomes 12.34. TotalAmount
			/// uses the untruncated adjustment.
			/// </summary>
			Adjustment,
			Istaxinclusive,
			BillFromAddressId,
			BillToAddressId,
			PaymentTermitemId,
			/// <summary>
			/// Truncated to 2 places in the query, while TotalAmount adds the untruncated
			/// assessable amount.
			/// </summary>
			Assessableamount,
			/// <summary>
			/// The query returns the raw discount amount under this name and a copy truncated to 2
			/// places under the alias expr1.
			/// </summary>
			DiscountAmount,
			ExpenseAmount,
			TaxAmount,
			TemplateId,
			InvoiceDate,
			Invoiceno,
			InvoicemodeId,
			RefNo,
			RefDate,
			BranchId,
			BillFrom_AddressName,
			BillFrom_AddressLine1,
			BillFrom_AddressLine2,
			BillFrom_ZipCode,
			BillFrom_CityName,
			/// <summary>
			/// Holds the bill-from country; it is the only place column without a BillFrom_ prefix.
			/// </summary>
			CountryName,
			PaymentTermName,
			/// <summary>
			/// Computed as assessable + tax − after-tax discount + after-tax expense + adjustment +
			/// tax adjustment, rounded to 2 places. Example: 1000 + 180 − 10 + 5 + 0.404 + 0 =
			/// 1175.404, rounded to 1175.40. Only the tax adjustment is coalesced to 0; a null in
			/// any other term makes the whole total null.
			/// </summary>
			TotalAmount,
			/// <summary>
			/// Same sum as TotalAmount with tcsamount subtracted before rounding. With the example
			/// above and TCS 1.18 the result is 1174.22. The ::numeric cast in the query binds to
			/// tcsamount alone.
			/// </summary>
			TotalAmountWithoutTcs,
			/// <summary>
			/// Never null: an empty string stands in when the SPOC has no default phone number or
			/// there is no SPOC.
			/// </summary>
			Spoc_PhoneNumber,			
			VersionGuid,
			/// <summary>
			/// Taken from the stage status's refstatusid, reached through inner joins on the
			/// invoice's stage. An invoice whose stage or stage status is missing is dropped.
			/// </summary>
			InvoiceStatusId,
			LobName,
			Tenant_Panno,
			Tenant_Gstno,
			Contact_Panno,
			/// <summary>
			/// Unlike the tenant and address GSTINs, the organization's GSTIN is passed through as
			/// stored, with no 'Un Registered' substitution.
			/// </summary>
			Contact_Gstno,
			Contact_Phone,
			Contact_Email,
			Shipperrefno,
			/// <summary>
			/// Despite the name this is the shipment date formatted as dd/mm/yyyy, with no time
			/// part.
			/// </summary>
			ShipmentTime,
			IsSeperateExcise,
			ExciseTotal,
			/// <summary>
			/// 'Un Registered' appears both when the address has no GSTIN detail row and when its
			/// GSTIN is an empty string. The same rule applies to ShipTo, BillTo and ShipFrom
			/// GSTINs.
			/// </summary>
			BillFrom_Gstno,
			ShipTo_Gstno,
			/// <summary>
			/// The company of the invoice's branch. The branch and company are both inner joined,
			/// so both must exist.
			/// </summary>
			CompanyId,
			DcNo,
			ShipperName,
			/// <summary>
			/// A dd/mm/yyyy string of the challan date, null when no challan is linked. The query
			/// also emits an identically formatted dcdatestr.
			/// </summary>
			DcDate,
			LrNo,
			LrDate,
			LrDateStr,
			/// <summary>
			/// The state code of the ship-to address, reached through its city and district.
			/// </summary>
			ShipStateCode,
			BillTo_StateCode,			
			PaymentTermId,
			/// <summary>
			/// The salesperson is inner joined to contacts, so an invoice whose salesperson id
			/// matches no contact is excluded from the result.
			/// </summary>
			SalesPersonId,
			SalesPersonName,
			SalesPersonPhonenumber,
			/// <summary>
			/// This is the salesperson contact's id, not the organization's, because the unaliased
			/// contacts join is the salesperson join.
			/// </summary>
			ContactId,
			/// <summary>
			/// The organization contact's legal name, read alongside OrganizationName.
			/// </summary>
			LegalName,
			BillFrom_StateCode,			
			Clearanceamount,
			/// <summary>
			/// The linked order's reference number, distinct from RefNo, which comes from the
			/// journal.
			/// </summary>
			OrderrefNo,
			TcstaxCodeId,
			Paidamount,
			/// <summary>
			/// Offer fields come from matching the offer's versionguid text to the journal's refid
			/// text. All four are null when the journal's refid matches no offer.
			/// </summary>
			Campaindescr,
			CampaignFromdate,
			CampaignTodate,
			WalletDate,
			OrderNo,
			OrderDate,
			/// <summary>
			/// The alias name of the contact address whose id equals the branch id. It is an inner
			/// join, so a branch with no such address drops the invoice.
			/// </summary>
			BranchName,
			OrgcontactId,
			OrganizationId,
			OrderId,			
			/// <summary>
			/// The split compares the bill-from and bill-to addresses' stateid columns directly. If
			/// the bill-from address is missing, both comparisons are null and fall to ELSE, so
			/// SGST, CGST and IGST are all 0 even when tax exists.
			/// </summary>
			SGST,
			CGST,
			IGST,
			/// <summary>
			/// The query casts the challan's dcid to numeric for the join and coalesces a missing
			/// challan to 0.
			/// </summary>
			DcId,            
			TcsTaxCode,
			TransDocNo,
			WayBillNo,
			/// <summary>
			/// QR code path, transport document and waybill fields are read from the delivery
			/// challan row, not from the e-way bill table.
			/// </summary>
			QrCodePath,
			WaybillValiddate,
			WayBillDate,
			EwayBillcanceldDate,
			/// <summary>
			/// Read from the e-way bill table. WayBillNo is the challan's own waybill number and
			/// may differ.
			/// </summary>
			EwayBillNo,
			CompanyName,
			/// <summary>
			/// The id of the ship-to address specifically, despite its generic name.
			/// </summary>
			ContactAddressId,
			Shipping_AddressLine2,
			Shipping_ZipCode,
			GSTInvoiceType,
			ShipFrom_AddressLine1,
			/// <summary>
			/// E-invoice fields come from a left join on invoice id; if several e-invoice rows
			/// share one invoice id, the invoice appears once per row. The e-way bill join behaves
			/// the same way.
			/// </summary>
			IRN,
			AckNo,
			SignedQRCode,
			SignedInvoice,
			EwaybillStatusId,
			EwaybillId,
			/// <summary>
			/// EinvoiceStatus is 'Active' for status 1, 'Cancelled' for status 2 and 'NA' for any
			/// other value, including a missing e-invoice row, because a missing status is
			/// coalesced to 0 first.
			/// </summary>
			StageStatusDescription, Qrcodeage, Qrcodeirn, EinvoiceStatus // columns InvoiceManager's invoice lists filter on
		}
		/// <summary>
		/// This is the name of the view backing this info.
		/// </summary>
		public string __TableName
		{
			get
			{
				return "vw_GalmelioTransact_InvoicePrintInfo";
			}
		}
		/// <summary>
		/// Rows are ordered by invoice id in ascending order unless the caller supplies another
		/// sort.
		/// </summary>
		public SortList GetDefaultSort()
		{
			
			// Builds a new list on each call, so a caller that adds to or clears the returned list
			// affects no other caller.
			SortList sorts = new SortList();
			// The sort key is the property name; the matching column alias in GetQuery is
			// invoiceid.
			sorts.Add(new Sort("InvoiceId", SortOrder.Asc));
			return sorts;
		}
		public int MyProperty { get; set; }
        public string POS { get; set; }
        public string SpocName { get; set; }
		public string OrganizationName { get; set; }
		public string BillTo_AddressName { get; set; }
		public string BillTo_AddressLine1 { get; set; }
		public string BillTo_AddressLine2 { get; set; }
		public string BillTo_ZipCode { get; set; }
		public string BillTo_AddressaliasName { get; set; }
		public string BillTo_CityName { get; set; }
		public string BillTo_DistrictName { get; set; }
		public string BillTo_StateName { get; set; }
		public string BillTo_CountryName { get; set; }
		public string Shipping_AddressName { get; set; }
		public string Shipping_AddressLine1 { get; set; }
		public string Shipping_CityName { get; set; }
		public string Shipping_DistrictName { get; set; }
		public string Shipping_StateName { get; set; }
		public string Shipping_CountryName { get; set; }
		/// <summary>
		/// This is the invoice id, which is also the journal id it was joined on.
		/// </summary>
		public long InvoiceId { get; set; }       
		/// <summary>
		/// Raw invoice type id from the invoices table.
		/// </summary>
		public int InvoiceTypeId { get; set; }
        public string Duedate { get; set; }
		public string Systemnotes { get; set; }
		public decimal TcsAmount { get; set; }
		public decimal Adjustment { get; set; }
		/// <summary>
		/// Raw flag from the invoice, passed through unchanged.
		/// </summary>
		public bool Istaxinclusive { get; set; }
		public long BillFromAddressId { get; set; }
		public long BillToAddressId { get; set; }
		public long PaymentTermitemId { get; set; }
		public decimal AssessableAmount { get; set; }
		public decimal DiscountAmount { get; set; }
		public decimal ExpenseAmount { get; set; }
		public decimal TaxAmount { get; set; }
		public long TemplateId { get; set; }
		/// <summary>
		/// Taken from the journal date of the journal whose id equals the invoice id; the invoices
		/// table's own date columns are not used.
		/// </summary>
		public DateTime InvoiceDate { get; set; }
		/// <summary>
		/// Holds 0001-01-01 when the invoice has no delivery challan.
		/// </summary>
		public DateTime DeliveryChallanDate { get; set; }
		public string InvoiceNo { get; set; }
		public int InvoicemodeId { get; set; }
		public string RefNo { get; set; }
		/// <summary>
		/// Formatted in the query as dd/mm/yyyy text, so it cannot be compared as a date without
		/// parsing.
		/// </summary>
		public string RefDate { get; set; }
		public long BranchId { get; set; }
		public string BillFrom_AddressName { get; set; }
		public string BillFrom_AddressLine1 { get; set; }
		public string BillFrom_AddressLine2 { get; set; }
		public string BillFrom_ZipCode { get; set; }
		public string BillFrom_CityName { get; set; }
		public string BillFrom_DistrictName { get; set; }
		public string BillFrom_StateName { get; set; }

		public string CountryName { get; set; }
		public string PaymentTermName { get; set; }
		/// <summary>
		/// This is rounded to 2 places in the query and includes TCS.
		/// </summary>
		public decimal TotalAmount { get; set; }
		/// <summary>
		/// This is TotalAmount less TcsAmount.
		/// </summary>
		public decimal TotalAmountWithoutTcs { get; set; }
		public string Spoc_PhoneNumber { get; set; }

	
		/// <summary>
		/// The stage status's refstatusid, so it reflects the workflow stage rather than the
		/// e-invoice or e-way bill status.
		/// </summary>
		public long InvoiceStatusId { get; set; }
		public string LobName { get; set; }
		public string Tenant_Panno { get; set; }
		/// <summary>
		/// The value is 'Un Registered' when the tenant has no GSTIN.
		/// </summary>
		public string Tenant_Gstno { get; set; }
		public string Contact_Panno { get; set; }
		public string Contact_Gstno { get; set; }
		public string Contact_Phone { get; set; }
		public string Contact_Email { get; set; }
		public string Shipperrefno { get; set; }
		public string ShipmentTime { get; set; }
		/// <summary>
		/// Both excise values are passed through from the invoice unchanged.
		/// </summary>
		public bool IsSeperateExcise { get; set; }
		public decimal ExciseTotal { get; set; }
		public string BillFrom_Gstno { get; set; }
		public string ShipTo_Gstno { get; set; }
		/// <summary>
		/// Follows the same 'Un Registered' rule as the other address GSTINs, using the ship-from
		/// address's GSTIN detail.
		/// </summary>
		public string ShipFrom_Gstno { get; set; }
		public long CompanyId { get; set; }
		public string ShipperName { get; set; }
		public string DcNo { get; set; }
		/// <summary>
		/// A dd/mm/yyyy string. DeliveryChallanDate holds the same date as a DateTime, with
		/// 0001-01-01 for no challan.
		/// </summary>
		public string DcDate { get; set; }
		public string LrNo { get; set; }
		/// <summary>
		/// Holds 1900-01-01 when no LR date is recorded, while LrDateStr holds the formatted date
		/// or null.
		/// </summary>
		public DateTime LrDate { get; set; }
		public string LrDateStr { get; set; }
		/// <summary>
		/// Same dd/mm/yyyy formatting as DcDate.
		/// </summary>
		public string DcDateStr { get; set; }
		public string ShipStateCode { get; set; }		
		public string BillTo_StateCode { get; set; }
		public long PaymentTermId { get; set; }
		public long SalesPersonId { get; set; }
		public string SalesPersonName { get; set; }
		public string SalesPersonPhonenumber { get; set; }
		public long ContactId { get; set; }
		public string LegalName { get; set; }
		/// <summary>
		/// The bill-from state code, null when the bill-from address or any link in its chain is
		/// missing.
		/// </summary>
		public string BillFrom_StateCode { get; set; }
		public string OrderrefNo { get; set; }
		/// <summary>
		/// Clearance and paid amounts are raw invoice values and are not part of TotalAmount.
		/// </summary>
		public decimal Clearanceamount { get; set; }
		public long TcstaxCodeId { get; set; }
		public decimal Paidamount { get; set; }
		public string Campaindescr { get; set; }
		public string CampaignFromdate { get; set; }
		public string CampaignTodate { get; set; }
		public string WalletDate { get; set; }
		public string OrderNo { get; set; }
		public string OrderDate { get; set; }
		public string BranchName { get; set; }
		public long OrgcontactId { get; set; }
		/// <summary>
		/// The line of business is inner joined, so an invoice whose lobid has no row is excluded.
		/// </summary>
		public long LobId { get; set; }
		public long OrganizationId { get; set; }
		public long OrderId { get; set; }
		/// <summary>
		/// This is half of TaxAmount, truncated to 2 places, for an intra-state invoice, and 0
		/// otherwise.
		/// </summary>
		public decimal SGST { get; set; }
		/// <summary>
		/// Uses the same expression as SGST, so the two values are equal in every row.
		/// </summary>
		public decimal CGST { get; set; }
		/// <summary>
		/// This is the full TaxAmount for an inter-state invoice and 0 when the bill-from and
		/// bill-to states match.
		/// </summary>
		public decimal IGST { get; set; }
		/// <summary>
		/// Is 0 when no delivery challan is linked.
		/// </summary>
		public long DcId { get; set; }
		/// <summary>
		/// The name of the invoice's TCS tax code, null when no TCS code is set.
		/// </summary>
		public string TcsTaxCode { get; set; }
		public string TransDocNo { get; set; }
		public string WayBillNo { get; set; }
		public string QrCodePath { get; set; }
		/// <summary>
		/// Waybill dates are read from the delivery challan.
		/// </summary>
		public string WaybillValiddate { get; set; }
		public string WayBillDate { get; set; }
		public string EwayBillcanceldDate { get; set; }
		public string EwayBillNo { get; set; }
		public string CompanyName { get; set; }
		public long ContactAddressId { get; set; }
		public string Shipping_AddressLine2 { get; set; }
		public string Shipping_ZipCode { get; set; }
		public int GSTInvoiceType { set; get; }
		public string ShipFrom_AddressLine1 { set; get; }
		public string ShipFrom_AddressLine2 { set; get; }
		/// <summary>
		/// The ship-from city is joined directly, without the district, state and country chain the
		/// other addresses use.
		/// </summary>
		public string ShipFrom_CityName { set; get; }
		public string ShipFrom_ZipCode { set; get; }
		/// <summary>
		/// The ship-to address's alias name, exposed by the query as shipping_addressaliasname.
		/// </summary>
		public string Shipping_AddressAliasName { set; get; }
		public string BillTo_Gstno { get; set; }
		/// <summary>
		/// Read from the journal row, not the invoice.
		/// </summary>
		public int TaxClassificationId { set; get; }
		/// <summary>
		/// This comes from the bill-from GSTIN details for e-invoice submission.
		/// </summary>
		public string EInvGstUserName { set; get; }
		/// <summary>
		/// Read from the same bill-from GSTIN row as EInvGstUserName, and null when the bill-from
		/// address has no GSTIN detail.
		/// </summary>
		public string EInvGstPassword { set; get; }
		/// <summary>
		/// The IRN, acknowledgement number and signed values are null when no e-invoice row exists.
		/// </summary>
		public string IRN { set; get; }
		public string SignedInvoice { set; get; }
		public string SignedQRCode { set; get; }
		public string AckNo { set; get; }
		/// <summary>
		/// This holds Active, Cancelled or NA, derived from EInvoiceStatusId.
		/// </summary>
		public string EInvoicestatus { set; get; }
		/// <summary>
		/// Is 0 when no e-invoice row exists.
		/// </summary>
		public int EInvoiceStatusId { set; get; }
		/// <summary>
		/// Is 0 when no e-way bill row exists.
		/// </summary>
		public int EwaybillStatusId { set; get; }
		/// <summary>
		/// Is 0 when no e-way bill row exists.
		/// </summary>
		public long EwaybillId { set; get; }
	}
}
