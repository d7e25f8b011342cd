namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a user of the platform: the table's name and the columns the address manager names.
    /// </summary>
    public static class UserEntity
    {
        public const string ObjectName = "unibasecmn_users";

        public enum Property { UserId, UserName, CIN }
    }
}
