/*
 * Row mapping for one contact's target under a target definition, for one tag and one breakup
 * tenure, keyed by contacttargetid and read in ascending id order by default; Decimal keeps the
 * target value exact rather than binary floating point.
 */
namespace Galmelio.TM.Objects.Targets.Entities
{
    using System;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;

    /// <summary>
    /// Base entity for ContactTarget (galmeliotm_contacttargets)
    /// </summary>
    public class ContactTargetEntity : BaseEntity, IEntity<long>
    {
        public Int64 ContactTargetId { get; set; }
        public Int64 __Id { get; set; }
        public Int64 TagId { get; set; }
        public Int32 BreakupTenureId { get; set; }
        public Int64 TargetDefinitionId { get; set; }
        public Decimal TargetValue { get; set; }
        public Int64 ContactId { get; set; }

        public string __TableName => "galmeliotm_contacttargets";
        public string __PkColumn => "contacttargetid";

        public SortList GetDefaultSort()
        {
            var lst = new SortList();
            lst.Add(new Sort("contacttargetid", Unibase.Data.Enums.SortOrder.Ascending));
            return lst;
        }
    }
}
