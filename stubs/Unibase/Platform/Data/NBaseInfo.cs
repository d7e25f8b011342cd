namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): base of the read models that name their table and key
    /// column by overriding them (string keys among them).</summary>
    public class NBaseInfo : BaseInfo
    {
        public virtual string __TableName => null;
        public string StatusName { get; set; }
    }
}
