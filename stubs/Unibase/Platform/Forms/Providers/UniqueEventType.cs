namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the event a provider is run on.</summary>
    public enum UniqueEventType
    {
        PreActionProvider = 1,
        PostActionProvider = 2
    }
}
