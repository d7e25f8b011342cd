/*
 * Represents a tax accounting setting that links a line of business, a tax group and a journal
 * type to a ledger, an optional branch and a ledger posting rule. GetQuery starts from the
 * settings table and joins the related tables through DbSeries column names. It brings in the
 * ledger, group and journal type names, a branch name taken from the contact address table, and
 * the posting rule's status. GetDefaultSort orders rows by TaxAccountSettingId. LobName, IsHidden
 * and InstalledAppId get no column from the select.
 */
using System;
using Unibase.Data.Schema;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Expressions;
using Galmelio.CRM;
using Unibase.Data.Enums;

namespace Galmelio.Transact.Taxes.Infos
{
    [Serializable]
    public class TaxAccountSetting : BaseInfo, IInfo
    {
        #region Properties
        public long TaxAccountSettingId { get; set; }
        public long LobId { get; set; }
        public string LobName { get; set; }
        public long TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public long JournalTypeId { get; set; }
        public string JournalTypeName { get; set; }
        public long BranchId { get; set; }
        public bool IsHidden { get; set; }
        public long LedgerId { get; set; }
        public string LedgerName { get; set; }
        public long InstalledAppId { get; set; }
        public int StatusId { get; set; }
        public long LedgerPostingRuleId { get; set; }
        /// <summary>
        /// Filled from the posting rule's StatusId, which GetQuery returns as parentstatusid.
        /// StatusId above is the setting's own status.
        /// </summary>
        public int ParentStatusId { get; set; }
        #endregion

        #region IInfo Members
        public enum Property
        {
            TaxAccountSettingId,
            LobId,
            LobName,
            TaxGroupId,
            BranchId,
            IsHidden,
            LedgerId,
            LedgerName,
            InstalledAppId,
            TaxAccountRuleId,
            JournalTypeId,
            LedgerPostingRuleId,
            ParentStatusId,
            StatusId,
            TenantId, AppIsActive
        }

        public string __TableName
        {
            get { return "vw_GalmelioTransact_TaxAccountSettingInfo"; }
        }

        public SortList GetDefaultSort()
        {
            SortList list = new SortList();
            // Sorts by the setting's id alone.
            list.Add(new Sort("TaxAccountSettingId"));
            return list;
        }

        public override Select GetQuery()
        {
            // The posting rule's StatusId is aliased parentstatusid so it does not collide with
            // the setting's own StatusId. The contact address AliasName comes back as branchname.
            string[] columns = new string[]
            {
                DbSeries.TaxAccountSetting.TaxAccountSettingId,
                DbSeries.TaxAccountSetting.LobId,             
                DbSeries.TaxAccountSetting.TaxGroupId,
                DbSeries.TaxAccountSetting.JournalTypeId,
                DbSeries.TaxAccountSetting.LedgerId,
                DbSeries.TaxAccountSetting.StatusId,
                DbSeries.TaxAccountSetting.VersionGuid,
                DbSeries.TaxAccountSetting.CreatedDate,
                DbSeries.TaxAccountSetting.CreatedBy,
                DbSeries.TaxAccountSetting.LastupdatedDate,
                DbSeries.TaxAccountSetting.LastupdatedBy,
                DbSeries.TaxAccountSetting.LatId,
                DbSeries.TaxAccountSetting.LngId,
                DbSeries.TaxAccountSetting.SourceId,
                DbSeries.TaxAccountSetting.OwnerId,
                DbSeries.TaxAccountSetting.RemoteId,
                DbSeries.TaxAccountSetting.TenantId,
                DbSeries.TaxAccountSetting.BranchId,
                DbSeries.TaxAccountSetting.LedgerPostingRuleId,
                DbSeries.Ledger.LedgerName,
                DbSeries.TaxGroup.TaxGroupName,
                DbSeries.JournalType.JournalTypeName,
                DbSeries.ContactAddress.AliasName + " AS branchname",
                DbSeries.LedgerPostingRule.StatusId + " AS parentstatusid",
              
            };

            // Lob, TaxGroup, JournalType and LedgerPostingRule are inner joins, so a setting whose
            // id for any of them matches no row is not returned. No Lob column is selected, so
            // that join only narrows the rows. Branch and ledger are left outer joins, with
            // BranchId matched against ContactAddressId; a setting with no matching address or
            // ledger still appears, with branchname or ledgername null.
            return new Select(DbSeries.TaxAccountSetting.__TableName)
                .Columns(columns)
                .InnerJoin(DbSeries.Lob.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.LobId, DbSeries.Lob.LobId))
                .InnerJoin(DbSeries.TaxGroup.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.TaxGroupId, DbSeries.TaxGroup.TaxGroupId))
                .InnerJoin(DbSeries.JournalType.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.JournalTypeId, DbSeries.JournalType.JournalTypeId))
                .InnerJoin(DbSeries.LedgerPostingRule.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.LedgerPostingRuleId, DbSeries.LedgerPostingRule.LedgerPostingRuleId))
                .LeftOuterJoin(DbSeries.ContactAddress.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.BranchId, DbSeries.ContactAddress.ContactAddressId))
                .LeftOuterJoin(DbSeries.Ledger.__TableName,
                Exp.EqColumns(DbSeries.TaxAccountSetting.LedgerId, DbSeries.Ledger.LedgerId));
        }
        #endregion
    }
}
