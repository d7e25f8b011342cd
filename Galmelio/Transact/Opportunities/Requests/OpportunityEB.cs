/*
 * Serializable request object for saving one EB row of an opportunity: contact, item, volume, fill
 * type, linked order and invoice, plus display name fields. DeletedEbs carries an array of EB ids
 * alongside it.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Data.Sql;

namespace Galmelio.Transact.Opportunities.Requests
{
    [System.Serializable]
    public class OpportunityEB: BaseRequest
    {

        public long EBId { get; set; }
        public long OrderId { get; set; }
        public long EBContactId { get; set; }
        public decimal Volume { get; set; }
        public long ItemId { get; set; }
        public long InvoiceId { get; set; }
        public int FillType { get; set; }
        public string Notes { get; set; }
        public bool IsDefault { get; set; }
        public string GlobaCIN { get; set; }
        public string ItemName { get; set; }
        public string SKU { get; set; }
        public string EBName { get; set; }
        public long[] DeletedEbs { get; set; }

    }
}
