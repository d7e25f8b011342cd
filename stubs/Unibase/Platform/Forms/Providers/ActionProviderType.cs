namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of an action provider, as its int ActionType: 1 runs before
    /// the save, 2 after it; the other kinds are run on their own.</summary>
    public enum ActionProviderType
    {
        Pre = 1,
        PreEventAction = 1,
        PreSaveExecution = 1,
        PostActionProvider = 2,
        Form = 3,
        FormAction = 4,
        PreAction = 1,
        PostAction = 2,
        JsonForm = 4,
        Post = 2
    }
}
