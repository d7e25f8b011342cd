/*
 * Holds one wallet record for the platform's request pipeline. It carries ids that link it to a
 * journal, contact, ledger, item, series and related entries, along with money amounts, status
 * flags, reference data and fixed document-type names. It has no logic beyond constant getters.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Requests
{
    /// <summary>
    /// Request model for a customer reward wallet, filed under the GalmelioWallets document group.
    /// Serializable so that it can be copied or sent as a whole.
    /// </summary>
    [Serializable]
    public class Wallet : BaseRequest, IRequest
    {
        public long WalletId { get; set; }
        public long JournalId { get; set; }
        public long ContactId { get; set; }
        /// <summary>
        /// WalletTypeId, WalletStatusId and AppliedTypeId are int, while every other id here,
        /// including SystemStatusId, is long.
        /// </summary>
        public int WalletTypeId { get; set; }
        public string WalletNo { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so an unset WalletDate or RefDate holds DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime WalletDate { get; set; }
        public string Description { get; set; }
        public string SystemNotes { get; set; }
        public decimal WalletValue { get; set; }
        public int WalletStatusId { get; set; }
        public decimal ConsumedValue { get; set; }
        public int AppliedTypeId { get; set; }
        public long LobId { get; set; }
        public long PortalId { get; set; }
        public long SeriesId { get; set; }
        public string RefNo { get; set; }
        public DateTime RefDate { get; set; }
        public bool IsSystemGenerated { get; set; }
        public bool Ishidden { get; set; }
        public bool IsFinalized { get; set; }
        public long LedgerId { get; set; }
        public string WalletTypeName { get; set; }
        public string RefGuid { get; set; }
        public long ItemId { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal WalletAssesibleAmount { get; set; }
        public decimal AdditionalAmount { get; set; }
        public string AdditionalNotes { get; set; }
        public decimal PointValue { get; set; }
        public long SystemStatusId { get; set; }
        public long Planvolumeid { get; set; }

        /// <summary>
        /// The same for every instance. WalletPayout shares the "GalmelioWallets" group value below
        /// but uses its own type name.
        /// </summary>
        public string DocTypeName
        {
            get { return "Wallet"; }
        }

        public string DocTypeGroupName
        {
            get { return "GalmelioWallets"; }
        }

        public bool IsCustom
        {
            get { return false; }
        }
    }
}
