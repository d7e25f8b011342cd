using System;

namespace Galmelio.Transact.Invoices.Enums
{
    /// <summary>
    /// Numbers follow lifecycle order from Draft to Paid; Void is last.
    /// </summary>
    public enum InvoiceStatus
    {
        Draft = 1,
        Active = 2,
        Confirmed = 3,
        PartialPaid = 4,
        Paid = 5,
        Void = 6,
        Returned = 7,
        Unpaid = Confirmed,
        Cancelled = Void,
        Approved = Active, // an invoice approved and not yet confirmed (InvoiceManager's credit lists)
        Posted = Confirmed // an invoice posted to the ledgers (InvoiceManager's credit lists)

    }
}
