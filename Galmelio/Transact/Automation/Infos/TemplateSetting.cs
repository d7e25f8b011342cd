/*
 * Template setting rows link a line of business, a branch and a template rule to a communications
 * template. GetQuery reads the settings table, joins the template, line of business, template rule
 * and branch address, and renames columns so they line up with this model's properties.
 * GetDefaultSort orders rows by TemplateSettingId, using the Property enum to get the column name
 * as a string.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;
using System.Data.Common;

namespace Galmelio.Transact.Automation.Infos
{
    /// <summary>
    /// Picks a message template for a line of business, branch and template rule. Rows are read
    /// through GetQuery.
    /// </summary>
    [Serializable]
    public class TemplateSetting : BaseInfo, IInfo
    {
        #region Enums
        /// <summary>
        /// Enum names become column name strings through ToString, as GetDefaultSort does with
        /// TemplateSettingId, so a name used this way has to match a column alias from GetQuery
        /// exactly.
        /// </summary>
        public enum Property
        {
            TemplateSettingId,
            LobId,
            LobName,
            TemplateId,
            TemplateName,
            BranchId,
            TenantId,
            InstalledAppId,
            TemplateRuleId,
            StatusId,
            ParentStatusId, GroupId, AppIsActive
        }
        #endregion
        public long TemplateSettingId { get; set; }
        public long LobId { get; set; }
        public string LobName { get; set; }
        public long TemplateId { get; set; }
        public string TemplateName { get; set; }
        public long BranchId { get; set; }
        /// <summary>
        /// Filled from the branch address alias; it stays null when no address row matches, because
        /// that join is a left join.
        /// </summary>
        public string BranchName { get; set; }
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Filled from appinstalledappid, which GetQuery selects under the alias installedappid.
        /// </summary>
        public long InstalledAppId { get; set; }
        public long TemplateRuleId { get; set; }
        /// <summary>
        /// Holds the linked template rule's status, which is separate from the setting's own
        /// statusid column.
        /// </summary>
        public long ParentStatusId { get; set; }

        public string __TableName => "vw_galmeliotransact_templatesettings"; 

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            var defaultSortOrder = new Unibase.Data.Sorting.SortList();
            // Sorts ascending by id, so settings with ids 7, 3 and 5 come back as 3, 5, 7.
            defaultSortOrder.Add(new Unibase.Data.Sorting.Sort(Property.TemplateSettingId.ToString(), Unibase.Data.Enums.SortOrder.Asc));
            return defaultSortOrder;
        }

        /// <summary>
        /// The three inner joins require a matching template, line of business and template rule,
        /// so a setting missing any of them is left out. The branch address is left-joined, so a
        /// setting without one still returns.
        /// </summary>
        public override Select GetQuery()
        {
            // The aliases in this list (installedappid, branchname, parentstatusid) let columns
            // whose source names differ line up with the model's property names.
            string[] columns = new string[]
             {
                "galmeliotransact_templatesettings.lobid",
                "galmeliotransact_templatesettings.branchid",
                "galmeliotransact_templatesettings.appinstalledappid AS installedappid",
                "galmeliotransact_templatesettings.templateruleid",
                "galmeliotransact_templatesettings.templateid",
                "galmeliocmn_lobs.lobname",
                "galmeliocrm_contactaddress.aliasname AS branchname",
                "galmeliocommunications_templates.templatename",
                "galmeliotransact_templatesettings.templatesettingid",
                "galmeliotransact_templatesettings.companyid",
                "galmeliotransact_templatesettings.statusid",
                "galmeliotransact_templatesettings.versionguid",
                "galmeliotransact_templatesettings.createddate",
                "galmeliotransact_templatesettings.lastupdateddate",
                "galmeliotransact_templatesettings.tenantid",
                "galmeliotransact_templaterules.statusid AS parentstatusid"
             };


            // The branch id is matched against contactaddressid, so a branch here is a contact
            // address row and its alias name serves as the branch name.
            return new Select("galmeliotransact_templatesettings")
               .Columns(columns).InnerJoin("galmeliocommunications_templates", Exp.EqColumns("galmeliocommunications_templates.templateid", "galmeliotransact_templatesettings.templateid"))
               .InnerJoin("galmeliocmn_lobs", Exp.EqColumns("galmeliocmn_lobs.lobid", "galmeliotransact_templatesettings.lobid"))
               .InnerJoin("galmeliotransact_templaterules", Exp.EqColumns("galmeliotransact_templaterules.templateruleid", "galmeliotransact_templatesettings.templateruleid"))
               .LeftOuterJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliotransact_templatesettings.branchid"));


        }
    }
}
