namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the unit of a tenure (1 days, 2 months, 3 years), as the tenure type ids hold it.</summary>
    public enum TenureType
    {
        Days = 1,
        Months = 2,
        Years = 3
    }
}
