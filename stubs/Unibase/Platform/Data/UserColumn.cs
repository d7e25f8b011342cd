namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a column of an Info that holds a user's or an employee's id.</summary>
    public class UserColumn
    {
        public string ColumnName { get; set; }
        public bool IsEmployee { get; set; }
    }
}
