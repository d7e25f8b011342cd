namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a user's currency: the table's name and the columns the address manager names.
    /// </summary>
    public static class UserCurrencyEntity
    {
        public const string ObjectName = "unibase_usercurrency";

        public enum Property { UserCurrencyId, UserId, CurrencyId, OwnerId, StatusId }
    }
}
