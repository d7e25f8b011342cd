/*
 * Carries one MRP entry to save, with its date range, batch and quantity.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.PriceLists.Requests
{
    [Serializable]
    public class MRP : BaseRequest
    {
        #region Properties
        /// <summary>
        /// SplitItems holds further MRP requests of this same type, so one request can carry a list
        /// of sub-entries.
        /// </summary>
        public List<MRP> SplitItems { get; set; }
        public long MrpId { get; set; }
        public decimal Mrp { get; set; }
        public long ItemDcId { get; set; }
        public decimal Quantity { get; set; }
        public long BatchId { get; set; }
        public long ItemId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int StatusId { get; set; }
        /// <summary>
        /// The DocTypeName, DocTypeGroupName and IsCustom values are constants.
        /// </summary>
        public string DocTypeName { get { return "MRP"; } }

        public string DocTypeGroupName { get { return "GalmelioPriceList"; } }

        public bool IsCustom { get { return false; } }
        #endregion
    }
}
