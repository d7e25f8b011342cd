namespace Unibase.Platform.Objects
{
    /// <summary>Stand-in (Unibase platform): when a form action runs, as the ActionType numbers the host
    /// reads (1 before the save, 2 after).</summary>
    public enum VerbValues
    {
        Pre = 1,
        Post = 2
    }
}
