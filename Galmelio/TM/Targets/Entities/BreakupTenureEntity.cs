namespace Galmelio.TM.Targets.Entities
{
    using System;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;

    /// <summary>
    /// Base entity for BreakupTenure (galmeliotm_breakuptenures). The ids are fixed (1 to 60), not
    /// given by the database.
    /// </summary>
    public class BreakupTenureEntity : BaseEntity, IEntity<long>
    {
        public Int64 BreakupTenureId { get; set; }
        public Int64 __Id { get; set; }
        public String BreakupTenureName { get; set; }

        public override bool __IsIdentity => false;
        public string __TableName => "galmeliotm_breakuptenures";
        public string __PkColumn => "breakuptenureid";

        public SortList GetDefaultSort()
        {
            var lst = new SortList();
            lst.Add(new Sort("breakuptenureid", Unibase.Data.Enums.SortOrder.Ascending));
            return lst;
        }
    }
}
