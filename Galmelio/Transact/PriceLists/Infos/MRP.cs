/*
 * Describes a maximum retail price for an item over a date range from FromDate to ToDate. It also
 * carries quantity, batch and item-DC ids. No GetQuery override is declared in this class. The
 * default sort is ascending by FromDate.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.Transact.PriceLists.Infos
{
    [Serializable]
    public class MRP : BaseInfo, IInfo
    {
        #region Properties
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public long ItemId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int StatusId { get; set; }
        public decimal Quantity { get; set; }
        public decimal MrpQuantity { get; set; }
        public long ItemDcId { get; set; }
        public long BatchId { get; set; }



        public string __TableName
        {
            get
            {
                return "GalmelioTransact_Mrps";
            }
        }

        /// <summary>
        /// With ascending FromDate, the earliest-starting price range for an item comes first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("FromDate", SortOrder.Ascending));
            return sortList;
        }

        /// <summary>
        /// Only four fields have keys here, numbered 0 to 3.
        /// </summary>
        public enum Property
        {
            MrpId = 0,
            ItemId = 1,
            FromDate = 2,
            Mrp = 3
        }
        #endregion

        #region Constructors
        #endregion
    }
}
