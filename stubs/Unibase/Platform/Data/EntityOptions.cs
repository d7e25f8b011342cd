namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a row named by table, key column and key, for a save or
    /// delete without an Entity class.</summary>
    public class EntityOptions
    {
        public string TableName { get; set; }
        /// <summary>The older form's read condition, as text (e.g. *.docTypeId=="5").</summary>
        public string Filter { get; set; }
        public string PkColumn { get; set; }
        public object Id { get; set; }
        public bool IsNewEntity { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsExcludeFromAudit { get; set; }
        /// <summary>The columns that hold a user's or an employee's id.</summary>
        public UserColumnList UserColumns { get; set; }
    }
}
