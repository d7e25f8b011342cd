namespace Unibase.Data.Sql
{
    /// <summary>Stand-in (Unibase platform): a column a query selects.</summary>
    public class SelectField
    {
        public SelectField(string name) { Name = name; }

        public string Name { get; }
    }

    /// <summary>Stand-in (Unibase platform): the older form of choosing a query's columns.</summary>
    public static class SelectFields
    {
        public static Select Select(this Select select, SelectField field) => select.Columns(field.Name);
    }
}
