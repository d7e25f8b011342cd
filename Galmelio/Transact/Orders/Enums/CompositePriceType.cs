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
        PostTax = 5, // the composite price taken after tax, that 025 names
        PTR = 6, // 009's OrderManager
        LineItem = 7, // 009's OrderManager
        IncludeComponentPriceOnly = PiecePrice // 009's OrderManager
    }
}
