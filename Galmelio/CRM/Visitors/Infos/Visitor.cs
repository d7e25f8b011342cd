/*
 * Describes a visitor record and builds the SQL select that loads visitor rows. The Property enum
 * numbers the fields, and its ReferenceInfo attributes tag some members with "visitor",
 * "visitoremail" or "visitornumber". The properties hold the loaded values. GetQuery reads the
 * visitor table, joins related tables and adds computed label columns. GetDefaultSort orders
 * results by VisitorId, highest first.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;



namespace Galmelio.CRM.Visitors.Infos
{
    public class Visitor : BaseInfo , IInfo
    {
		/// <summary>
		/// Values run 0 to 40 without gaps. ComingFrom and PurposeOfVisitType have no member here,
		/// while StageId, TenantId, StatusId, VersionguId and CreatedDate have no matching
		/// property.
		/// </summary>
		public enum Property
		{

			[ReferenceInfo("visitor")]
			VisitorId = 0,

			[ReferenceInfo("visitor")]
			StageId = 1,

			[ReferenceInfo("visitor")]
			TenantId = 2,

			[ReferenceInfo("visitor")]
			StatusId = 3,

			PurposeOfVisit = 4,

			Title = 5,
			SeriesId = 6,

			[ReferenceInfo("visitor")]
			Code = 7,
			Reason = 8,

			/// <summary>
			/// EmailId carries both tags because the query reads it from the joined visitor email
			/// table as ve.emailid, not from the visitor table.
			/// </summary>
			[ReferenceInfo("visitor"), ReferenceInfo("visitoremail")]
			EmailId = 9,

			[ReferenceInfo("visitor")]
			VersionguId = 10,

			/// <summary>
			/// Like EmailId, MobileNumber is read from the joined visitor number table as
			/// vn.mobilenumber.
			/// </summary>
			[ReferenceInfo("visitor"), ReferenceInfo("visitornumber")]
			MobileNumber = 11,

			[ReferenceInfo("visitor")]
			FullName = 12,
			NewCheckIn = 13,
			PreInvite = 14,
			AccessCode = 15,
			FutureInvitation = 16,
			TimeOfVisit = 17,
			DateOfVisit = 18,
			HostName = 19,
			OrganizationName = 20,
			TitleName = 21,
			VisitorType = 22,
			TemplateId = 23,
			Installedappid = 24,
			PhotoUrl = 25,
            CreatedDate = 26,
            StageStatusName = 27,
            RefStatusId = 28,
            AlternateNumber = 29,
            ImageUrl = 30,
            VisitorNumberId = 31,
            VisitorEmailId = 32,
            Agreement = 33,
            LastUpdatedDate = 34,
            TypeofVisitor = 35,
            CityName = 36,
            CityId = 37,
            CheckInDate = 38,
            Visitoritemid = 39,
            EmployeeId = 40
        }

		public long VisitorId { get; set; }
		public long Visitoritemid { get; set; }
		public long VisitorEmailId { get; set; }
		public long VisitorNumberId { get; set; }
		public long AlternateNumber { get; set; }
		public int PurposeOfVisit { get; set; }
		public int Title { get; set; }

		public int VisitorType { get; set; }
		public int TypeofVisitor { get; set; }
		public long SeriesId { get; set; }
        public long EmployeeId { get; set; }
        public long TemplateId { get; set; }
		public int RefStatusId { get; set; }
		public long Installedappid { get; set; }
		public string Code { get; set; }
		public string Reason { get; set; }
		public string EmailId { get; set; }
		public string ComingFrom { get; set; }
		public string MobileNumber { get; set; }
		/// <summary>
		/// Filled by the CASE column in GetQuery. Codes 1 to 5 map to labels, so 4 gives 'Package
		/// Delivery', and any other code gives NULL.
		/// </summary>
		public string PurposeOfVisitType { get; set; }
        public string HostName { get; set; }
        public string FullName { get; set; }
		public string OrganizationName { get; set; }
		public string NewCheckIn { get; set; }
		public string PreInvite { get; set; }
		/// <summary>
		/// Computed in GetQuery from title. 1 gives 'Mr', 2 gives 'Miss', and any other value gives
		/// NULL.
		/// </summary>
		public string TitleName { get; set; }
		public string StageStatusName { get; set; }
		public string AccessCode { get; set; }
		public bool FutureInvitation { get; set; }
		public DateTime TimeOfVisit { get; set; }
		public DateTime CheckInDate { get; set; }

		public DateTime DateOfVisit { get; set; }
        public bool Agreement { get; set; }
        public string PhotoUrl { get; set; }
        public string ImageUrl { get; set; }
        public DateTime LastUpdatedDate { get; set; }
        public string CityName { get; set; }
        public long CityId { get; set; }
      
        /// <summary>
        /// Matches the table that GetQuery selects from as alias v.
        /// </summary>
        public string __TableName { get { return "galmeliocrm_visitors"; } }

		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("VisitorId", SortOrder.Descending));
			return sorts;
		}
		/// <summary>
		/// The request is used only for its identity's company setting. No filter or sort is added
		/// here.
		/// </summary>
		public override Select GetQuery(SelectRequest srequest)
		{
			// When Settings is null, comp_id is 0. The value is concatenated into the imageurl
			// subquery, so every row gets the same company image URL.
			long comp_id = srequest.Identity.Settings == null ? 0: Convert.ToInt64( srequest.Identity.GetSetting("companyid").SettingValue);
			// HostName joins first and last name with no separator, so "Ann" and "Lee" give
			// "AnnLee".
			string[] colsToSelect = new string[] {"v.cityid", "vn.mobilenumber", "v.alternatenumber","v.employeeid",
				"v.photourl","v.installedappid","v.organizationname","v.comingfrom","v.accesscode",
			"v.visitorid","v.code","ve.emailid","v.FullName","v.title","v.FutureInvitation","v.TimeOfVisit","v.DateOfVisit","v.checkindate",
			"v.CreatedDate","ve.visitoremailid","vn.visitornumberid", "v.purposeofvisit", "ss.stagestatusname", "ss.refstatusid", "s.stageid", "v.statusid", "v.tenantid","v.visitortype","v.seriesid","v.agreement",
            "v.lastupdateddate", "v.versionguid", "ci.cityname", "(select imageurl from galmeliocrm_companies where companyid="+comp_id +") as imageurl",
            "Case when purposeofvisit=1 then 'Interview' "+
            " when purposeofvisit=2 then 'Official Meeting' "+
            " when purposeofvisit=3 then 'Meeting an Employee' "+
             " when purposeofvisit=4 then 'Package Delivery'"+
            " when purposeofvisit=5 then 'Others' end as purposeofvisittype", "concat(e.firstname, e.lastname) AS HostName",
             "Case when title=1 then 'Mr' "+
            " when title=2  then 'Miss' end as TitleName"
			};
			// All joins are inner, so a visitor missing a matching employee, stage, stage status,
			// number, email or city row is left out. A visitor with two number or email rows
			// appears once per combination.
			var query = new Select("galmeliocrm_visitors v").Columns(colsToSelect)

				.InnerJoin("galmeliocrm_employees e", Exp.EqColumns("e.employeeid", "v.employeeid"))
				.InnerJoin("unibase_stages s", Exp.EqColumns("v.stageid", "s.stageid"))
				.InnerJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"))										
				.InnerJoin("galmeliocrm_visitornumbers vn", Exp.EqColumns("vn.visitorid", "v.visitorid"))
				.InnerJoin("galmeliocrm_visitoremails ve", Exp.EqColumns("ve.visitorid", "v.visitorid"))
                .InnerJoin("galmeliocrm_cities ci ", Exp.EqColumns("v.cityid", "ci.cityid"));


				return query;
		}
	}
}
