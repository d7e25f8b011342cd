/*
 * Maps a row of galmeliocrm_managers that ties an EmployeeId, a LobId and a ContactAddressId
 * together under one ManagerId. The data layer gets the table name, ManagerId as the key column,
 * and ascending ManagerId as the default sort.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Entities
{
    /// <summary>
    /// Manager entity
    /// </summary>
    public class ManagerEntity : BaseEntity, IEntity<long>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Manager Id.
        /// </summary>
        public long ManagerId
        {
            get;
            set;
        }
        public long LobId
        {
            get;
            set;
        }

        public long ContactAddressId
        {
            get;
            set;
        }

        public long EmployeeId
        {
            get;
            set;
        }

        /// <summary>
        /// Table Name.
        /// </summary>
        public string __TableName
        {
            get { return "galmeliocrm_managers"; }
        }

        /// <summary>
        /// Primary key name.
        /// </summary>
        public string __PkColumn
        {
            get { return "ManagerId"; }
        }

        /// <summary>
        /// Separate from ManagerId; this class does not keep the two equal.
        /// </summary>
        public long __Id
        {
            get;
            set;
        }

        /// <summary>
        /// A fresh list each call, sorted by the key column ascending.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("ManagerId", SortOrder.Asc));
            return sortList;
        }
        #endregion
    }
}
