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

        /// <summary>The columns of every Info that hold a user: who created and who last changed the row.</summary>
        public System.Collections.Generic.List<UserColumn> GetDefautUserColumns() => new System.Collections.Generic.List<UserColumn>
        {
            new UserColumn { ColumnName = "createdby", IsEmployee = true },
            new UserColumn { ColumnName = "lastupdatedby", IsEmployee = true },
        };

        public virtual Select GetQuery() => new Select(((IInfo)this).__TableName).AllColumns();
    }
}
