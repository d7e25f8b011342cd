namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action does with the record (ActionType of a provider): Set fills
    /// the posted values before they are written (1, run before the save).</summary>
    public enum RecordActionType
    {
        Set = 1
    }
}
