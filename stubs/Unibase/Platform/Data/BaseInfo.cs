using System;
using System.Collections.Generic;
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

        public virtual Select GetQuery() => new Select(((IInfo)this).__TableName).AllColumns();

        /// <summary>The query for one request (an Info may read the caller's settings); the plain query by default.</summary>
        public virtual Select GetQuery(SelectRequest request) => GetQuery();

        /// <summary>The columns that name users (whose rights filter the rows): the common ones.</summary>
        public virtual List<UserColumn> GetUserColumns() => GetDefautUserColumns();

        public List<UserColumn> GetDefautUserColumns() => new List<UserColumn>
        {
            new UserColumn { ColumnName = "CreatedBy", IsEmployee = true },
        };
    }
}
