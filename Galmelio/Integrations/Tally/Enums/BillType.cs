/*
 * Kinds of bill allocation, numbered from 1; AgstRef is the text PaymentBillAllocation's query
 * writes into its BillType string.
 */
namespace Galmelio.Integrations.Tally.Enums
{
    public enum BillType
    {
        Advance=1,
        AgstRef,
        NewRef,
        OnAccount
    }
}
