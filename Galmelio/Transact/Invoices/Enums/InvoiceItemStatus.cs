/*
 * Tracks an invoice line from active through partial to completed, numbered 1 to 3.
 */
namespace Galmelio.Transact.Invoices.Enums
{
    public enum InvoiceItemStatus
    {
        Active = 1,
        Partial=2,
        Completed = 3
    }
}
