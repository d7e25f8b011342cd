/*
 * Says whether a tax rate is a percent, a flat amount or variable, with values starting at 1.
 */
namespace Galmelio.Transact.Invoices.Enums
{
    public enum TaxRateType
    {
        Percent = 1,
        Flat = 2,
        Variable = 3
    }
}
