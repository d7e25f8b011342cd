namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the outcome recorded for a call to an outside system.</summary>
    public enum DataApiLogState
    {
        Created = 1,
        Failed = 2
    }
}
