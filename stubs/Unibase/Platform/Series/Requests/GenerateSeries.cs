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
        /// <summary>The series' name (the older form names the series so, with its table and column).</summary>
        public string Name { get; set; }

        /// <summary>The older form names the series by its table's and column's numbers (URNs).</summary>
        public SeriesRequest SeriesRequest { get; set; }
        public long TableURN { get; set; }
        public long ColumnURN { get; set; }

        public GenerateSeries() { }

        public GenerateSeries(string tableName, string seriesColumnName, string name)
        {
            TableName = tableName;
            SeriesColumnName = seriesColumnName;
            Name = name;
        }
    }
}
