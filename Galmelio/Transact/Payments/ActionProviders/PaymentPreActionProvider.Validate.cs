using System;
using Galmelio.Transact.Payments.Enums;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Payments.ActionProviders
{
    public partial class PaymentPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Checks one payment line and adds its amount to additionalAmount. flag is set to the
        /// last problem found: 4 for a zero amount; for a cheque, 1 without its number, else 2
        /// without its bank, else 3 without its branch. A cheque without a date takes today's.
        /// </summary>
        internal static Accounting.Requests.JournalEntry ValidatePaymentEntry(Accounting.Requests.JournalEntry entry, ref decimal additionalAmount, ref int flag)
        {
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
            additionalAmount += entry.PaymentAmount;
            return entry;
        }
    }
}
