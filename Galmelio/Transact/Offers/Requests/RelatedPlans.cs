using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Galmelio.Transact.Invoices.Enums;

namespace Galmelio.Transact.Offers.Requests
{
    /// <summary>
    /// Request holding a contact's order lines, with the date and InvoiceApplyType they apply
    /// under.
    /// </summary>
    public class RelatedPlans: BaseRequest
    {
        public List<RefItem> OrderItems { get; set; }
        public long ContactId { get; set; }
        public DateTime ApplyDate { get; set; }
        public InvoiceApplyType ApplyType { get; set; }
        /// <summary>The items whose POS packs and prices are asked for (ItemManager.GetRelatedOfferWithPriceAsync).</summary>
        public List<long> ProductIds { get; set; }
        /// <summary>The content type whose taxonomy gives the packs when the items have no POS packs.</summary>
        public long BacklogTid { get; set; }
    }
    /// <summary>
    /// One order line: the item, its quantity and its row total.
    /// </summary>
    public class RefItem
    {
        public long ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal RowTotal { get; set; }
    }
}
