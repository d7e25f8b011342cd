/*
 * Describes a price code record and how to read it. GetQuery builds a select over the price codes
 * table, left-joined to the LOB table for its name and short code. GetDefaultSort orders by name.
 * __TableName names a view that is separate from the select that GetQuery builds.
 */
using System;
using System.ComponentModel;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class PriceCode : BaseInfo, IInfo
    {
        public long PriceCodeId { get; set; }
        public string PriceCodeName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Filled by the lobname column that the LOB join supplies.
        /// </summary>
        public string Lobname { get; set; }
        public long LobId { get; set; }
        public decimal Percentage { get; set; }
        public decimal FixedValue { get; set; }
        public bool IsItemwise { get; set; }
        public bool TaxInclusive { get; set; }
        public bool IncludeExcise { get; set; }
        public bool IsSeperateExcise { get; set; }
        public long AdvancePriceCodeId { get; set; }
        public string Code { get; set; }
        public long SeriesId { get; set; }
        public long InstalledAppId { get; set; }
        public string SeriesName { get; set; }
        /// <summary>
        /// Lists only six of the class's properties.
        /// </summary>
        public enum Property
        {
            PriceCodeId,
            PriceCodeName,
            Description,
            Percentage,
            LobId,
            IncludeExcise,
        }
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_PriceCodeInfo";
            }
        }
        public SortList GetDefaultSort()
        {
            SortList lSortList = new SortList();
            // One key only: price code name, ascending, so codes with equal names have no set
            // order among themselves.
            lSortList.Add(new Sort("PriceCodeName", Unibase.Data.Enums.SortOrder.Ascending));
            return lSortList;
        }
        public override Select GetQuery()
        {
            // Two CASE columns turn flags into labels. For example, taxinclusive true gives
            // taxsetting 'Tax Inclusive' and false gives 'Tax Exclusive', and isitemwise true
            // gives pricesetting 'Item wise price'. The id is selected a second time as pk_id. No
            // column is selected for IsSeperateExcise, AdvancePriceCodeId, Code, SeriesId or
            // SeriesName.
            string[] cols1 = {
								 "galmeliotransact_pricecodes.pricecodeid",
"galmeliotransact_pricecodes.pricecodename",
"galmeliotransact_pricecodes.description",
"galmeliotransact_pricecodes.lobid",
"galmeliotransact_pricecodes.percentage",
"galmeliotransact_pricecodes.fixedvalue",
"galmeliotransact_pricecodes.isitemwise",
"galmeliotransact_pricecodes.roundingid",
"galmeliocmn_lobs.lobname",
"galmeliotransact_pricecodes.versionguid",
"galmeliotransact_pricecodes.taxinclusive",
"galmeliotransact_pricecodes.includeexcise",
"galmeliotransact_pricecodes.statusid",
"galmeliotransact_pricecodes.createddate",
"galmeliotransact_pricecodes.createdby",
"galmeliotransact_pricecodes.lastupdateddate",
"galmeliotransact_pricecodes.lastupdatedby",
"galmeliotransact_pricecodes.latid",
"galmeliotransact_pricecodes.lngid",
"galmeliotransact_pricecodes.sourceid",
"galmeliotransact_pricecodes.ownerid",
"galmeliotransact_pricecodes.remoteid",
"galmeliotransact_pricecodes.tenantid",
"galmeliotransact_pricecodes.installedappid",
"CASE WHEN galmeliotransact_pricecodes.taxinclusive = true THEN 'Tax Inclusive'::text ELSE 'Tax Exclusive'::text END AS taxsetting",
"CASE WHEN galmeliotransact_pricecodes.isitemwise = true THEN 'Item wise price'::text ELSE 'Mark-up/Mark-down Item price'::text END AS pricesetting",
"galmeliocmn_lobs.shortcode AS lobshortcode",
"galmeliotransact_pricecodes.pricecodeid AS pk_id"};
            // The outer join keeps price codes whose lobid matches no LOB row, and for those rows
            // lobname and lobshortcode come back null.
            return new Select("galmeliotransact_pricecodes")
                 .Columns(cols1)
                .LeftOuterJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliotransact_pricecodes.lobid", "galmeliocmn_lobs.lobid"));
        }
    }
}
