/*
 * Holds one payout line against a wallet: wallet, plan, item, invoice and tax references, point
 * and value breakdowns, and a status. It is filed under the same "GalmelioWallets" group as
 * Wallet. Its only method, Validate, reports success unconditionally.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Requests
{
    [Serializable]
    public class WalletPayout : BaseRequest, IRequest
    {
        public long WalletPayoutId { get; set; }
        public long WalletId { get; set; }
        public long PlanId { get; set; }
        public long ItemId { get; set; }
        public decimal WalletValue { get; set; }
        public string Notes { get; set; }
        public long InvoiceItemId { get; set; }
        public long TaxGroupId { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal ManufacturingTotalPoints { get; set; }
        public decimal MarketingTotalPoints { get; set; }
        public decimal BaseValue { get; set; }
        public decimal IncentiveValue { get; set; }
        public decimal LuckyCouponValue { get; set; }
        public decimal DiscountValue { get; set; }
        public long PayoutRequestId { get; set; }
        /// <summary>
        /// Non-nullable, so PayoutDate reads DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime PayoutDate { get; set; }
        /// <summary>
        /// These names are in lower case, unlike the neighbouring properties, so any code that
        /// refers to them by name must match that casing.
        /// </summary>
        public decimal tabretantionpercent { get; set; }
        public decimal tabretantionvalue { get; set; }
        public decimal nettabvalue { get; set; }
        public long invoiceid { get; set; }
        public bool Isreturn { get; set; }
        public int StatusId { get; set; }

        /// <summary>
        /// Returns a success response for any request, including null, without reading the request
        /// or this object's fields.
        /// </summary>
        public ActionResponse Validate(ActionRequest request)
        {
            return ActionResponse.CreateSuccessResponse("success");
        }

        public string DocTypeName
        {
            get { return "WalletPayout"; }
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
