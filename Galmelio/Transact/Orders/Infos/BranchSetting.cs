using System.Runtime.Serialization;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Orders.Infos
{
    /// <summary>
    /// Per-branch order setting stored in GalmelioTransact_BranchSettings; the Property enum names
    /// the columns callers may filter and update by.
    /// </summary>
    [DataContract]
    public class BranchSetting : BaseInfo, IInfo
    {
        public enum Property
        {
            BranchSettingId,
            OrderTypeId,
            SettingName,
            LobId,
            DcType,
            BranchIds,
            UpdateGuid,
            AutoCreate,
            InstalledAppId
        }

        [DataMember]
        public long BranchSettingId { get; set; }

        [DataMember]
        public int OrderTypeId { get; set; }

        [DataMember]
        public int DcType { get; set; }

        [DataMember]
        public  string SettingName { get; set; }

        /// <summary>
        /// SettingValue is serialized but has no entry in Property, so filters and updates keyed by
        /// Property cannot address it.
        /// </summary>
        [DataMember]
        public  string SettingValue { get; set; }

        [DataMember]
        public  long LobId { get; set; }

        [DataMember]
        public string LobName { get; set; }

        [DataMember]
        public string BranchIds { get; set; }

        [DataMember]
        public string BranchName { get; set; }

        [DataMember]
        public decimal DeviationQuantity { get; set; }

        [DataMember]
        public  string UpdateGuid { get; set; }

        /// <summary>
        /// Not a DataMember, so AutoCreate is never serialized and always arrives as false on a
        /// deserialized instance, even though Property lists it.
        /// </summary>
        public  bool AutoCreate { get; set; }

        [DataMember]
        public  long InstalledAppId { get; set; }

        public string __TableName => "GalmelioTransact_BranchSettings";

        /// <summary>
        /// Gets the default sort order, which is by LobId ascending.
        /// </summary>
        /// <returns>
        /// SortList Instance
        /// </returns>
        public SortList GetDefaultSort()
        {
            SortList sortList = new SortList();

            sortList.Add(new Sort("LobId", SortOrder.Ascending));

            return sortList;
        }

        /// <summary>
        /// Gets a new SqlBuilder Select instance for this type of info, with the table.
        /// </summary>
        /// <returns>
        /// SqlBuilder Select Instance
        /// </returns>
        public override Select GetQuery()
        {
            // Selects from the table without choosing columns, unlike CartItem, which calls
            // AllColumns.
            return new Select(__TableName);
                       
        }

    }
}
