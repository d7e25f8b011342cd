using System;
using System.Collections.Generic;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public partial class CreditDebitNoteInvoiceActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Splits the note's tax over the taxes of its tax group: each tax gets the subtotal of the
        /// posted invoice values (InvoiceParams "SubTotal") times its percentage, rounded to two
        /// places. Null when the posted values name no tax group.
        /// </summary>
        private dynamic _AllocateTotalDocumentTax(ActionRequest request, dynamic parameters, long? companyKey)
        {
            var invoiceParams = (parameters as IDictionary<string, object>).KeyVal("InvoiceParams") as IDictionary<string, object>;
            long taxGroupId = Convert.ToInt64(invoiceParams.KeyVal("TaxGroupId") ?? 0);
            if (taxGroupId == 0)
                return null;
            decimal subTotal = Convert.ToDecimal(invoiceParams.KeyVal("SubTotal") ?? 0);
            var taxes = DependencyConfig.Resolve<ITaxManager>().GetTaxesAsync(SelectRequest.FromRequest(request), taxGroupId).GetAwaiter().GetResult();
            var allocation = new DocumentTaxAllocation();
            foreach (var tax in taxes.Result ?? new List<Taxes.Infos.Tax>())
                allocation.InvoiceTaxRequests.Add(new DocumentTaxRequest { TaxKey = tax.TaxCodeId, InvoicedAmount = Math.Round(subTotal * tax.AmountPercent / 100, 2) });
            return allocation;
        }

        /// <summary>The taxes a note's total is split over.</summary>
        private class DocumentTaxAllocation
        {
            public List<DocumentTaxRequest> InvoiceTaxRequests { get; } = new List<DocumentTaxRequest>();
        }

        /// <summary>One tax's share of a note's total; KeyVal reads a member by name as the posted values are read.</summary>
        private class DocumentTaxRequest
        {
            public long TaxKey { get; set; }
            public decimal InvoicedAmount { get; set; }

            public object KeyVal(string key) => GetType().GetProperty(key)?.GetValue(this);
        }
    }
}
