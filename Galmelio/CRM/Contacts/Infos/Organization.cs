/*
 * Describes an organization together with the contact row that shares its id and the lookups shown
 * with it. GetQuery starts from the organizations table, inner-joins its contact and tenant, and
 * left-joins phone number, account manager, stage, stage status, currency and GSTIN details. It
 * aliases columns so they land on properties such as OrganizationName, RefStatusId and CurrencyId.
 * GetContactColumns extends the base user column list with OrganizationId, and default listings
 * sort on the organization name.
 */
using System;
using System.Collections.Generic;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Places.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    [Serializable]
    public class Organization : BaseInfo, IInfo
    {


        #region Properties


        /// <summary>
        /// OrganizationId is also the contactid of the organization's row in galmeliocrm_contacts,
        /// as the inner join in GetQuery requires.
        /// </summary>
        public long OrganizationId {get;set;}
        public long StageId { get; set; }

        public string CIN { get; set; }

        public string OrganizationName { get; set; }

        public long OrganizationGroupId { get; set; }

        public long DefaultAddressId { get; set; }

        /// <summary>
        /// RefStatusId comes from unibase_stagestatus.refstatusid through the organization's stage,
        /// so the row holds NULL when there is no stage.
        /// </summary>
        public int RefStatusId { get; set; }

        public long DefaultEmailId { get; set; }

        public long DefaultNumberId { get; set; }

        public string ContactName { get; set; }

        public long DefaultOrgContactId { get; set; }

        /// <summary>
        /// GetQuery selects no column for Address, so a new instance leaves it null.
        /// </summary>
        public List<Address> Address { get; set; }

        public string PhoneNumber { get; set; }

        public string StageStatusName { get; set; }

        public string AddressName { get; set; }

        public string CityName { get; set; }

        public string StateName { get; set; }

        public string TagName { get; set; }

        public string EmailAddress { get; set; }

        public long InstalledAppId { get; set; }
        public string BusinessEmail { get; set; }
        public long AssaignedTenantId { get; set; }


        public bool IsBranch { get; set; }
        public long OrganizationTypeId { get; set; }
        public long CurrencyId { get; set; }
        public decimal ConversionRate { get; set; }
        public string CurrencyName { get; set; }
        public string GlobalCIN { get; set; }

        public string OperatorType { get; set; }
        public string GSTINNo { get; set; }
        public long GSTINDetailId { get; set; }


        #endregion

        #region Methods
        public string __TableName
        {
            get { return "vw_GalmelioCrm_OrganizationInfo"; }
        }

        /// <summary>
        /// Appends an OrganizationId column, marked as not an employee column, to the list returned
        /// by GetDefautUserColumns.
        /// </summary>
        public List<UserColumn> GetContactColumns()
        {
            var defaultColumns = GetDefautUserColumns();
            defaultColumns.Add(new UserColumn() { ColumnName = "OrganizationId", IsEmployee = false });
            return defaultColumns;
        }

        public string RefGuid { get; set; }

        /// <summary>
        /// Sorts on OrganizationName, which the query produces by aliasing the organization's
        /// contact name.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("OrganizationName"));
            return fm1;
        }

        public override Select GetQuery()
        {

            // Aliases rename joined columns to property names: contactname AS organizationname
            // fills OrganizationName, and the manager contact supplies managername and managerid.
            // currencyid is coalesced to 0, so an organization without a currency reads CurrencyId
            // 0 and a NULL currencyname rather than a NULL id.
            string[] columns = new[] { 
				@"galmeliocrm_organizations.organizationid",
                "galmeliocrm_organizations.refguid",
				@"galmeliocrm_organizations.organizationgroupid",
				@"galmeliocrm_organizations.defaultorgcontactid",
				@"galmeliocrm_organizations.defaultorgcontactid AS orgcontactid", // the org contact OrganizationManager finds an organization by
				@"galmeliocrm_organizations.reforgid",
				@"galmeliocrm_organizations.createddate",
				@"galmeliocrm_contacts.defaulturlid",
				@"galmeliocrm_contacts.tenantid",
                "unibase_tenants.tenantname",
				@"galmeliocrm_contacts.defaultaddressid",
				@"galmeliocrm_contacts.defaultnumberid",
				@"galmeliocrm_contacts.defaultemailid",
				@"galmeliocrm_contacts.contactid",
				@"galmeliocrm_contacts.photourl",
				@"galmeliocrm_contacts.cin",
				"galmeliocrm_contacts.globalcin",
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
				@"galmeliocrm_organizations.businessemail",
                  @"galmeliocrm_organizations.assaignedtenantid",

                "galmeliocrm_organizations.isbranch",
                "coalesce(galmeliocrm_contacts.currencyid, 0) as currencyid",
                "unibase_currency.currencyname",
                "galmeliocrm_gstindetails.gstinno",
                "galmeliocrm_gstindetails.gstindetailid"
                };

            // The contact join is inner on contactid = organizationid, so an organization has no
            // row unless its contact row exists. The inner tenant join also drops it when the
            // contact's tenantid matches no tenant. The GSTIN join is left outer on contactid: an
            // organization with two GSTIN detail rows returns two rows, and one with none returns
            // NULL gstinno and gstindetailid. Stage status is reached only through the stage, so
            // no stage means no stagestatusname or refstatusid.
            return new Select("galmeliocrm_organizations")
                .Columns(columns)
                .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_organizations.organizationid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers", Exp.EqColumns("galmeliocrm_contacts.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_contacts galmeliocrm_contacts_1", Exp.EqColumns("galmeliocrm_organizations.accountmanagerid", "galmeliocrm_contacts_1.contactid"))
                .LeftOuterJoin("galmeliocrm_contacts contacts_createdby", Exp.EqColumns("galmeliocrm_contacts.createdby", "contacts_createdby.contactid"))
                .LeftOuterJoin("unibase_stages", Exp.EqColumns("galmeliocrm_organizations.stageid", "unibase_stages.stageid"))
                .InnerJoin("unibase_tenants", Exp.EqColumns("unibase_tenants.tenantid", "galmeliocrm_contacts.tenantid"))
                .LeftOuterJoin("unibase_stagestatus", Exp.EqColumns("unibase_stagestatus.stagestatusid", "unibase_stages.stagestatusid"))
                .LeftOuterJoin("unibase_currency", Exp.EqColumns("unibase_currency.currencyid", "galmeliocrm_contacts.currencyid"))
                .LeftOuterJoin("galmeliocrm_gstindetails", Exp.EqColumns("galmeliocrm_contacts.contactid", "galmeliocrm_gstindetails.contactid"))
                ;

        }


        #endregion


        #region Enums

        public enum Property
        {
            OrganizationId,
            OrganizationName,
            ContactName,
            OrgContactId,
            StatusId,
            OrganizationGroupId,
            LeadStatusId,
            RemoteId,
            IsBranch,
            GlobalCIN,
            InstalledAppId,
            StageId,
            VersionGuid,
            ContactId,
            OrgContactName,
            AddressName,
            CityName,
            TagName,
            StateName,
            CIN,
            DefaultAddressId,
            DefaultEmailId,
            PhoneNumber,
            RefGuid,
            OwnerId,
            AssaignedTenantId,
            Notes,
            DefaultOrgContactId,
            StageStatusName,
            SapCIN,
            GSTINNo,
            GSTINDetailId

        }

        #endregion
    }
}
