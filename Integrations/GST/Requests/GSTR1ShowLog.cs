/*
 * Describes one show log section by tax classification, type, flag, invoice type and POS.
 */
using System;
using Unibase.Platform.Data;

namespace Integrations.GST.Requests
{
    public class GSTR1ShowLog
    {
        public int TaxClassificationId { get; set; }
        public string Type { get; set; }
        public string Flag { get; set; }
        public int InvoiceTypeId { get; set; }
        public string POS { get; set; }
    }
}
