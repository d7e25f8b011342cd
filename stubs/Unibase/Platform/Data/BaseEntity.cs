using System;

namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): base of the written rows, with the common columns of every
    /// table, which the repository fills on save.</summary>
    public class BaseEntity
    {
        public bool __IsNewEntity { get; set; }
        /// <summary>The JSON of the values the caller changes, for the platform's audit; the stand-in keeps no audit.</summary>
        public string __OriginalJson { get; set; }
        /// <summary>Whether the database gives the key (identity); else the caller sets it.</summary>
        public virtual bool __IsIdentity => true;
        /// <summary>The table and key column, for entities that give them by overriding.</summary>
        public virtual string __TableName => null;
        public virtual string __PkColumn => null;
        public long createdby { get; set; }
        public DateTime createddate { get; set; }
        public long? lastupdatedby { get; set; }
        public DateTime? lastupdateddate { get; set; }
        public long tenantid { get; set; }
        public string versionguid { get; set; }
        public int statusid { get; set; }
    }
}
