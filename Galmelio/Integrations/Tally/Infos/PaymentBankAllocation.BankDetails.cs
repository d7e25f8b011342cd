/*
 * Adds bank details to the partial PaymentBankAllocation: the transaction kind, plus the bank
 * party, account, Ifsc and Micr values as text.
 */
using System;
using Galmelio.Integrations.Tally.Enums;

namespace  Galmelio.Integrations.Tally.Infos
{
    public partial class PaymentBankAllocation
    {
        public TransactionType TransType { get; set; }
        public string BankParty { get; set; }

        public string BankAccount { get; set; }

        public string Ifsc { get; set; }

        public string Micr { get; set; }

    }
}
