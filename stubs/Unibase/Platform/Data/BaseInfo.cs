using System;
using Unibase.Data.Sql;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): base of the read models. Its query is the table's rows
    /// unless the Info gives its own; the common columns of every table are here.</summary>
    public class BaseInfo
    {
        public long CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public long? LastUpdatedBy { get; set; }
        public DateTime? LastUpdatedDate { get; set; }
        public long TenantId { get; set; }
        public string VersionGuid { get; set; }
        public int StatusId { get; set; }

        public enum Property { CreatedBy, CreatedDate, LastUpdatedBy, LastUpdatedDate, TenantId, VersionGuid, StatusId }

        public virtual string __PkColumn => null;
        public virtual Select GetQuery() => new Select(((IInfo)this).__TableName).AllColumns();
    }
}
