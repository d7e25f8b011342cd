/*
 * Defines the object tree for a GSTR1 JSON payload. The root GSTR1JsonData holds the identifiers
 * and the two decimal totals, then one collection per return section. Those are b2b, b2cs, b2cl,
 * nil-rated, HSN, and registered and unregistered credit notes. Most sections nest the same way: a
 * counterparty entry holds invoices, which hold numbered items, which hold item details. The
 * property names are the short lowercase forms, so a serializer with default naming writes them as
 * exactly these keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;
using Galmelio.Integrations.GST.Infos;

namespace Galmelio.Integrations.GST.Providers
{
    [Serializable]
    public class GSTR1JsonData
    {
        public string gstin { get; set; }
        public string fp { get; set; }
        /// <summary>
        /// gt and cur_gt are decimals, so the amounts keep exact decimal digits instead of binary
        /// floating values.
        /// </summary>
        public decimal gt { get; set; }
        public decimal cur_gt { get; set; }

        [DefaultValue("")]
        public IList<B2bInvoice> b2b { get; set; }

        [DefaultValue("")]
        public IList<B2csInvoices> b2cs { get; set; }

        [DefaultValue("")]
        public IList<B2clInvoices> b2cl { get; set; }

        [DefaultValue("")]
        public NilRatedInvoices nil { get; set; }

        [DefaultValue("")]
        public HsnData hsn { get; set; }

        [DefaultValue("")]
        public IList<SalesReturn> cdnr { get; set; }
        /// <summary>
        /// cdnur holds the unregistered credit note records directly. cdnr instead groups notes
        /// under a ctin through SalesReturn.
        /// </summary>
        public IList<CreditNoteUnRegisteredData> cdnur { get; set; }


    }

    /// <summary>
    /// B2CLItems has the same shape as Items below, a line number plus one detail object, but uses
    /// B2ClItemDetails. The two cannot be swapped.
    /// </summary>
    public class B2CLItems
    {
        public int num { get; set; }
        public B2ClItemDetails itm_det { get; set; }
    }
    public class Items
    {
        public int num { get; set; }
        public ItemDetails itm_det { get; set; }
    }

    /// <summary>
    /// One b2b entry groups all invoices for a single ctin, so invoices for the same ctin belong in
    /// one entry's inv list.
    /// </summary>
    public class B2bInvoice
    {
        public string ctin { get; set; }
        public IList<InvoicesDetails> inv { get; set; }
    }
    public class b2clInvoiceDetails
    {
        public string inum { get; set; }
        public string idt { get; set; }
        public decimal val { get; set; }
        public IList<B2CLItems> itms { get; set; }
        public string flag { get; set; }
    }
    public class B2clInvoices
    {
        public string ctin { get; set; }
        public string pos { get; set; }
        public IList<b2clInvoiceDetails> inv { get; set; }
    }
    public class NilRatedInvoices
    {
        public IList<nilRatedDetails> inv { get; set; }
        public string flag { get; set; }
    }
    public class SalesReturn
    {
        public string ctin { get; set; }
        public IList<CreditNoteData> nt { get; set; }
        
    }
    public class SalesReturnUnRegistered
    {
        public string ctin { get; set; }
        public IList<CreditNoteUnRegisteredData> nt { get; set; }

    }
    public class HsnData
    {
        /// <summary>
        /// data is a concrete List, while the other sections here are typed as IList.
        /// </summary>
        public List<HsnSummary> data { get; set; }
        public string flag { get; set; }
    }
    /// <summary>
    /// This ErrorReport reuses the payload's own section types. A different ErrorReport with other
    /// element types exists in the Requests namespace, so the namespace a file imports decides
    /// which one it gets.
    /// </summary>
    public class ErrorReport
    {
        public IList<B2bInvoice> b2b { get; set; }
        public IList<B2clInvoices> b2cl { get; set; }
        public IList<B2csInvoices> b2cs { get; set; }
        public string error_msg { get; set; }
        public string error_cd { get; set; }
    }
}
