/*
 * Maps one row of galmeliocrm_contactaddress to typed properties for the platform's data layer. It
 * supplies the table name, the key column and a default sort of ascending ContactAddressId. The
 * same table name is also exposed as a constant, alongside an enum of column names for building
 * queries by name.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Entities
{
    /// <summary>
    /// ContactAddress entity
    /// </summary>
    public class ContactAddressEntity : BaseEntity, IEntity<long>
    {
        #region Properties

        public bool IsCashCustomer
        {
            get;
            set;
        }

        public long GstInDetailId
        {
            get;
            set;
        }
        /// <summary>
        /// Kept apart from ContactAddressId; nothing in this class copies one into the other.
        /// </summary>
        public long __Id
        {
            get;
            set;
        }
        public long ContactAddressId
        {
            get;
            set;
        }

        public string AliasName
        {
            get;
            set;
        }

        public long DefaultTransporterId
        {
            get;
            set;
        }

        public long RouteId
        {
            get;
            set;
        }

        public int RouteIndex
        {
            get;
            set;
        }

        public long AssignedPortalId
        {
            get;
            set;
        }

        /// <summary>
        /// A numeric id held alongside the text AddressName; the class does not keep the two
        /// consistent.
        /// </summary>
        public int AddressNameId
        {
            get;
            set;
        }

        /// <summary>
        /// An int with no range enforced here.
        /// </summary>
        public int ActiveStatus
        {
            get;
            set;
        }

        public string AddressName
        {
            get;
            set;
        }


        public string AddressLine1
        {
            get;
            set;
        }

        public string AddressLine2
        {
            get;
            set;
        }

        public string AddrLatd
        {
            get;
            set;
        }

        public string AddrLgtd
        {
            get;
            set;
        }

        public long CityId
        {
            get;
            set;
        }

        public string ZipCode
        {
            get;
            set;
        }

        public long ContactId
        {
            get;
            set;
        }

        public string LandMark
        {
            get;
            set;
        }

        public long ZoneId
        {
            get;
            set;
        }
        /// <summary>
        /// Non-nullable, so a row that was never tagged reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public System.DateTime GeoTaggedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Table Name.
        /// </summary>
        public string __TableName
        {
            get { return "galmeliocrm_contactaddress"; }
        }

        /// <summary>
        /// Primary key name.
        /// </summary>
        public string __PkColumn
        {
            // Gives the key in mixed case, while the table name is lower case.
            get { return "ContactAddressId"; }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller can change the returned sort without
        /// affecting later calls.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();
            sortList.Add(new Sort("ContactAddressId", SortOrder.Asc));
            return sortList;
        }
        #endregion

        /// <summary>
        /// The table's name and the columns named by callers that write the address without the entity.
        /// </summary>
        public const string ObjectName = "galmeliocrm_contactaddress";

        /// <summary>
        /// ToString on a member gives the column name, for example Property.ZipCode gives
        /// "ZipCode". OwnerId and StatusId have no matching property in this class.
        /// </summary>
        public enum Property { ContactAddressId, AddressLine1, AddressName, CityId, ContactId, GstInDetailId, OwnerId, StatusId, ZipCode }
    }
}
