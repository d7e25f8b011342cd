/*
 * Numbers three stock series kinds, starting at one rather than zero.
 */
namespace Galmelio.Transact.Inventory.Enums
{
    public enum StockSeriesType
    {
        None = 1,
        Manufacturer = 2,
        System = 3
    }
}
