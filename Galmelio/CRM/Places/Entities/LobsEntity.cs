namespace Galmelio.CRM.Places.Entities
{
    /// <summary>
    /// Table definition of a line of business: the table's name and the columns the address manager names.
    /// </summary>
    public static class LobsEntity
    {
        public const string ObjectName = "galmeliocmn_lobs";

        public enum Property {  }
    }
}
