using System;
using System.Collections.Generic;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Requests
{
    /// <summary>
    /// Request to schedule a route; dates come in as strings, either as a flat list or split into
    /// weeks one to five.
    /// </summary>
    public class RouteSchedule : BaseRequest
    {
        public long RouteScheduleId { get; set; }

        public long installedappid { get; set; }
        public List<string> SchedulerDates { get; set; }

        public long RouteId { get; set; }
        public DateTime ScheduleDate { get; set; }
        public long AssignedTo { get; set; }
        public DateTime CreatedDate { get; set; }
        public long CreatedBy { get; set; }
        /// <summary>
        /// Nullable because a schedule that was never edited has no update date or updater.
        /// </summary>
        public DateTime? LastUpdatedDate { get; set; }
        public long? LastUpdatedBy { get; set; }
        public int StatusId { get; set; }
        public long TenantId { get; set; }
        public List<string> FirstWeek { get; set; }  // Array of first week dates
        public List<string> SecondWeek { get; set; } // Array of second week dates
        public List<string> ThirdWeek { get; set; }  // Array of third week dates
        public List<string> FourthWeek { get; set; } // Array of fourth week dates
        public List<string> FifthWeek { get; set; }  // Array of Fifth week dates
        /// <summary>
        /// Dates given by week pattern rather than by calendar week; the shown code doesn't state
        /// how it relates to the week lists.
        /// </summary>
        public List<string> WeekWise { get; set; }
        public int SchedulerType { get; set; }
    }
}
