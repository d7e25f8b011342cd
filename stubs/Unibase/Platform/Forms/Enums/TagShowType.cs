namespace Unibase.Platform.Forms.Enums
{
    /// <summary>Stand-in (Unibase platform): how a tag's values are picked (a tag's tagshowtypeid).</summary>
    public enum TagShowType
    {
        SingleValue = 1
    }
}
