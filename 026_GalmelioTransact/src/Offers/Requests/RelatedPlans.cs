using System;
using System.Collections.Generic;
using Unibase.Platform.Data;
using Galmelio.Transact.Invoices.Enums;

namespace Galmelio.Transact.Offers.Requests
{
    public class RelatedPlans: BaseRequest
    {
        public List<RefItem> OrderItems { get; set; }
        public long ContactId { get; set; }
        public DateTime ApplyDate { get; set; }
        public InvoiceApplyType ApplyType { get; set; }
    }
    public class RefItem
    {
        public long ItemId { get; set; }
        public decimal Quantity { get; set; }
        public decimal RowTotal { get; set; }
    }
}
