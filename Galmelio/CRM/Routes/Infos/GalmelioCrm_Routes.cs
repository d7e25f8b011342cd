/*
 * Maps two tables for route planning. Route reads galmeliocrm_routedefinition and attaches the
 * matching contact's name as RouteAssignedEmployee through a left join on employeeid.
 * GetDefaultSort orders Route by routedefinitionid. RouteSchedule names GalmelioCrm_RouteSchedule
 * and sorts by RouteScheduleId. It holds the schedule date, the assignee and dates grouped into
 * five weekly lists.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System;

namespace Galmelio.CRM.Routes.Infos
{
	/// <summary>
	/// Every column comes from the route-definition table except RouteAssignedEmployee.
	/// </summary>
	public class Route : BaseInfo, IInfo
	{
        [DebuggerNonUserCode]
        public long RouteDefinitionId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
		public string RouteName
		{
			get;
			set;
		}

		/// <summary>
		/// Matched against galmeliocrm_contacts.contactid, so this id is a contact id.
		/// </summary>
		[DebuggerNonUserCode]
		public long EmployeeId
		{
			get;
			set;
		}
		
		[DebuggerNonUserCode]
		public int SchedulerTypeId
		{
			get;
			set;
		}
		
		/// <summary>
		/// Held as text, unlike RouteSchedule.ScheduleDate, which is a DateTime.
		/// </summary>
		[DebuggerNonUserCode]
		public string SchedulerDate
		{
			get;
			set;
		}
		
		/// <summary>
		/// Null in the result when EmployeeId has no matching contact, because the join is a left
		/// outer join.
		/// </summary>
		[DebuggerNonUserCode]
		public string RouteAssignedEmployee
		{
			get;
			set;
		}
		
		[DebuggerNonUserCode]
		public string __TableName
		{
			get
			{
				return "galmeliocrm_routedefinition";
			}
		}

		[DebuggerNonUserCode]
		public SortList GetDefaultSort()
		{
			SortList sort = new SortList();
			sort.Add(new Sort("routedefinitionid", SortOrder.Asc));
			return sort;
		}
		
		/// <summary>
		/// Lists both SchedulerDate and ScheduleDate, and also StatusId, which the query selects
		/// but the class declares no property for.
		/// </summary>
		public enum Property
		{
			RouteDefinitionId,

			RouteName,
			EmployeeId,
			SchedulerTypeId,
			SchedulerDate,
			StatusId,
			ScheduleDate
		}
		
		[DebuggerNonUserCode]	
		public override Select GetQuery()
		{
			// Every column is table-qualified because galmeliocrm_contacts is joined too and
			// shares names like statusid and createdby.
			string[] columns = { "galmeliocrm_routedefinition.routedefinitionid", 
				"galmeliocrm_routedefinition.routename", 
				"galmeliocrm_routedefinition.employeeid", 
				"galmeliocrm_routedefinition.schedulertypeid", 
				"galmeliocrm_routedefinition.schedulerdate", 
				"galmeliocrm_routedefinition.createdby", 
				"galmeliocrm_routedefinition.tenantid", 
				"galmeliocrm_routedefinition.versionguid", 
				"galmeliocrm_routedefinition.statusid", 
				"galmeliocrm_routedefinition.createddate", 
				"galmeliocrm_routedefinition.lastupdateddate", 
				"galmeliocrm_routedefinition.lastupdatedby", 
				"galmeliocrm_routedefinition.latid", 
				"galmeliocrm_routedefinition.lngid", 
				"galmeliocrm_routedefinition.ownerid", 
				"galmeliocrm_routedefinition.remoteid", 
				"galmeliocrm_routedefinition.sourceid", 
				"galmeliocrm_routedefinition.ipaddress", 
				"galmeliocrm_routedefinition.deviceid", 
				"galmeliocrm_routedefinition.installedappid", 
                "galmeliocrm_Contacts.ContactName AS RouteAssignedEmployee" };
				
			// A route with no employee, or with an employee id that has no contact row, is still
			// returned, with RouteAssignedEmployee empty.
			return new Select("galmeliocrm_routedefinition")
				.Columns(columns)
                .LeftOuterJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_routedefinition.employeeid"));
		}
	}

    /// <summary>
    /// AssignedTo holds an id, RouteId points at a route, and ScheduleDate is a DateTime rather
    /// than text.
    /// </summary>
    public class RouteSchedule : BaseInfo, IInfo
    {
        [DebuggerNonUserCode]
        public long RouteScheduleId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public long RouteId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public DateTime ScheduleDate
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public long AssignedTo
        {
            get;
            set;
        }


        /// <summary>
        /// A single string here, while the request type RouteSchedule in Routes.Requests carries
        /// SchedulerDates as a List&lt;string&gt;, so values crossing between them need converting.
        /// </summary>
        [DebuggerNonUserCode]
        public string SchedulerDates
        {
            get;
            set;
        }
        [DebuggerNonUserCode]    
        public List<string> FirstWeek { get; set; }  // Array of first week dates
        [DebuggerNonUserCode]
        public List<string> SecondWeek { get; set; } // Array of second week dates
        [DebuggerNonUserCode]
        public List<string> ThirdWeek { get; set; }  // Array of third week dates 
        [DebuggerNonUserCode]
        public List<string> FourthWeek { get; set; } // Array of fourth week dates
        [DebuggerNonUserCode]
        public List<string> FifthWeek { get; set; } // Array of Fifth week dates
       
        [DebuggerNonUserCode]
        public string UniqueId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public string __TableName
        {
            get
            {
                return "GalmelioCrm_RouteSchedule";
            }
        }

        [DebuggerNonUserCode]
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("RouteScheduleId", SortOrder.Asc));
            return sort;
        }

        /// <summary>
        /// Includes SalesPersonName and RouteName, which this class declares no property for, next
        /// to its own fields.
        /// </summary>
        public enum Property
        {
            RouteScheduleId,
            RouteId,
            SchedulerDates,
            SalesPersonName,
            RouteName,
            ScheduleDate,
            AssignedTo,
            StatusId,
            TenantId,
            UniqueId,
        }
    }
}
