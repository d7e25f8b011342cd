/*
 * Quantity of an item at a branch, optionally narrowed by MrpId and BatchId, with
 * OldLastUpdatedDate and two flags; unlike most requests here it does not derive from BaseRequest.
 */
using System;

namespace Galmelio.Transact.Inventory.Requests
{
    public class ItemAvailability
    {
        public long ItemAvailabilityId { get; set; }

        public long ItemId { get; set; }

        public long BranchId { get; set; }

        public decimal Quantity { get; set; }

        public DateTime OldLastUpdatedDate { get; set; }

        public bool IsmanualsecData { get; set; }

        public long MrpId { get; set; }
        public long BatchId { get; set; } // the batch of the quantity (SAP import)
        public bool IsClaim { get; set; }
    }
}
