namespace Galmelio.TM.Targets.Entities
{
    using System;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;

    /// <summary>
    /// Base entity for TenureType (galmeliotm_tenuretypes). The ids are fixed (1 to 16), not given by
    /// the database.
    /// </summary>
    public class TenureTypeEntity : BaseEntity, IEntity<long>
    {
        public Int64 TenureTypeId { get; set; }
        public Int64 __Id { get; set; }
        public String TenureTypeName { get; set; }

        public override bool __IsIdentity => false;
        public string __TableName => "galmeliotm_tenuretypes";
        public string __PkColumn => "tenuretypeid";

        public SortList GetDefaultSort()
        {
            var lst = new SortList();
            lst.Add(new Sort("tenuretypeid", Unibase.Data.Enums.SortOrder.Ascending));
            return lst;
        }
    }
}
