namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kinds of form actions; Controller is the one that runs
    /// before the save (ActionType 1).</summary>
    public static class BaseEnum
    {
        public enum FormActions
        {
            Controller = 1
        }
    }
}
