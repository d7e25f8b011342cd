namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): a numbering series.</summary>
    public class Series
    {
        public long SeriesId { get; set; }
        public string SeriesName { get; set; }
    }
}
