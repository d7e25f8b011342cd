using System;
using Galmelio.Transact.Payments.Enums;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class VlogPaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Checks one payment line. Its mode comes from its mode name when it has one, else the
        /// form's paymentModeId; additionalAmount becomes the form's total. flag is set to the last
        /// problem found: 4 for a zero amount; for a cheque, 1 without its number, else 2 without
        /// its bank, else 3 without its branch. A cheque without a date takes today's.
        /// </summary>
        private Accounting.Requests.JournalEntry ValidatePaymentEntry(Accounting.Requests.JournalEntry entry, int paymentModeId, decimal totalPaymentAmount, ref decimal additionalAmount, ref int flag)
        {
            entry.PaymentModeId = string.IsNullOrEmpty(entry.PaymentModeName) ? paymentModeId : (int)Enum.Parse(typeof(PaymentMode), entry.PaymentModeName);
            additionalAmount = totalPaymentAmount;
            if (entry.PaymentAmount == decimal.Zero)
                flag = 4;
            if (entry.PaymentModeId == (int)PaymentMode.Cheque)
            {
                if (entry.ChequeDate == DateTime.MinValue)
                    entry.ChequeDate = DateTime.Now;
                if (string.IsNullOrEmpty(entry.ChequeNo))
                    flag = 1;
                else if (entry.BankId == 0)
                    flag = 2;
                else if (string.IsNullOrEmpty(entry.BankBranch))
                    flag = 3;
            }
            return entry;
        }
    }
}
