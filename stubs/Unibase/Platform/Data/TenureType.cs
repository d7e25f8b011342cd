namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): the unit of a tenure (1 days, 2 months, 3 years), as the tenure type ids hold it;
    /// the ids 4 to 16 are the further tenure types the targets seed (galmeliotm_tenuretypes) and name by this enum.</summary>
    public enum TenureType
    {
        Days = 1,
        Months = 2,
        Years = 3,
        Seconds = 4,
        Minutes = 5,
        Hours = 6,
        Week = 7,
        Quarter = 8,
        BiAnnual = 9,
        Annual = 10,
        Yearly = 11,
        HalfYearly = 12,
        Quarterly = 13,
        Monthly = 14,
        Weekly = 15,
        Daily = 16
    }
}
