namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): who runs an action provider: the user's form, or the system.</summary>
    public enum ActionProviderExecutionType
    {
        User,
        System
    }
}
