namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): who runs an action provider: the user's form, or the system, after the
    /// record is saved (2, as the ActionType of a provider run after the save).</summary>
    public enum ActionProviderExecutionType
    {
        User,
        System = 2
    }
}
