namespace Galmelio.Transact.Orders.Enums
{
    /// <summary>Line-of-business price types passed to the price list look-ups (as their int Type).</summary>
    public static class LOBEnum
    {
        public const int Sales = 1;
        public const int Purchase = 2;
    }
}
