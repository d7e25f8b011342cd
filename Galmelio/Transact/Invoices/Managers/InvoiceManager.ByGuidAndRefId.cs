/*
 * Adds two invoice lookups to the manager. Each one builds an equality filter on a single invoice
 * property, applies it to the caller's request, and runs the request through the base manager's
 * single or list query.
 */
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

using Invoice = Galmelio.Transact.Invoices.Infos.Invoice;
namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager, IManager
    {
        public async Task<SelectResponse<Invoice>> GetInvoiceByGuidAsync(SelectRequest request, string VersionGuid)
        {
            // The filter names the column by the property's ToString text, and it matches
            // VersionGuid exactly.
            var exp = Unibase.Data.Expressions.Exp.Eq(Invoice.Property.VersionGuid.ToString(), VersionGuid);
            request.Filter(exp);
            return await GetSingleAsync<Invoice>(request);
        }
        public async Task<SelectResponse<List<Invoice>>> GetInvoicesByRefIdAsync(SelectRequest request, string RefId)
        {
            var exp = Unibase.Data.Expressions.Exp.Eq(Invoice.Property.RefId.ToString(), RefId);
            request.Filter(exp);
            // A RefId can match several invoices, so the list query is used here.
            return await GetListAsync<Invoice>(request);
        }
    }
}
