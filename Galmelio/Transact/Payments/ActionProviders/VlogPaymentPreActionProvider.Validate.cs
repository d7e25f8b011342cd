using System;
using Galmelio.Transact.Payments.Enums;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class VlogPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Checks one payment line as the payment pre-action does (flag as there). Its mode comes
        /// from its mode name when it has one, else the form's paymentModeId; additionalAmount
        /// becomes the form's total.
        /// </summary>
        private Accounting.Requests.JournalEntry ValidatePaymentEntry(Accounting.Requests.JournalEntry entry, int paymentModeId, decimal totalPaymentAmount, ref decimal additionalAmount, ref int flag)
        {
            entry.PaymentModeId = string.IsNullOrEmpty(entry.PaymentModeName) ? paymentModeId : (int)Enum.Parse(typeof(PaymentMode), entry.PaymentModeName);
            decimal lineAmount = 0;
            additionalAmount = totalPaymentAmount;
            return PaymentPreActionProvider.ValidatePaymentEntry(entry, ref lineAmount, ref flag);
        }
    }
}
