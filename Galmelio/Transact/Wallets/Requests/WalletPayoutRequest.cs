/*
 * Holds one wallet redemption request. It carries the wallet and contact, the redeem and wallet
 * values, a stage id, the payment and credit-note details recorded against it, and a RequestType
 * from the payments enums. Only the three document-type getters contain code, and each returns a
 * constant.
 */
using System;
using Galmelio.Transact.Payments.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Requests
{
    /// <summary>
    /// Request to redeem wallet value. Its group name is "WalletPayoutRequest", not the
    /// GalmelioWallets group that Wallet and WalletPayout use.
    /// </summary>
    [Serializable]
    public class WalletPayoutRequest : BaseRequest, IRequest
    {
        public long PayoutRequestId { get; set; }
        public long WalletId { get; set; }
        public long SeriesId { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public long CreatedBy { get; set; }
        public long ContactId { get; set; }
        public decimal RedeemValue { get; set; }
        public decimal WalletValue { get; set; }
        /// <summary>
        /// The four DateTime fields in this class are non-nullable, so any unset date reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime PayoutRequestDate { get; set; }
        public long StageId { get; set; }
        public decimal ManufacturingTotalPoints { get; set; }
        public decimal MarketingTotalPoints { get; set; }
        public string PaymentDocumentNo { get; set; }
        public string PaymentTxtno { get; set; }
        public DateTime PaymentPostingDate { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal PaymentAmount { get; set; }
        public string ModeofPayment { get; set; }
        public DateTime CreditNoteDate { get; set; }
        public string CreditNoteNumber { get; set; }
        public long VoucherId { get; set; }
        public bool IsSeriesForCredit { get; set; }
        public PaymentRequestType RequestType { get; set; }

        /// <summary>
        /// Unlike Wallet, whose type name equals its class name, this returns
        /// "GalmelioTransact_PayoutRequest".
        /// </summary>
        public string DocTypeName
        {
            get { return "GalmelioTransact_PayoutRequest"; }
        }

        public string DocTypeGroupName
        {
            get { return "WalletPayoutRequest"; }
        }

        public bool IsCustom
        {
            get { return false; }
        }
    }
}
