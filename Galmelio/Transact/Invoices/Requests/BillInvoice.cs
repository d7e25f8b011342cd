using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Requests
{
    /// <summary>
    /// A request to bill an order: the order to invoice, whether payments are adjusted against the
    /// invoice, and the system notes saved with it.
    /// </summary>
    [Serializable]
    public class BillInvoice : BaseRequest
    {
        public long OrderId { get; set; }
        public bool AutoAdjustment { get; set; }
        public string SystemNotes { get; set; }
    }
}
