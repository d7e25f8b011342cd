using System;
using Galmelio.Integrations.Tally.Enums;

namespace  Galmelio.Integrations.Tally.Infos
{
    /// <summary>
    /// Plain holder with no query; nothing here fills it from the database.
    /// </summary>
    public class PaymentBankAllocation    
    {
        public enum Property
        {
            
        }
        
        public TransactionType TransType { get; set; }
        public DateTime Date { get; set; }
        public string InstrumentNumber { get; set; }

        /// <summary>
        /// Kept as a string, unlike Date, so the value passes through without date parsing.
        /// </summary>
        public string InstrumentDate { get; set; }
        public string BankParty { get; set; }

        public string BankAccount { get; set; }
        public string BankName { get; set; }

        public string Ifsc { get; set; }

        public string Micr { get; set; }

    }
}
