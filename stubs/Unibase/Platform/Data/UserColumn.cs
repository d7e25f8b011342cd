namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a column of an Info that names a user, and whether it is an employee.</summary>
    public class UserColumn
    {
        public string ColumnName { get; set; }
        public bool IsEmployee { get; set; }
    }
}
