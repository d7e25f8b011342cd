/*
 * Classifies an invoice charge as an expense or a discount, with values starting at 1.
 */
namespace Galmelio.Transact.Invoices.Enums
{
    public enum ChargeType
    {
        Expense = 1,
        Discount = 2
    }
}
