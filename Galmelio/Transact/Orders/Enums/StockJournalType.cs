namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Kind of stock journal an order line belongs to: a normal line or a stock journal (SJ) line.</summary>
    public enum StockJournalType
    {
        Normal = 0,
        SJ = 1
    }
}
