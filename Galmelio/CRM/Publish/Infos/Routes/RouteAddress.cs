/*
 * Describes one stop on a route: the route-address row joined to the contact address it points at
 * and to that address's contact. GetQuery aliases the tables ra, ca and c. GetDefaultSort orders
 * by routeaddressid, which the query returns under that bare name.
 */
using System.Diagnostics;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using System;

namespace Galmelio.CRM.Publish.Infos.Routes
{
	public class RouteAddress : BaseInfo, IInfo
	{
		[DebuggerNonUserCode]
		public RouteAddress()
		{
		}

		[DebuggerNonUserCode]
		public String __TableName
		{
			get
			{
                return "galmeliocrm_routeaddresses";
			}
		}

        [DebuggerNonUserCode]
        public long RouteAddressId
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
        public long ContactAddressId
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
        /// <summary>
        /// Decimal rather than integer, read from ra.routeindex; the Property enum lists it, but
        /// the default sort uses routeaddressid, not this index.
        /// </summary>
        [DebuggerNonUserCode]
        public decimal RouteIndex
        {
            get;
            set;
        }

		[DebuggerNonUserCode]
		public string AddressName
		{
			get;
			set;
		}
		
		[DebuggerNonUserCode]
		public string ContactName
		{
			get;
			set;
		}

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
        public string AddrLatd
        {
            get;
            set;
        }
        [DebuggerNonUserCode]
        public string AddrLgtd
        {
            get;
            set;
        }

       
        [DebuggerNonUserCode]
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("routeaddressid", SortOrder.Asc));
            return sort;
        }

        /// <summary>
        /// Member names mix lower case and Pascal case; statusid here can only refer to the contact
        /// address's status, the only statusid the query selects.
        /// </summary>
        public enum Property
        {
            routeaddressid,
            statusid,
            RouteIndex
        }

        [DebuggerNonUserCode]	
		public override Select GetQuery()
		{
			// From the route-address table only its id, routeid and routeindex are selected.
			// contactid and contactname come from the contact reached through the address.
			string[] columns = {
            "ra.routeaddressid",                       
            "ca.contactaddressid",
            "ra.routeid",
            "ra.routeindex",
            "c.contactid",
            "c.contactname",
            "ca.addressname",
            "ca.latid",
            "ca.lngid",
            "ca.statusid",
            "ca.addrlatd",
            "ca.addrlgtd"};

            // Both joins are inner, so a route address whose contact address, or that address's
            // contact, is missing does not appear.
            return new Select("galmeliocrm_routeaddresses ra")
				.Columns(columns)
                .InnerJoin("galmeliocrm_contactaddress ca", Exp.EqColumns("ca.contactaddressid", "ra.contactaddressid"))
                .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "ca.contactid"));
		}
	}
}
