/*
 * Describes a voucher type read from the unibase_series table, with a query that returns series
 * rows under voucher type names and a default sort by id.
 */
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sql;
using System.Xml.Serialization;
using Unibase.Data;

namespace Galmelio.Integrations.Tally.Infos
{
    /// <summary>
    /// Information of VoucherType
    /// </summary>
    public class VoucherType : BaseInfo, IInfo
    {
        public long VoucherTypeId { get; set; } = 0;
        public string VoucherTypeName { get; set; } = "Invoice";
        public string Parent { get; set; } = "";
        public string VersionId { get; set; } = "";
        public enum Property
        {
            LastUpdatedDate
        }
        /// <summary>
        /// Returns an empty table name, because the query below names its own source table.
        /// </summary>
        public string __TableName => "";

        public SortList GetDefaultSort()
        {
            var sorts = new SortList();
            // A descending sort on VoucherTypeId puts the highest ids first.
            sorts.Add(new Sort(nameof(VoucherTypeId), SortOrder.Descending));
            return sorts;
        }
        public override Select GetQuery()
        {
            // The column aliases match the property names, so seriesid fills VoucherTypeId,
            // seriesname fills VoucherTypeName and versionguid fills VersionId.
            return new Select("unibase_series s")
            .Columns(
                "s.seriesid as vouchertypeid",
                "s.seriesname as vouchertypename",
                "s.versionguid as versionid"
            );

        }
    }

}
