/*
 * Holds a manager reassignment record from galmeliocrm_changemanagers: the old and new manager
 * ids, the Lob it applies to, a FromDate to ToDate range, and flags such as IsApplyForOpportunity.
 * GetQuery selects every column of that table. The default sort is by ChangeManagerId ascending.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Enums;
using Galmelio.CRM.Contacts.Requests;
using Unibase.Data.Sorting;

namespace Galmelio.CRM.Contacts.Infos
{
    public class ChangeManager : BaseInfo, IInfo
    {
        /// <summary>
        /// Lists six of the eleven properties. StageId, FromDate, ToDate, IsManager and
        /// IsNewManagerSameForAll have no member here.
        /// </summary>
        public enum Property
        {
            ChangeManagerId,
            OldManagerId,
            NewManagerId,
            LobId,
            IsApplyForOpportunity,
            InstalledAppId
        }

        #region properties
        public long ChangeManagerId { get; set; }
        public long StageId { get; set; }
        public long OldManagerId { get; set; }
        public long NewManagerId { get; set; }
        public long LobId { get; set; }
        /// <summary>
        /// FromDate and ToDate are not nullable, so an unset value reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool IsManager { get; set; }
        public bool IsNewManagerSameForAll { get; set; }
        public bool IsApplyForOpportunity { get; set; }
        public long InstalledAppId { get; set; }
        #endregion

        #region IInfo Members
        public string __TableName => "galmeliocrm_changemanagers";

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort(ChangeManager.Property.ChangeManagerId.ToString(), SortOrder.Ascending));
            return sort;
        }

        /// <summary>
        /// Selects all table columns.
        /// </summary>
        public override Select GetQuery()
        {
            return new Select("galmeliocrm_changemanagers").AllColumns();
        }
        #endregion
    }
}
