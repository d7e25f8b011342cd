using System.Text.Json.Serialization;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Record for one batch allocation row, linking a delivery challan item to a batch and MRP with
    /// its packs and quantity.
    /// </summary>
    public class InvoiceBatchAllocation : BaseInfo, IInfo
    {
        #region Enums        
        #endregion

        #region Public Properties
        /// <summary>
        /// Field BatchAllocationId.
        /// </summary>        
        public long BatchAllocationId { get; set; }

        /// <summary>
        /// Field DcItemId.
        /// </summary>        
        public long DcItemId { get; set; }

        /// <summary>
        /// Field BatchId.
        /// </summary>        
        public long BatchId { get; set; }

        /// <summary>
        /// Field MrpId.
        /// </summary>        
        public long MrpId { get; set; }

        /// <summary>
        /// Field BatchNo.
        /// </summary>        
        public string BatchNo { get; set; }

        /// <summary>
        /// Field Packs.
        /// </summary>        
        public int Packs { get; set; }

        /// <summary>
        /// Field Qty.
        /// </summary>        
        public decimal Qty { get; set; }

        /// <summary>
        /// Field OrderItemId.
        /// </summary>        
        public long OrderItemId { get; set; }

        /// <summary>
        /// Field DcTypeId.
        /// </summary>        
        public int DcTypeId { get; set; }

        /// <summary>
        /// The view name, not a base table; records are read from this view.
        /// </summary>
        public string __TableName
        {
            get { return "vw_GalmelioTransact_InvoiceBatchAllocationsInfo"; }
        }
        #endregion
        #region Constructors        
        #endregion

        #region Properties
        /// <summary>
        /// Specifies fields of the InvoiceBatchAllocation table.
        /// </summary>
        public enum Property
        {
            /// <summary>
            /// Only these four fields are listed here; the other properties of the record have no
            /// entry in this enum.
            /// </summary>
            BatchAllocationId,
            DcItemId,
            BatchId,
            DcTypeId
        }
        #endregion

        #region Public Methods        

        /// <summary>
        /// Orders by BatchAllocationId ascending, which gives a stable order when no other sort is
        /// asked for.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sorts = new();
            sorts.Add(new Sort("BatchAllocationId", SortOrder.Asc));
            return sorts;
        }
        #endregion
    }
}
