/*
 * Carries, for one route, ids for the route, route address, contact address, contact, trip and
 * trip group, together with their status ids. It also holds a LatId and LngId pair, a Distance, a
 * visit count, a revisit flag, remarks and an image URL. ContactAddressId, RouteAddressId and
 * RouteId share names with RouteAddress info columns.
 */
using System.Diagnostics;
using Unibase.Data.Enums;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Routes.Requests
{
    public class RouteGpsTracking : BaseRequest
    {
        [DebuggerNonUserCode]
        public long ContactAddressId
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
        public long TripId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public long RouteAddressId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public long ContactId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public string RouteVersionguId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public int TripStatusId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public int TripGroupStatusId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public long TripGroupId
        {
            get;
            set;
        }

        /// <summary>
        /// Decimal, the same type RouteAddress uses for its LatId and LngId, so values pass between
        /// them without conversion.
        /// </summary>
        [DebuggerNonUserCode]
        public decimal LatId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public decimal LngId
        {
            get;
            set;
        }

		
		[DebuggerNonUserCode]
		public decimal Distance
		{
			get;
			set;
		}

        [DebuggerNonUserCode]
        public int RefstatusId
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public string Remarks
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public int VisitCount
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public string ImageURL
        {
            get;
            set;
        }

        [DebuggerNonUserCode]
        public bool IsReVisit
        {
            get;
            set;
        }
      
    }
}
