namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a currency: the table's name and the columns the address manager names.
    /// </summary>
    public static class UnibaseCurrencyEntity
    {
        public const string ObjectName = "unibase_currency";

        public enum Property { CurrencyId, CurrencyName, StatusId }
    }
}
