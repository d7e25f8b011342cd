using System;

namespace Unibase.Platform.Series.Requests
{
    /// <summary>Stand-in (Unibase platform): asks a series for its next code.</summary>
    public class GenerateSeries
    {
        public long SeriesId { get; set; }
        public DateTime? TransactionDate { get; set; }
        public string TableName { get; set; }
        public string SeriesColumnName { get; set; }
    }
}
