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

        public virtual string __PkColumn => null;

        private InfoProperties _properties;

        /// <summary>This Info's column values, as an object save takes them.</summary>
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore, IgnoreProperty]
        public InfoProperties Properties => _properties ??= new InfoProperties(this);
        public virtual Select GetQuery() => new Select(((IInfo)this).__TableName).AllColumns();

        /// <summary>The query of a read for this request; the Info's own query unless it needs the request.</summary>
        public virtual Select GetQuery(SelectRequest request) => GetQuery();

        /// <summary>The columns that hold a user's id (audit columns); Infos add their own.</summary>
        public List<UserColumn> GetDefautUserColumns() => new List<UserColumn>
        {
            new UserColumn { ColumnName = "CreatedBy", IsEmployee = false },
            new UserColumn { ColumnName = "LastUpdatedBy", IsEmployee = false }
        };

        public virtual List<UserColumn> GetUserColumns() => GetDefautUserColumns();

        /// <summary>The row this Info was read from, column by column (null when it was not read).</summary>
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore, IgnoreProperty]
        internal Dictionary<string, object> ReadRow { get; set; }

        /// <summary>The row it was read from as a JSON array of one column/value map, as the callers read a
        /// read's result back (JsonHelper.DeserializeJson of List of maps).</summary>
        public override string ToString() =>
            ReadRow == null ? base.ToString() : Newtonsoft.Json.JsonConvert.SerializeObject(new[] { ReadRow });
    }
}
