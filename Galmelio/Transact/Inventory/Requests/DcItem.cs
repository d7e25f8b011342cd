/*
 * Request model for one line of a Dc, tied to its header by DcId and to the item by ItemId, with
 * pack and piece counts, MRP and batch selection, and separate In_ and Out_ quantities beside the
 * plain Quantity, DeliveredQty and DamagedQty. Nothing here computes one quantity set from
 * another, so whichever set a caller fills is the one carried.
 */
using System;
using System.Collections.Generic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Requests;

public class DcItem: BaseRequest
{
    public long DcItemId { get; set; }
    public long ItemId { get; set; }
    public long ItemRecId { get; set; }

    /// <summary>
    /// Int32 is the same type as int, so this matches Dc.DcTypeId directly.
    /// </summary>
    public Int32 DcTypeId { get; set; }
    public decimal PackCount { get; set; }
    public decimal PackSize { get; set; }
    public long DcId { get; set; }
    public decimal Packs { get; set; }
    public decimal Pieces { get; set; }

    public long OldDcItemId { get; set; }

    public long AlternateUnitId { get; set; }

    public bool ExchangeDC { get; set; }

    public decimal DefaultSize { get; set; }

    public bool IsSplitDcItem { get; set; }

        #region Mrp and Batch
        public decimal Mrp { get; set; }
        public long MrpId { get; set; }
		public bool IsBomItem { get; set; }

		public long BatchId { get; set; }
		public decimal Weight { get; set; }
		public string LoBMRP { get; set; }
		public bool IsFlexibleQty { get; set; }
        public bool IsDirectDc { get; set; }
		public bool AutoCreateDC { get; set; }
        public bool EnableMrp { get; set; }

        #endregion
        public int DcItemStatusId { get; set; }

        public long ParentId { get; set; }

        /// <summary>
        /// Each direction has ordered, delivered and damaged amounts; all are decimal, so
        /// fractional quantities pass through unchanged.
        /// </summary>
        public decimal In_Quantity { get; set; }
        public decimal Out_Quantity { get; set; }
        public decimal In_DeliveredQty { get; set; }
        public decimal Out_DeliveredQty { get; set; }
        public decimal In_DamagedQty { get; set; }
		public decimal Out_DamagedQty { get; set; }
		public decimal Quantity { get; set; }
        public decimal DeliveredQty { get; set; }
        public decimal DamagedQty { get; set; }

        public long BranchId { get; set; }
        public long OldBranchId { get; set; }
        public long LobId { get; set; }

        #region to identify Invoice Item to DC Item Conversion
        public long InvoiceItemId { get; set; }
        public long OrderItemId { get; set; }

        public long InvoiceId { get; set; }

        public long OrderId { get; set; }

        /// <summary>
        /// A list of DcItem ids, null unless assigned; it is the only collection on this class.
        /// </summary>
        public List<long> DeleteDcItems { get; set; }
    #endregion
    public bool AutoMRPAllocation { get; set; }
    public Int32 OrderTypeId { get; set; }
    public string PurchaseTransferNo { get; set; }
    public bool CheckAvailbility { get; set; }

    public string DcTypeName { get; set; }

    public bool IsDraft { get; set; }
    public decimal UPrice { get; set; }
    }
