namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): a field change on a record: the record's version guid and
    /// the field's old and new value.</summary>
    public class DocPropertyActionObj
    {
        public string Versionguid { get; set; }
        public long OldId { get; set; }
        public long NewId { get; set; }
        /// <summary>Whether the change comes from a task rather than the document's own screen.</summary>
        public bool IsFromTask { get; set; }
    }
}
