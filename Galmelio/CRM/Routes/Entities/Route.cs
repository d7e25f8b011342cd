/*
 * Maps route definitions and their dated schedule rows to database tables for the platform's data
 * layer. Each entity exposes its table and key column through `__TableName` and `__PkColumn`, and
 * lists its column names in a nested `Property` enum.
 */
#nullable enable
using Galmelio.CRM;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Entities
{
    public class RouteEntity : BaseEntity, IEntity<Int64>
    {
        /// <summary>
        /// The members match the property names, so they can stand in for column names as typed
        /// values, except `StatusId`, which has no matching property.
        /// </summary>
        public enum Property
        {
            routedefinitionid,
            routename,
            employeeid,
            schedulertypeid,
            schedulerdate,
            StatusId
        }
        public Int64 routedefinitionid { get; set; }
        public string? routename { get; set; }
        public Int64 employeeid { get; set; }
        public Int32 schedulertypeid { get; set; }
        public string? schedulerdate { get; set; }

        /// <summary>
        /// This is the table that the routedefinition update statements in the action providers
        /// write to.
        /// </summary>
        public string __TableName => "galmeliocrm_routedefinition";
        public string __PkColumn => "routedefinitionid";
        public Int64 __Id { get; set; }

        /// <summary>
        /// Sorts by key in ascending order when no sort is given, so results come back in a stable
        /// order.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("routedefinitionid", Unibase.Data.Enums.SortOrder.Ascending));
            return sortList;
        }
    }

    /// <summary>
    /// The attribute's casing of the table name differs from `__TableName` below; the two are
    /// separate declarations.
    /// </summary>
    [Table("GalmelioCrm_RouteSchedule")]
    [Audit(false)]
    public class RouteScheduleEntity : BaseEntity, IEntity<Int64>
    {
        public RouteScheduleEntity() { }
        public enum Property
        {
            routescheduleId,
            routeid,
            scheduledate,
            assignedto
        }
        public Int64 routescheduleId { get; set; }
        public Int64 routeid { get; set; }
        public DateTime scheduledate { get; set; }
        /// <summary>
        /// Holds the employee who runs the route on `scheduledate`; this is the column that a
        /// manager change rewrites for a date range.
        /// </summary>
        public Int64 assignedto { get; set; }

        public Int64 __Id { get; set; }
        public Int64 installedappid { get; set; }

        public string __PkColumn => "RouteScheduleId";

        public string __TableName => "galmeliocrm_RouteSchedule";
    }
}
