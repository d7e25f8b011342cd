/*
 * Maps a contact row that GetQuery assembles from galmeliocrm_contacts and fourteen left-joined
 * tables. The query adds organization, title, default e-mail and phone, login and theme data to
 * each contact. Every join is a left outer join, so a contact with no match in a joined table
 * still yields a row, with that table's columns null or set to a default by COALESCE. Several
 * properties (OrganizationName, OrgContactName, LoginEnabled, the colour and layout fields) are
 * filled from computed aliases rather than plain contact columns. The Property enum lists the
 * names that can be referred to symbolically.
 */
using System;
using System.Data.Common;


using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Platform.Data;
using Unibase.Platform;

using Unibase.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    /// <summary>
    ///   Represents a entity - Contact. It is a serializable object and schema. 
    /// </summary>
    [Serializable]
    public class Contact : BaseInfo, IInfo
    {
		public long ContactId { get; set;}
		public long OrganizationId { get; set;}
		public string ContactName { get; set;}
		public string AliasName { get; set;}
		public string LegalName { get; set;}
		public string MultiNames { get; set;}
		public string Notes { get; set;}
		public string PhotoUrl { get; set;}
		public long LanguageId { get; set;}
		public DateTime DOB { get; set;}
		public int TimeZoneOffset { get; set;}
		public int DateFormatId { get; set;}
		public long DefaultTenantId { get; set;}
		public int ContactTypeId { get; set;}
		public int TitleId { get; set;}
		public long RefContactId { get; set;}
		public bool IsRestrictedUser { get; set;}
		public Nullable<DateTime> JoinDate { get; set;}
		public long DeActivatedBy { get; set;}
		public DateTime DeActivatedDate { get; set;}
		public DateTime DecidedDate { get; set;}
		public long DeciderId { get; set;}
		public long RequesterId { get; set;}
		public long DefaultUrlId { get; set;}
		public long DefaultEmailId { get; set;}
		public long DefaultNumberId { get; set;}
		public long DefaultAddressId { get; set;}
		public long DefaultLoginEmail { get; set;}
		public long DefaultLoginPhoneNumber { get; set;}
		public string UnibaseId { get; set;}
		public string CIN { get; set;}
		public string GlobalCIN { get; set;}
		public long UserId { get; set;}
		/// <summary>
		/// Filled from the computed organizationname alias in GetQuery. Which joined contact
		/// supplies the name depends on the organization type.
		/// </summary>
		public string OrganizationName { get; set;}
		// The person's name parts, location, address and first numbers and e-mails, as a customer form
		// carries them (Alremex_SpocPreActionProvider reads the form as a Contact).
		public string Title { get; set; }
		public string Initial { get; set; }
		public string FirstName { get; set; }
		public string MiddleName { get; set; }
		public string LastName { get; set; }
		public long? LocationId { get; set; }
		public string Address { get; set; }
		public System.Collections.Generic.List<ContactNumber> ContactNumbers { get; set; }
		public System.Collections.Generic.List<Email> ContactEmails { get; set; }
		/// <summary>
		/// Filled from the orgcontactname alias. For an organization of type 2 this is the
		/// contact's own name; otherwise it is the name from the c join.
		/// </summary>
		public string OrgContactName { get; set;}
		public long DefaultBranchId { get; set;}
		public long InstalledAppId { get; set;}
		public string EmailAddress { get; set;}
		/// <summary>
		/// Comes from the default number row (cn), matched through DefaultNumberId, not from any
		/// list in ContactNumbers. EmailAddress is read the same way through DefaultEmailId.
		/// </summary>
		public string PhoneNumber { get; set;}
		public long DefaultPartitionId { get; set;}
		/// <summary>
		/// The query turns a missing user row or a null flag into false, so this value is false for
		/// a contact with no login record.
		/// </summary>
		public bool LoginEnabled { get; set;}
		public long ThemeId { get; set;}
		public long DisplayModeId { get; set;}
		public long BackgroundImageId { get; set;}
		public string Thumbnail { get; set;}
		public long LayoutId { get; set;}
		public long DetailsViewId { get; set;}
		public int LayoutIndex { get; set;}
		public string LayoutName { get; set;}
		public int DetailsViewIndex { get; set;}
		public string PrimaryColor { get; set;}
		public string SecondaryColor { get; set;}
		public string HighlightColor { get; set;}
		public string PrimaryTextColor { get; set;}
		public string SecondaryTextColor { get; set;}
		public string TransparentPrimaryColor { get; set;}
		public int OrganizationTypeId { get; set;}
		public string HighlightTextColor { get; set;}
		
		/// <summary>
		/// This name differs from the base table that GetQuery selects from (galmeliocrm_contacts).
		/// Which one a caller uses depends on whether it reads __TableName or calls GetQuery.
		/// </summary>
		public string __TableName { get { return "vw_GalmelioCrm_Contacts"; } }
		/// <summary>
		/// The sort key contactname matches the alias GetQuery gives to COALESCE(contactname,
		/// aliasname). A contact with no name is therefore placed by its alias.
		/// </summary>
		public SortList GetDefaultSort()
		{
			SortList sorts = new SortList();
			sorts.Add(new Sort("contactname"));
			return sorts;
		}
		
		/// <summary>
		/// Builds a new Select on every call. It always starts from galmeliocrm_contacts aliased as
		/// contact, and every other table hangs off it by a left outer join.
		/// </summary>
		public override Select GetQuery()
		{
			// The organization columns choose their source by o.organizationtypeid. Example:
			// contact 10 with an organizations row of type 2 gets organizationname equal to its
			// own name and OrganizationId 10. Contact 11, linked through orgcontacts to contact 20
			// and with no organizations row, falls to ELSE and gets OrganizationId 20. A contact
			// with neither row gets OrganizationId 0 and organizationtypeid 0. The ''::character
			// varying and 0::numeric casts are PostgreSQL syntax, and they make the theme columns
			// empty text or zero when no theme data is found.
			string[] columns = {
			"coalesce(o.organizationtypeid,0) as organizationtypeid","CASE WHEN o.organizationtypeid = 2 THEN contact.contactname ELSE oc.contactname END AS organizationname","CASE WHEN o.organizationtypeid = 2 THEN coalesce(contact.contactid, 0) ELSE coalesce(oc.contactid, 0) END AS OrganizationId","CASE WHEN o.organizationtypeid = 2 THEN contact.contactname ELSE c.contactname END AS orgcontactname","contact.defaultloginemail","contact.defaultloginphonenumber","contact.accountid","contact.defaultbranchid","contact.reasonid","contact.stageupdateddate","contact.languageid","contact.dob","contact.timezoneoffset","contact.timeformatid","contact.dateformatid","contact.defaulttenantid","contact.galmelioid","contact.contacttypeid","COALESCE(contact.contactname, contact.aliasname) AS contactname","contact.titleid","contact.legalname","contact.multinames","contact.refcontactid","contact.joindate","contact.deactivatedby","contact.deactivateddate","contact.decideddate","contact.deciderid","contact.requesterid","contact.defaulturlid","contact.defaultemailid","contact.defaultnumberid","contact.defaultaddressid","contact.cin","contact.globalcin","contact.aliasname","contact.contactid","contact.tenantid","contact.versionguid","contact.statusid","contact.createddate","contact.createdby","contact.lastupdateddate","contact.lastupdatedby","contact.latid","contact.lngid","contact.ownerid","contact.remoteid","contact.sourceid","contact.ipaddress","contact.deviceid","contact.numberbox","contact.notes","contact.photourl","contact.isemployee","contact.userid","contact.installedappid","orgcontact.orgcontactid","u.unibaseid","galmeliocrm_contacttitles.titlename","cm.emailaddress","cn.phonenumber","CASE WHEN u.loginenabled IS NULL THEN false ELSE u.loginenabled END AS loginenabled","u.themeid","u.displaymodeid","COALESCE(unibasethemes_displaymodes.primarycolor, ''::character varying) AS primarycolor","COALESCE(unibasethemes_displaymodes.secondarycolor, ''::character varying) AS secondarycolor","COALESCE(unibasethemes_displaymodes.highlightcolor, ''::character varying) AS highlightcolor","COALESCE(unibasethemes_displaymodes.primarytextcolor, ''::character varying) AS primarytextcolor","COALESCE(unibasethemes_displaymodes.secondarytextcolor, ''::character varying) AS secondarytextcolor","COALESCE(unibasethemes_displaymodes.transparentprimarycolor, ''::character varying) AS transparentprimarycolor","COALESCE(unibasethemes_layouts.layoutname, ''::character varying) AS layoutname","COALESCE(unibasethemes_layouts.layoutindex, 0::numeric) AS layoutindex","COALESCE(unibasethemes_detailsviews.detailsviewindex, 0::numeric) AS detailsviewindex","COALESCE(unibasethemes_backgroundimages.thumbnail, ''::character varying) AS thumbnail","COALESCE(unibasethemes_themes.layoutid, 0::numeric) AS layoutid","COALESCE(unibasethemes_themes.detailsviewid, 0::numeric) AS detailsviewid","COALESCE(unibasethemes_themes.backgroundimageid, 0::numeric) AS backgroundimageid","COALESCE(unibasethemes_displaymodes.highlighttextcolor, ''::character varying) AS highlighttextcolor"			};
			
			// The orgcontact join matches orgcontactid to the contact itself, so c is that same
			// contact again, while oc follows orgcontact.orgid to the organization's contact. o
			// matches organizationid to contact.contactid, meaning the contact is itself an
			// organization. Theme tables are reached only through u, the users row with userid
			// equal to the contact id; without it every theme column falls back to its COALESCE
			// default.
			Select query = new Select("galmeliocrm_contacts contact")
			.Columns(columns)
			.LeftOuterJoin("galmeliocrm_orgcontacts orgcontact", Exp.EqColumns("orgcontact.orgcontactid", "contact.contactid"))
			.LeftOuterJoin("galmeliocrm_contacts c", Exp.EqColumns("c.contactid", "orgcontact.orgcontactid"))
			.LeftOuterJoin("galmeliocrm_contacts oc", Exp.EqColumns("oc.contactid", "orgcontact.orgid"))
			.LeftOuterJoin("galmeliocrm_organizations o", Exp.EqColumns("contact.contactid", "o.organizationid"))
			.LeftOuterJoin("galmeliocrm_contacttitles", Exp.EqColumns("galmeliocrm_contacttitles.contacttitleid", "contact.titleid"))
			.LeftOuterJoin("galmeliocrm_contactemails cm", Exp.EqColumns("contact.defaultemailid", "cm.contactemailid"))
			.LeftOuterJoin("galmeliocrm_contactnumbers cn", Exp.EqColumns("contact.defaultnumberid", "cn.contactnumberid"))
			.LeftOuterJoin("unibasecmn_users u", Exp.EqColumns("u.userid", "contact.contactid"))
			.LeftOuterJoin("unibasethemes_themes", Exp.EqColumns("u.themeid", "unibasethemes_themes.themeid"))
			.LeftOuterJoin("unibasethemes_displaymodes", Exp.EqColumns("u.displaymodeid", "unibasethemes_displaymodes.displaymodeid"))
			.LeftOuterJoin("unibasethemes_layouts", Exp.EqColumns("unibasethemes_themes.layoutid", "unibasethemes_layouts.layoutid"))
			.LeftOuterJoin("unibasethemes_detailsviews", Exp.EqColumns("unibasethemes_themes.detailsviewid", "unibasethemes_detailsviews.detailsviewid"))
			.LeftOuterJoin("unibasethemes_backgroundimages", Exp.EqColumns("unibasethemes_themes.backgroundimageid", "unibasethemes_backgroundimages.backgroundimageid"));
			return query;
		}
		
		
        /// <summary>
        ///   Represents the schema properties of the Contact entity.
        /// </summary>
        public enum Property
        {
			/// <summary>
			/// Some members (GalmelioId, VersionGuid, IsEmployee) have no property on this class
			/// but are selected as columns by GetQuery. RefGuid appears in neither place.
			/// </summary>
			ContactId,
			UserId,
			ContactName,
			Notes,
			DOB,
			ContactTypeId,
			DeActivatedBy,
			DecidedDate,
			DeciderId,
			RequesterId,
			DefaultUrlId,
			DefaultEmailId,
			DefaultNumberId,
			DefaultAddressId,
			GalmelioId,
			CIN,
			RefGuid,
			VersionGuid,
			IsEmployee,
			EmailAddress,
			PhoneNumber,
			LoginEnabled,
			OrganizationTypeId,
			GlobalCIN,
        }
		

    }
}
