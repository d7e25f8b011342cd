namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the publishing status a row is saved with (StatusId).</summary>
    public enum Statuses
    {
        Published = 1
    }
}
