namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the form action kinds, by their older nested name.</summary>
    public static class FormAction
    {
        public enum FormActionType
        {
            PreAction = 1,
            PostAction = 2
        }
    }
}
