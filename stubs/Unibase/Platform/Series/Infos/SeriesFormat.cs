using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Series.Infos
{
    /// <summary>Stand-in (Unibase platform): the period a series numbers in (table unibase_seriesformats).</summary>
    public class SeriesFormat : BaseInfo, IInfo
    {
        public long SeriesFormatId { get; set; }
        public long SeriesId { get; set; }
        /// <summary>The pattern the period's codes are made from.</summary>
        public string seriesformat { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }

        public string __TableName => "unibase_seriesformats";

        public SortList GetDefaultSort() => new SortList { new Sort("todate", Unibase.Data.Enums.SortOrder.Descending) };
    }
}
