/*
 * Describes a price for one item under a price code, tied to a price list. GetQuery reads every
 * column of the custom-price table and adds the list's name, status and date from a left join on
 * pricelistid. Results default to ascending price-code order.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class CustomPrice : BaseInfo, IInfo
    {
        #region Properties
        public long CustomPriceId { get; set; }
        public long PriceCodeId { get; set; }
        public decimal PriceValue { get; set; }
        public long PriceValueId { get; set; }
        public long PriceListId { get; set; }
        public string PriceListName { get; set; }
        public long ItemId { get; set; }
        public long PriceStatusId { get; set; }
        public long PriceListStatusId { get; set; }
        public PriceCode PriceCode { get; set; }
        public PriceList PriceList { get; set; }
        public DateTime PriceListDate { get; set; }
        public long MrpId { get; set; }

        public string __TableName
        {
            get
            {
                return "GalmelioTransact_CustomPrices";
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The cp and pl aliases here must match the aliases used in the column list and the join
        /// condition.
        /// </summary>
        public override Select GetQuery()
        {
            // The list's statusid is aliased to priceliststatusid. That gives it a column name of
            // its own that matches the PriceListStatusId property.
            string[] arrColumns = new string[] { "cp.*", "pl.pricelistname", "pl.statusid as priceliststatusid" , "pl.pricelistdate" };

            // Being a left outer join, a custom price whose pricelistid matches no list is still
            // returned. Its list name, status and date then come back null.
            return (new Select("GalmelioTransact_CustomPrices cp").Columns(arrColumns).LeftOuterJoin("galmeliotransact_pricelists pl", Exp.EqColumns("cp.pricelistid", "pl.pricelistid")));
        }

        /// <summary>
        /// Sorts by PriceCodeId ascending, so prices for the same code come out next to each other.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("PriceCodeId", SortOrder.Ascending));
            return sortList;
        }

        /// <summary>
        /// The numeric keys run from 0 to 7.
        /// </summary>
        public enum Property
        {
            CustomPriceId = 0,
            PriceCodeId = 1,
            PriceValue =2,
            PriceListId=3,
            ItemId=4,
            PriceValueId=5,
            PriceListStatusId=6,
            IsDefault=7
        }
        #endregion
    }
}
