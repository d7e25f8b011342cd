namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action (before the save, or run on its own).</summary>
    public enum FormActionType
    {
        PreAction = 1,
        Execute = 3,
        Pre = 1, PreActionProvider = 1, Post = 2, PostOperation = 2, Biz_Integration = 4, Manual = 5, Provider = 6, Trigger = 7, UserStoryTemplateCreation = 8, View = 9
    }
}
