namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the kind of a form action (before the save, or run on its own).</summary>
    public enum FormActionType
    {
        PreAction = 1,
        Execute = 3
    }
}
