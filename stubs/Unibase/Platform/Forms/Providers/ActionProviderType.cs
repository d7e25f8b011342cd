namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): whether a form action provider runs before (Pre) or after
    /// (Post) the save.</summary>
    public enum ActionProviderType
    {
        Pre = 1,
        Post = 2
    }
}
