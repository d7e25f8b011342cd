namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): when a form action provider runs, as the ActionType number
    /// the host reads (1 before the save, 2 after).</summary>
    public enum ActionProviderType
    {
        Pre = 1,
        PreEventAction = 1,
        PreSaveExecution = 1,
        PostActionProvider = 2
    }
}
