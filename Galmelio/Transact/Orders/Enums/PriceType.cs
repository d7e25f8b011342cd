namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>How an item is priced: by the composite (pack) price, by the piece price, or both.</summary>
    public enum PriceType
    {
        Composite = 1,
        Piece = 2,
        Both = 3
    }
}
