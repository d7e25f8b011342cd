namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of an action provider, as its int ActionType: 1 runs before
    /// the save (a View fills the posted values before they are written), 2 after it; the other kinds are run on their own.</summary>
    public enum FormActionType
    {
        Pre = 1,
        PreAction = 1,
        PreActionProvider = 1,
        Post = 2,
        PostOperation = 2,
        Biz_Integration = 3,
        Execute = 4,
        Manual = 5,
        Provider = 6,
        Trigger = 7,
        UserStoryTemplateCreation = 8,
        View = 1
    }
}
