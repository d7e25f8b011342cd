/*
 * Maps the invoice status lookup table to a typed record whose rows come back ordered by numeric
 * id.
 */
using System;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;

namespace Galmelio.Transact.Invoices.Infos
{
    /// <summary>
    /// Lookup record for invoice status names, read from GalmelioTransact_InvoiceStatus.
    /// </summary>
    [Serializable]
    public class InvoiceStatus : BaseInfo, IInfo
    {
        public enum Property
        {
            InvoiceStatusId,
            InvoiceStatusName
        }
        public int InvoiceStatusId { get; set; } 
        public string InvoiceStatusName { get; set; }
        
        /// <summary>
        /// Returns the table name as a fixed string with the casing shown.
        /// </summary>
        public string __TableName { get { return "GalmelioTransact_InvoiceStatus"; } }

        /// <summary>
        /// Sorting by the numeric id gives statuses in id order rather than alphabetically by name.
        /// </summary>
        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("InvoiceStatusId") };
        }
    }
}
