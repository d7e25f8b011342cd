/*
 * Serializable read model of a wallet type, holding its id, display name and system name. It is
 * stored in GalmelioTransact_WalletTypes and listed by name by default.
 */
using System;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Infos
{
    [Serializable]
    public class WalletType : BaseInfo, IInfo
    {
        public enum Property
        {
            WalletTypeName,
            SystemName,
            WalletTypeId
        }
        #region "-- Properties --"
        public long WalletTypeId { get; set; }
        public string WalletTypeName { get; set; }
        public string SystemName { get; set; }
        #endregion
        public string __TableName { get { return "GalmelioTransact_WalletTypes"; } }
        /// <summary>
        /// Ascending by WalletTypeName, so lists of types come back ordered by display name.
        /// </summary>
        public SortList GetDefaultSort() { SortList sl = new SortList(); sl.Add(new Sort("WalletTypeName", Unibase.Data.Enums.SortOrder.Ascending)); return sl; }
    }

}
