/*
 * Pairs each lead with the organization whose contact row refers back to it. GetQuery starts from
 * the leads table and reaches the organization's contact through contacts.refid. It then reaches
 * the organization through the id that contact and organization share, and adds the default phone
 * number, the account manager, the stage and the stage status. The columns follow the organization
 * shape plus leadid, and GetContactColumns extends the base user columns with OrganizationId.
 */
using System.Collections.Generic;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
namespace Galmelio.CRM.Contacts.Infos
{
    public class LeadOrganization : BaseInfo, IInfo
    {

        public long LeadId { get; set; }

        public long OrganizationId { get; set; }


        public int RefStatusId { get; set; }



        /// <summary>
        /// Takes the list from GetDefautUserColumns and appends one OrganizationId column marked as
        /// not an employee column, so callers get the base columns plus that one.
        /// </summary>
        public  List<UserColumn> GetContactColumns()
        {
            var defaultColumns = GetDefautUserColumns();
            defaultColumns.Add(new UserColumn() { ColumnName = "OrganizationId", IsEmployee = false });
            return defaultColumns;
        }

        

        public string __TableName
        {
            get { return ""; }
        }

        public  SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            // The sort uses "OrganizationName", which exists in the query only as the alias of
            // galmeliocrm_contacts.contactname.
            fm1.Add(new Sort("OrganizationName"));
            return fm1;
        }

        public override Select GetQuery()
        {

            // refstatusid comes from unibase_stagestatus through the organization's stage and
            // fills RefStatusId. leadid comes from the driving leads table and fills LeadId.
            // managername and managerid come from the account-manager contact, aliased
            // galmeliocrm_contacts_1.
            string[] columns = new[] { 
				@"galmeliocrm_organizations.organizationid",
				@"galmeliocrm_organizations.organizationgroupid",
				@"galmeliocrm_organizations.defaultorgcontactid",
				@"galmeliocrm_organizations.reforgid",
				@"galmeliocrm_organizations.createddate",
				@"galmeliocrm_contacts.defaulturlid",
				@"galmeliocrm_contacts.tenantid",
				@"galmeliocrm_contacts.defaultaddressid",
				@"galmeliocrm_contacts.defaultnumberid",
				@"galmeliocrm_contacts.defaultemailid",
				@"galmeliocrm_contacts.contactid",
				@"galmeliocrm_contacts.photourl",
				@"galmeliocrm_contacts.cin",
				@"galmeliocrm_organizations.accountmanagerid",
				@"galmeliocrm_contacts_1.contactname AS managername",
				@"galmeliocrm_contacts.notes",
				@"galmeliocrm_contacts.legalname",
				@"galmeliocrm_contacts.contactname AS organizationname",
				@"galmeliocrm_contacts.contacttypeid",
				@"galmeliocrm_contactnumbers.phonenumber",
				@"galmeliocrm_contacts.titleid",
				@"galmeliocrm_contacts.galmelioid",
				@"galmeliocrm_organizations.statusid",
				@"galmeliocrm_organizations.createddate AS expr1",
				@"galmeliocrm_organizations.createdby",
				@"galmeliocrm_organizations.lastupdateddate",
				@"galmeliocrm_organizations.lastupdatedby",
				@"galmeliocrm_organizations.latid",
				@"galmeliocrm_organizations.lngid",
				@"galmeliocrm_organizations.sourceid",
				@"galmeliocrm_organizations.ownerid",
				@"galmeliocrm_organizations.remoteid",
				@"galmeliocrm_organizations.stageupdateddate",
				@"galmeliocrm_organizations.reasonid",
				@"galmeliocrm_organizations.stageid",
				@"galmeliocrm_organizations.versionguid",
				@"galmeliocrm_contacts.accountid",
				@"galmeliocrm_contacts_1.contactid AS managerid",
				@"galmeliocrm_organizations.organizationtypeid",
				@"galmeliocrm_contacts.defaultloginphonenumber",
				@"galmeliocrm_contacts.defaultloginemail",
				@"galmeliocrm_contacts.accountid AS pk_id",
				@"unibase_stagestatus.stagestatusname",
				@"unibase_stages.stagename",
				@"unibase_stagestatus.refstatusid",
                 @"galmeliocrm_organizations.installedappid",
                @"galmeliocrm_leads.leadid"
                };

            // The joins to contacts and organizations are both inner. A lead with no contact whose
            // refid equals its leadid, or whose contact is not an organization, yields no row, and
            // a lead referred to by two organization contacts yields two rows. The remaining joins
            // are left outer, so a missing number, manager or stage leaves NULL columns. Stage
            // status is reached only through the stage, so without a stage it is NULL too.
            return new Select("galmeliocrm_leads")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.refid", "galmeliocrm_leads.leadid"))
                .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_organizations.organizationid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_1", Exp.EqColumns("galmeliocrm_organizations.accountmanagerid", "galmeliocrm_contacts_1.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts contacts_createdby", Exp.EqColumns("galmeliocrm_contacts.createdby", "contacts_createdby.contactid"))
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliocrm_organizations.stageid", "unibase_stages.stageid"))
                .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))

                ;

        }





        #region Enums

        public enum Property
        {
            OrganizatoinId,
            LeadId,

            

        }



        #endregion
    }

}
