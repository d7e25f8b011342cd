using System;

namespace Galmelio.Integration.Tally.Models
{
    /// <summary>
    /// A ledger as read from Tally's LEDGER export: its name, GUID, group (PARENT), and the opening
    /// balance with its starting date; the providers serialize the list to JSON.
    /// </summary>
    public class Ledger
    {
        public string LedgerName { get; set; }
        public string Guid { get; set; }
        public string LedgerGroupName { get; set; }
        public DateTime ObDate { get; set; }
        public decimal ObAmount { get; set; }
    }
}
