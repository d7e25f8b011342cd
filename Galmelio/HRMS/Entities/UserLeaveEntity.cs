/*
 * Maps one row of the galmeliohrms_userleaves table to an entity for the Unibase data layer. It
 * holds the leave amounts as decimals so that fractional days fit, and the user, leave type and
 * leave policy ids. It also names the table, its key column userleaveid, and a default sort on
 * that key.
 */
namespace Galmelio.HRMS.Entities
{
    using System;
    using Unibase.Data;
    using Unibase.Data.Sorting;
    using Unibase.Platform.Data;

    /// <summary>
    /// Base entity for UserLeave
    /// <see cref="Galmelio.HRMS.Entities.UserLeaveEntity"/>
    /// </summary>
    public class UserLeaveEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// System identifier
        /// </summary>
        public Int64 UserLeaveId { get; set; }

        public Int64 __Id { get; set; }
        public Decimal AvailableLeaves { get; set; }
        public Decimal BalanceLeaves { get; set; }
        public Decimal UsedLeaves { get; set; }
        public Decimal CurrentlyBooked { get; set; }
        public Decimal TotalLeaves { get; set; }
        public Int64 UserId { get; set; }
        public Int64 LeaveTypeId { get; set; }
        public Int64 LeavePolicyId { get; set; }

        public string __TableName => "galmeliohrms_userleaves";
        public string __PkColumn  => "userleaveid";        
        /// <summary>
        /// Returns a new list on each call with one ascending sort on userleaveid, so a caller can
        /// change the list without affecting the default for others.
        /// </summary>
        public SortList GetDefaultSort() {
            var lst = new SortList();
            lst.Add(new Sort("userleaveid", Unibase.Data.Enums.SortOrder.Ascending));
            return lst;
        }
    }
}
