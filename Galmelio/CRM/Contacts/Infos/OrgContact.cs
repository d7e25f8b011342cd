/*
 * Lists people attached to organizations and the organizations themselves in one row shape.
 * GetQuery unions two selects: contacts who are also users, each with their orgcontacts link, and
 * every organization that has a contact row, shown as its own entry. The DataRow constructor fills
 * an instance from such a result row by matching column names to properties. The default sort puts
 * the highest OrgContactId first.
 */
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions; 

namespace Galmelio.CRM.Contacts.Infos
{
    public class OrgContact :BaseInfo, IInfo
    {
        #region Properties

            
        public OrgContact() { }

        /// <summary>The org contact of a row of its table (each column into the property of its name).</summary>
        public OrgContact(System.Data.DataRow row)
        {
            // Column names are matched case-insensitively against the public instance properties
            // of the runtime type, so a lower-case column such as orgcontactname fills
            // OrgContactName. A column with no matching or writable property is ignored.
            foreach (System.Data.DataColumn column in row.Table.Columns)
            {
                var property = GetType().GetProperty(column.ColumnName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                // DBNull values are skipped, so the property keeps its default. For example, a
                // person with no default number (a miss on the left join) leaves PhoneNumber null
                // and ContactNumberId 0. Every other value is passed to Db.ConvertTo with the
                // property's type as the target.
                if (property != null && property.CanWrite && !(row[column] is DBNull))
                    property.SetValue(this, Unibase.Data.Db.ConvertTo(row[column], property.PropertyType));
            }
        }

        public long OrgContactId{get;set;}
        public long OrgId { get; set; }
        
		public long DefaultRoleId{get;set;}
		public long DefaultBranchId{get;set;}
		public bool IsOwner{get;set;}
		public long DesignationId{get;set;}
		
         

        public string ContactName { get; set; }
        public string DesignationName { get; set; }
        public bool IsUser { get; set; }

        #endregion

        #region Methods

        public string CIN { get; set; }
        public long OrganizationId { get; set; }
        public int OrganizationTypeId { get; set; }
        public long RefContactId { get; set; }
        public string OrganizationName { get; set; }
        public long OrganizationGroupId { get; set; }
        public string OrganizationGroupName { get; set; }
        public long DefaultAddressId { get; set; }
        public string AddressName { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public string PhotoUrl { get; set; }
        public long OrganizationAddressId { get; set; }
        public string GalmelioId { get; set; }
        public string UnibaseId { get; set; }

        public string OrganizationNotes { get; set; }
        public string ContactNotes { get; set; }


        public string OrgContactName { get; set; }
        
        public bool LoginEnable { get; set; }

        public string SAPCIN { get; set; }

        public int OrgContactStatusId { get; set; }
        public bool IsVerified { get; set; }
        public long ContactNumberId { get; set; }

        public override Select GetQuery()
        {
            // When orgid is 0, orgcontactname is just the contact's name. Otherwise it is the
            // organization's contact name, then ' - ', then the person's name: 'Org A' and
            // 'Contact B' give 'Org A - Contact B'. In PostgreSQL, || with a NULL operand gives
            // NULL, so a non-zero orgid with no joined organization contact yields a NULL
            // orgcontactname. versionguid follows the same switch, taking the person's value for
            // orgid 0 and the organization's otherwise.
            string[] columns = new[] {  "CASE WHEN galmeliocrm_orgcontacts.orgid = 0 THEN galmeliocrm_contacts_1.contactname::text " +
                "ELSE (tblorganizations.contactname::text || ' - '::text) || galmeliocrm_contacts_1.contactname::text END AS orgcontactname", 
                "galmeliocrm_orgcontacts.orgcontactid", 
                "galmeliocrm_contacts_1.tenantid",
                "tblorganizations.contactname AS organizationname", "CASE WHEN galmeliocrm_orgcontacts.orgid = 0 THEN galmeliocrm_organizations.organizationgroupid ELSE galmeliocrm_orgcontacts.orggroupid END AS organizationgroupid", 
                "galmeliocrm_organizations.organizationid", 
                "CASE WHEN galmeliocrm_orgcontacts.orgid = 0 THEN galmeliocrm_contacts_1.versionguid ELSE tblorganizations.versionguid END AS versionguid",
                "galmeliocrm_contacts_1.contactname",
                "unibasecmn_users.unibaseid",
                "galmeliocrm_contactnumbers.phonenumber",
                "coalesce(galmeliocrm_contactnumbers.isverified, false) as isverified",
                "galmeliocrm_contactnumbers.contactnumberid",
                "galmeliocrm_organizations.versionguid AS orgversionguid", 
                @"COALESCE(tblorganizations.cin, galmeliocrm_contacts_1.cin) AS cin", 
                "tblorganizations.decideddate",
                "tblorganizations.contactid",
                "galmeliocrm_orgcontacts.stageid", "galmeliocrm_orgcontacts.orgid",
                "''::text AS sapcin",
                "galmeliocrm_orgcontacts.designationid as designationid",
                "galmeliocrm_contacts_1.statusid as OrgContactStatusId",
                "galmeliocrm_contacts_1.contactid AS referencecontactid"};

            // The first branch keeps only contacts that are users (inner join on userid) and have
            // an orgcontacts row with the same id; number, organization and the organization's own
            // contact row (tblorganizations) are left joins. isverified is coalesced to false, and
            // cin prefers the organization's CIN over the person's. The union branch makes each
            // organization with a contact row an entry whose orgcontactid, orgid, contactid and
            // referencecontactid all equal its organizationid, with group and designation 0. Its
            // 22 columns, 19 of them packed into the first string, must keep the first branch's
            // order, since a union pairs columns by position.
            return new Select("galmeliocrm_contacts galmeliocrm_contacts_1")
                .Columns(columns)
                .InnerJoin("unibasecmn_users", Exp.EqColumns("galmeliocrm_contacts_1.contactid", "unibasecmn_users.userid"))
                .InnerJoin("galmeliocrm_orgcontacts", Exp.EqColumns("galmeliocrm_contacts_1.contactid", "galmeliocrm_orgcontacts.orgcontactid"))
                .LeftOuterJoin("galmeliocrm_contactnumbers",
                        Exp.EqColumns("galmeliocrm_contacts_1.defaultnumberid", "galmeliocrm_contactnumbers.contactnumberid"))
                .LeftOuterJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_orgcontacts.orgid"))
                .LeftOuterJoin("galmeliocrm_contacts tblorganizations", Exp.EqColumns("galmeliocrm_organizations.organizationid", "tblorganizations.contactid"))
                .Union(new Select("galmeliocrm_organizations org")
                        .InnerJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "org.organizationid"))
                        .LeftOuterJoin("galmeliocrm_contactnumbers cn", Exp.EqColumns("cn.contactnumberid", " c.defaultnumberid"))
                        .Columns(new[] {"c.contactname::text AS orgcontactname,org.organizationid AS orgcontactid" +
                                            ",org.tenantid,c.contactname AS organizationname" +
                                            ", 0 AS organizationgroupid,org.organizationid,org.versionguid,c.contactname,'' as unibaseid" +
                                            ",cn.phonenumber, COALESCE(cn.isverified, false) AS isverified ,cn.contactnumberid" +
                                            ",org.versionguid AS orgversionguid,c.cin,c.decideddate,org.organizationid AS contactid" +
                                            ",org.stageid,org.organizationid AS orgid,''::text AS sapcin","0 as designationid" ,
                                            "c.statusid as OrgContactStatusId", "org.organizationid AS referencecontactid" })
                )


                
                ;

        }

        public string __TableName
        {
            get { return "vw_galmeliocrm_orgcontactlist"; }
        }


        /// <summary>
        /// Sorts descending on OrgContactId. In the union branch that value is the organization id,
        /// so organizations and people share one ordering by id.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var fm1 = new SortList();
            fm1.Add(new Sort("OrgContactId", SortOrder.Desc));
            return fm1;
        }


        #endregion

        #region Enums

        public enum Property
        {
            OrgContactId,
            VersionGuid,
            CIN,
            ContactName,
            OrganizationName,
            StatusId,
            DefaultAddressId,
            AddressName,
            PhoneNumber,
            OrganizationId,
            OrganizationNotes,
            ContactNotes,
            LastUpdatedDate,
            OrganizationGroupId,
            LoginEnable,
            OrgId,
            SAPCIN,
            IsVerified,
            ContactNumberId,
            ContactId,
            ReferenceContactId


        }

        #endregion


    }
}
