namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of a form's action provider (when it runs).</summary>
    public enum ActionProviderType
    {
        PreAction = 1, Pre = PreAction, PreSaveExecution = PreAction, PreEventAction = PreAction,
        PostAction = 2, PostActionProvider = PostAction,
        FormAction = 3, Form = FormAction, JsonForm = 4
    }
}
