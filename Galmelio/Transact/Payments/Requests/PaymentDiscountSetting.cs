using Galmelio.Transact.Payments.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Payments.Requests
{
    /// <summary>
    /// Request carrying one discount or penalty setting. BaseRequest comes from
    /// Unibase.Platform.Data; the fields here add the setting's ledger, payment type, kind and
    /// branch, with PaymentDiscountType choosing whether it reduces or adds to a payment.
    /// </summary>
    public class PaymentDiscountSetting : BaseRequest
    {
        /// <summary>
        /// Get or Set the Setting Id
        /// </summary>
        public long SettingId { get; set; }

        /// <summary>
        /// Get or Set the Setting Name
        /// </summary>
        public string SettingName { get; set; }

        /// <summary>
        /// Get or Set the Ledger Id
        /// </summary>
        public long LedgerId { get; set; }

        /// <summary>
        /// Get or Set the Payment Type
        /// </summary>
        public PaymentType PaymentType { get; set; }

        /// <summary>
        /// Get or Set Discount Type
        /// </summary>
        public PaymentDiscountType PaymentDiscountType { get; set; }

        /// <summary>
        /// Get or Set Branch Id
        /// </summary>
        public long BranchId { get; set; }
    }
}
