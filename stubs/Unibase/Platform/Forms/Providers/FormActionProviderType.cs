namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action provider runs: before (1) or after (2)
    /// the form is saved.</summary>
    public enum FormActionProviderType
    {
        PreAction = 1,
        PostAction = 2
    }
}
