namespace Unibase.Platform.Forms.Enums
{
    /// <summary>Stand-in (Unibase platform): who keeps a tag (a tag's tagtypeid): 1 the system.</summary>
    public enum TagType
    {
        System = 1
    }
}
