/*
 * Describes a lead: an organization name, a contact person, contact details and two address slots
 * (suffix 1 and 2), each with its own address lines, landmark, pin code and city id. GetQuery
 * reads every lead column and uses left outer joins to add the designation name, the alias name of
 * the branch address and the two city names. A lead missing any of these still appears, with NULLs
 * in those columns. Default listings are ordered by Email.
 */
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Places.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    public class Lead : BaseInfo, IInfo
    {

        #region Properties
        
		public long LeadId{get;set;}
		public string OrganizationName {get;set;}
		public long BranchId {get;set;}
		public string Address_CityName2 {get;set;}
		public string Address_CityName1 {get;set;}
		public string OrganizationEmail {get;set;}
		public long DesignationId {get;set;}
		public string PhoneNumber {get;set;}
		public string Email {get;set;}
		public string Url {get;set;}
		public string Description {get;set;}
		public string ContactPersonName {get;set;}
		public long ContactNumber {get;set;}
		public string Code {get;set;}
		public long ContactId {get;set;}
		public string ContactNumbers {get;set;}
		public string AddressName1 {get;set;}
		public string AddressName2 {get;set;}
		public string AddressLine11{get;set;}
		public long ManagerId{get;set;}
		public string AddressLine12 {get;set;}
		public string AddressLine21 {get;set;}
		public string AddressLine22 {get;set;}
		public long CityId1{get;set;}
		public long CityId2{get;set;}
		public string LandMark1 {get;set;}
		public string LandMark2 {get;set;}
		public string PinCode1 {get;set;}
		public string PinCode2 {get;set;}
		public int LeadType{get;set;}

         public string cityname2{get;set;}
		public string CityName1{get;set;}
		public string DesignationName{get;set;}
		public string AliasName{get;set;}
        public long Installedappid { get; set; }

        #endregion

        #region Methods


        public string __TableName
        {
            get { return "galmeliocrm_leads"; }
        }

        

        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("Email"));
            return fm1;
        }

        public override Select GetQuery()
        {

            // The wildcard brings in every lead column, and the two city names are aliased
            // address_cityname1 and address_cityname2. Both come from the cityname column, so the
            // aliases keep them apart and line them up with the Address_CityName1 and
            // Address_CityName2 properties.
            string[] columns = new[] { "galmeliocrm_leads.*", "galmeliocrm_designations.designationname","c.aliasname",
                "city2.cityname as address_cityname2", "city1.cityname as address_cityname1" };

            // branchid is matched against contactaddressid, so a lead's branch is a contact
            // address row (alias c), and aliasname comes from it. The cities table is joined
            // twice, as city1 on cityid1 and city2 on cityid2. For example, cityid1 = 5 and
            // cityid2 = 0 gives a name for slot 1 and NULL for slot 2 when no city has id 0.
            var select =  new Select("galmeliocrm_leads")
                .Columns(columns)
                .LeftOuterJoin("galmeliocrm_designations", Exp.EqColumns("galmeliocrm_designations.designationid", "galmeliocrm_leads.designationid")).LeftOuterJoin("galmeliocrm_contactaddress c", Exp.EqColumns("c.contactaddressid", "galmeliocrm_leads.branchid"))
                .LeftOuterJoin("galmeliocrm_cities city1", Exp.EqColumns("city1.cityid", "galmeliocrm_leads.cityid1"))
                .LeftOuterJoin("galmeliocrm_cities city2", Exp.EqColumns("city2.cityid", "galmeliocrm_leads.cityid2"))
                ;


            return select;

        }

        #endregion

        #region Enums

        public enum Property
        {
            LeadId,
            ContactEmailId,
            ContactId,
            EmailAddress,
            ContactName,
            Code,
            VersionGuid,
            ManagerId,
			Email,
			ContactPersonName,
			ContactNumbers

        }

        #endregion


    }
}
