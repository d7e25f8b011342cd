/*
 * Produces one row per invoice line for turnover figures. GetQuery starts from invoices and
 * reaches each line through journals, journal entries and journal items. It adds stage status,
 * branch company, bill-to contact PAN, organization, salesperson and org contact names, item
 * details and the line's tax group. Assessable amount and tax per line are computed in SQL, and
 * invoice header fields repeat on every line of the same invoice.
 */
using System;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Transact.Invoices.Infos
{
    [Serializable]
    public class TCSTurnOver : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceId,
            FromGSTNo,
            ToGSTNo,
            TaxAmount,
            InvoiceDate,
            TotalAmount,
            InvoiceTypeId,
            TaxClassificationId,
        }
        public long InvoiceId { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string InvoiceNo { get; set; }
        public string OrganizationName { get; set; }
        public long OrganizationId { get; set; }
        public string SalesPersonName { get; set; }
        public decimal TotalAmount { set; get; }
        /// <summary>
        /// Filled from organizationid selected a second time under the alias contactid, so it
        /// equals OrganizationId.
        /// </summary>
        public long ContactId { get; set; }
        public long OrderId { get; set; }
        public long BranchId { get; set; }

        public long OrgContactId { get; set; }
        public long LobId { get; set; }
        /// <summary>
        /// AdjustedAmount, like Packs, Pieces and ListPrice, is not selected by GetQuery.
        /// </summary>
        public decimal AdjustedAmount { get; set; }
        public string StageStatusName { set; get; }
        public long InvoiceItemId { set; get; }
        public string Description { set; get; }
        public decimal Quantity { set; get; }
        public decimal UnitPrice { set; get; }
        public long OrderItemId { set; get; }
        /// <summary>
        /// RowDiscount and DiscountAmount are separate journal item columns; RowDiscount is the one
        /// the assessable and tax formulas subtract.
        /// </summary>
        public decimal RowDiscount { set; get; }
        public decimal DiscountAmount { set; get; }
        /// <summary>
        /// Filled from the line's journal entry id.
        /// </summary>
        public long InvoiceTermId { set; get; }
        public decimal RowTotal { set; get; }
        public decimal ItemAssessableAmount { set; get; }
        public string TaxGroupName { set; get; }
        public string SKU { get; set; }
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public decimal  PackSize{ get; set; }
        public decimal PackCount { get; set; }
        public decimal Packs { get; set; }
        public decimal Pieces { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal ListPrice { get; set; }
        public decimal ReturnedQty { get; set; }
        /// <summary>
        /// Taken from the contact details of the bill-to address's contact, not of the
        /// organization, and null when that contact has no details row.
        /// </summary>
        public string PANNo { set; get; }
        /// <summary>
        /// Comes from the stage status row, not from the invoice's own statusid.
        /// </summary>
        public int RefStatusId { set; get; }
        public string OrgContactName { get; set; }

        /// <summary>
        /// Names a view, while GetQuery builds its select from base tables.
        /// </summary>
        public string __TableName { get { return "vw_galmeliotransact_tcsturnover"; } }

        /// <summary>
        /// Sorting by line id keeps lines of the same invoice in their stored order.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("InvoiceItemId", Unibase.Data.Enums.SortOrder.Asc) };
        }

        /// <summary>
        /// Assessable amount is rowtotal minus rowdiscount plus assesableadjustment, while tax
        /// applies the group rate to rowtotal minus rowdiscount only and rounds to 2 places. For
        /// example, rowtotal 500, rowdiscount 50, adjustment 0 and rate 18 give 450 and 81.00. The
        /// 100::numeric cast keeps rate / 100 from being integer division when rate is an integer.
        /// Journal date and number are aliased to invoicedate and invoiceno.
        /// </summary>
        public override Select GetQuery()
        {
            //sales Postings
            string[] salesCols = new string[] {

                "galmeliotransact_invoices.invoiceid",
                "galmeliotransact_journals.journaldate as invoicedate",
                "galmeliotransact_journals.journalno as invoiceno",
                "galmeliotransact_invoices.organizationid",
                "galmeliotransact_journals.totalamount",
                "galmeliotransact_invoices.branchid",
                "galmeliotransact_invoices.orgcontactid",
                "galmeliotransact_invoices.lobid",
                "galmeliotransact_invoices.statusid",
                "galmeliotransact_invoices.invoiceTypeId",
                "unibase_stages.stageid",
                "unibase_stages.stagename",
                "unibase_stagestatus.stagestatusname",
                "unibase_stagestatus.refstatusid",
                "organization.contactname as organizationname",
                "SalesPerson.contactname as SalespersonName",
                "Spoc.contactname as orgcontactname",
                "cd.panno",
                "galmeliocrm_branches.companyid",
                "galmeliotransact_journalitems.journalitemid as invoiceitemid",
                "galmeliotransact_journalitems.description",
                "galmeliotransact_journalitems.quantity",
                "galmeliotransact_journalitems.unitprice",
                "galmeliotransact_journalitems.orderitemid",
                "galmeliotransact_journalitems.discountamount",
                "galmeliotransact_journalitems.rowdiscount",
                "galmeliotransact_journalitems.rowtotal",
                "galmeliotransact_items.sku",
                "galmeliotransact_items.itemid",
                "galmeliotransact_items.itemname",
                "galmeliotransact_items.packsize",
                "galmeliotransact_items.packcount",
                "galmeliotransact_journalitems.journalentryid AS invoicetermid",
                "galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount + galmeliotransact_journalitems.assesableadjustment AS itemassessableamount",
                "galmeliotransact_taxgroups.taxgroupname",
                "round((galmeliotransact_journalitems.rowtotal - galmeliotransact_journalitems.rowdiscount) * (galmeliotransact_taxgroups.rate / 100::numeric), 2) AS taxamount",
                " galmeliotransact_journalitems.returnedqty",
                "galmeliotransact_invoices.organizationid AS contactid"
                };


            // Inner joins keep only invoices with a stage and stage status, a bill-to address, a
            // branch, an organization and a salesperson contact. They also keep only lines with an
            // item, a matching invoice item and a product; products add no column and act only as
            // a filter. The contact details and org contact joins are left outer, so panno and
            // orgcontactname come back null when there is no match.
            Select sq = new Select("galmeliotransact_invoices")
                .Columns(salesCols)
                .InnerJoin("unibase_stages", Exp.EqColumns("galmeliotransact_invoices.stageid", "unibase_stages.stageid"))
                .InnerJoin("unibase_stagestatus", Exp.EqColumns("unibase_stages.stagestatusid", "unibase_stagestatus.stagestatusid"))
                .InnerJoin("galmeliocrm_contactaddress ad", Exp.EqColumns("galmeliotransact_invoices.billtoaddressid", "ad.contactaddressid"))
                .InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliotransact_invoices.branchid", "galmeliocrm_branches.branchid"))
                .LeftOuterJoin("galmeliotransact_contactdetails cd", Exp.EqColumns("cd.contactid", "ad.contactid"))
                .LeftOuterJoin("galmeliotransact_journals", Exp.EqColumns("galmeliotransact_invoices.invoiceid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliocrm_contacts as organization", Exp.EqColumns("organization.contactid", "galmeliotransact_invoices.organizationid"))
                .InnerJoin("galmeliocrm_contacts SalesPerson", Exp.EqColumns("galmeliotransact_invoices.salespersonid", "SalesPerson.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts as Spoc", Exp.EqColumns("galmeliotransact_invoices.orgcontactid", "Spoc.ContactId"))
                .InnerJoin("galmeliotransact_journalentries", Exp.EqColumns("galmeliotransact_journalentries.journalid", "galmeliotransact_journals.journalid"))
                .InnerJoin("galmeliotransact_taxgroups", Exp.EqColumns("galmeliotransact_journalentries.taxgroupid","galmeliotransact_taxgroups.taxgroupid"))
                .InnerJoin("galmeliotransact_journalitems", Exp.EqColumns("galmeliotransact_journalitems.journalentryid", "galmeliotransact_journalentries.journalentryid"))
                .InnerJoin("galmeliotransact_items", Exp.EqColumns("galmeliotransact_journalitems.itemid", "galmeliotransact_items.itemid"))
                .InnerJoin("galmeliotransact_invoiceitems",Exp.EqColumns("galmeliotransact_journalitems.journalitemid","galmeliotransact_invoiceitems.Invoiceitemid"))
                .InnerJoin("galmeliotransact_products", Exp.EqColumns("galmeliotransact_products.productid", "galmeliotransact_items.productid")
                );

            // No where clause is applied here, so rows of every invoice type and status are
            // returned.
            return sq;
        }
    }
}
