/*
 * Builds the SQL query for per-invoice GST totals. Each invoice is joined through its journal,
 * entries, tax groups, items and products, and the bill-from and bill-to addresses are traced up
 * to their states. Rows are grouped per invoice and tax rate, giving taxable value and the tax
 * split into SGST and CGST when both states match, or IGST when they differ. Each result row fills
 * the decimal properties by matching column aliases.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Unibase.Data.Attributes;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Expressions;
using Galmelio.Integrations.GST.Enums;

namespace Galmelio.Integrations.GST.Infos
{
    public class InvoiceItemGSTSummary : BaseInfo, IInfo
    {
        /// <summary>
        /// Each member names a column the info exposes. TaxableValue repeats the same aggregate
        /// expression used in GetQuery.
        /// </summary>
        public enum Property
        { 

            [Source("GalmelioTransact_Invoices")]
            InvoiceId,
            [ColumnFunction("round(sum(coalesce((galmeliotransact_JournalItems.Quantity*galmeliotransact_JournalItems.unitprice) - galmeliotransact_JournalItems.RowDiscount,0)),2) as TaxableValue")]
            TaxableValue

        }
        public decimal SGST {  get; set; }
        public decimal CGST { get; set; }
        public decimal IGST { get; set; }
        public decimal TaxableValue { get; set; }
        public decimal Rate { get; set; }
        public long InvoiceId { get; set; }
        /// <summary>
        /// An empty name here means the query in GetQuery supplies the source tables.
        /// </summary>
        public string __TableName { get { return ""; } }

        /// <summary>
        /// The empty SortList imposes no ordering on results.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList();
        }
        public override Select GetQuery()
        {
            // Taxable value per line is Quantity*unitprice - RowDiscount, and tax is that times
            // Rate/100. For example, 10 × 100 − 50 = 950 at rate 18 gives tax 171. When the states
            // match this becomes SGST 85.5 and CGST 85.5; when they differ it becomes IGST 171.
            // coalesce turns a null line result into 0 before summing, and each total is rounded
            // to 2 places.
            string[] columns = new string[]
            {
                "CASE WHEN fromstate.StateId = tostate.StateId THEN round((SUM(coalesce((((galmeliotransact_JournalItems.Quantity*galmeliotransact_JournalItems.unitprice) - galmeliotransact_JournalItems.RowDiscount) * galmeliotransact_TaxGroups.Rate / 100), 0))/2),2 ) else 0 end AS SGST",
                " CASE WHEN fromstate.StateId = tostate.StateId THEN round((SUM(coalesce((((galmeliotransact_JournalItems.Quantity*galmeliotransact_JournalItems.unitprice) - galmeliotransact_JournalItems.RowDiscount) * galmeliotransact_TaxGroups.Rate / 100), 0))/2),2) else 0 end  AS CGST",
                "CASE WHEN fromstate.StateId = tostate.StateId THEN 0 else round(SUM(coalesce((((galmeliotransact_JournalItems.Quantity*galmeliotransact_JournalItems.unitprice) - galmeliotransact_JournalItems.RowDiscount)* galmeliotransact_TaxGroups.Rate / 100), 0)),2) END AS IGST",
                "round(sum(coalesce((galmeliotransact_JournalItems.Quantity*galmeliotransact_JournalItems.unitprice) - galmeliotransact_JournalItems.RowDiscount,0)),2) as TaxableValue",
                "galmeliotransact_TaxGroups.Rate",
                "GalmelioTransact_Invoices.invoiceid",
            };

            // Grouping by invoice, both state ids and rate gives one row per invoice per tax rate,
            // so an invoice with items at two rates yields two rows.
            string[] groupbycolumns = new string[]
            {
               "invoiceid","fromstate.StateId","tostate.StateId",
                "galmeliotransact_TaxGroups.Rate",
            };

            // Products whose inventorytypeid is 5, 6 or 7 are left out of the totals by the Where
            // clause below.
            int[] inventorytype = new int[]
            {
                5,
                6,
                7
            };

            // The address-to-state chain uses left outer joins. If either state cannot be
            // resolved, its StateId is null and the CASE equality is not true, so the tax falls
            // entirely into IGST. Nothing in this query restricts it to a single invoice.
            Select select = new Select("GalmelioTransact_Invoices")
                            .Columns(columns)
                            .InnerJoin("galmeliotransact_Journals", Exp.EqColumns("GalmelioTransact_Invoices.invoiceid", "galmeliotransact_Journals.JournalId"))
                            .InnerJoin("GalmelioCrm_contactaddress AS billfrom", Exp.EqColumns("billfrom.ContactAddressId", "GalmelioTransact_Invoices.BillFromAddressId"))
                            .LeftOuterJoin("galmeliocrm_cities as fromcity", Exp.EqColumns("fromcity.cityid", "billfrom.cityid"))
                            .LeftOuterJoin("galmeliocrm_districts as  fromdistrict", Exp.EqColumns("fromdistrict.districtid", "fromcity.districtid"))
                            .LeftOuterJoin("galmeliocrm_states as fromstate", Exp.EqColumns("fromstate.stateid", "fromdistrict.stateid"))
                            .InnerJoin("GalmelioCrm_contactaddress AS billto", Exp.EqColumns("GalmelioTransact_Invoices.BillToAddressId", "billto.ContactAddressId"))
                            .LeftOuterJoin("galmeliocrm_cities as tocity", Exp.EqColumns("tocity.cityid", "billto.cityid"))
                            .LeftOuterJoin("galmeliocrm_districts as  todistrict", Exp.EqColumns("todistrict.districtid", "tocity.districtid"))
                            .LeftOuterJoin("galmeliocrm_states as tostate", Exp.EqColumns("tostate.stateid", "todistrict.stateid"))
                            .InnerJoin("galmeliotransact_JournalEntries", Exp.EqColumns("galmeliotransact_JournalEntries.JournalId", "galmeliotransact_Journals.JournalId"))
                            .InnerJoin("galmeliotransact_TaxGroups", Exp.EqColumns("galmeliotransact_TaxGroups.TaxGroupId", "galmeliotransact_JournalEntries.TaxGroupId"))
                            .InnerJoin("galmeliotransact_JournalItems", Exp.EqColumns("galmeliotransact_JournalItems.JournalEntryId", "galmeliotransact_JournalEntries.JournalEntryId"))
                            .InnerJoin("galmeliotransact_Items", Exp.EqColumns("galmeliotransact_JournalItems.Itemid", "galmeliotransact_Items.Itemid"))
                            .InnerJoin("galmeliotransact_Products", Exp.EqColumns("galmeliotransact_Products.Productid", "galmeliotransact_Items.Productid"))
                            .Where(!Exp.In("galmeliotransact_Products.inventorytypeid", (ICollection)inventorytype))
                            .GroupBy(groupbycolumns)
                            ;


            return select;
        }



    }
}
