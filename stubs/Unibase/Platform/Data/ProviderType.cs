namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): whether a form action provider runs before (Pre) or
    /// after (Post) the save.</summary>
    public enum ProviderType
    {
        Pre = 1,
        Post = 2
    }
}
