namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): whether a field change provider runs within the change
    /// (Synchronous) or after it.</summary>
    public enum ProviderActionType
    {
        Synchronous = 1,
        Asynchronous = 2
    }
}
