namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): what a form action does with the record (ActionType of a provider).</summary>
    public enum RecordActionType
    {
        Set
    }
}
