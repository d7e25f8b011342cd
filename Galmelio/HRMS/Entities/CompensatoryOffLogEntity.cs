/*
 * Maps one row of the galmeliohrms_compensatoryofflogs table to an entity for the Unibase data
 * layer. It holds the row's leave amount, its dates, its flags and the user, leave type and
 * attendance ids. It also names the table, its key column compensatoryofflogid, and a default sort
 * on that key.
 */
namespace Galmelio.HRMS.Entities
{
    using System;
    using Unibase.Data;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;

    /// <summary>
    /// Base entity for CompensatoryOffLog
    /// <see cref="Galmelio.HRMS.Entities.CompensatoryOffLogEntity"/>
    /// </summary>
    public class CompensatoryOffLogEntity : BaseEntity, IEntity<long>
    {
        public Int64 CompensatoryOffLogId { get; set; }
        public Int64 __Id { get; set; }
        public Decimal CompensatoryOffLeaves { get; set; }
        public Boolean IsExpired { get; set; }
        public Boolean IsUtilized { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime CompensatoryOffDate { get; set; }
        public Int64 UserId { get; set; }
        public Int64 LeaveTypeId { get; set; }
        public Int64 AttendanceId { get; set; }


        public string __TableName => "galmeliohrms_compensatoryofflogs";
        public string __PkColumn  => "compensatoryofflogid";        
        /// <summary>
        /// Builds a new SortList on every call with one ascending sort on compensatoryofflogid.
        /// Each caller gets its own list, so adding sorts to it does not change the default for
        /// anyone else.
        /// </summary>
        public SortList GetDefaultSort() {
            var lst = new SortList();
            lst.Add(new Sort("compensatoryofflogid", Unibase.Data.Enums.SortOrder.Ascending));
            return lst;
        }
    }
}
