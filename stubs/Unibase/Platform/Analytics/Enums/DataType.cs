namespace Unibase.Platform.Analytics.Enums
{
    /// <summary>Stand-in (Unibase platform): the type of a report column.</summary>
    public enum DataType
    {
        Number,
        Text
    }
}
