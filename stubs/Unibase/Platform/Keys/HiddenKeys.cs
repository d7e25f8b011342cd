namespace Unibase.Platform.Keys
{
    /// <summary>Stand-in (Unibase platform): the platform's own keys that no screen shows.</summary>
    public static class HiddenKeys
    {
        /// <summary>The tables whose records take their numbers from a sequence, each by its number (URN):
        /// the id of the table's doc type (unibase_doctypes by table name; 0 when it has none).</summary>
        public static class Sequence
        {
            public static long Organizations => TableUrn("galmeliocrm_organizations");

            private static long TableUrn(string tableName)
            {
                var id = Unibase.Data.Db.ScalarAsync(null, "SELECT doctypeid FROM unibase_doctypes WHERE lower(tablename) = lower(@table) ORDER BY doctypeid LIMIT 1",
                    new System.Collections.Generic.List<Unibase.Data.Parameter> { new Unibase.Data.Parameter("table", tableName) }).GetAwaiter().GetResult();
                return id == null || id is System.DBNull ? 0 : System.Convert.ToInt64(id);
            }
        }
    }
}
