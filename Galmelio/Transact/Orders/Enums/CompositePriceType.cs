namespace Galmelio.Transact.Orders.Enums
{
    public enum CompositePriceType
    {
        /// <summary>
        /// None is 1, not 0, so a default-initialised field holds no defined member.
        /// </summary>
        None = 1,
        CompositePrice = 2,
        PiecePrice = 3,
        Both = 4,
        PostTax = 5, // the composite price taken after tax, that the Estimates module names
        PTR = 6, // OrderManager
        LineItem = 7, // OrderManager
        IncludeComponentPriceOnly = PiecePrice // OrderManager
    }
}
