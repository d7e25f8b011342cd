/*
 * Handles the invoice-date form action by stamping the current UTC time as the last-updated date
 * on an invoice and on its journal row. It reads the invoice id from the request's "journalno"
 * field and loads the invoice through the invoice manager. Only if that lookup returns an invoice
 * does it run two updates through the shared repository. It always answers with a success response
 * that carries the default primary key, whether or not anything was updated.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public class UpdateInvoiceDatePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.UpdateInvoiceDatePreActionProvider";

        public string FormActionName => "UpdateInvoiceDatePreActionProvider";

        public string Description => "UpdateInvoiceDate PreActionProvider";

        public UniqueKey UniqueId => Actions.InvoiceDate;
        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.InvoiceDate };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var dictObj = obj as IDictionary<string, object>;
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The value is turned into text and then parsed, so a boxed number or a string such as
            // "1042" both give 1042. A missing "journalno" key or text that is not an integer
            // throws here, before any database work.
            long InvoiceId = Convert.ToInt64(Convert.ToString(dictObj["journalno"]));

            var srequest = SelectRequest.FromRequest(request);
            var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var Invoiceinfo = await _invoiceManager.GetInvoiceAsync(srequest, InvoiceId);
            // When no invoice matches, both updates are skipped and the method still reports
            // success below.
            if (Invoiceinfo.Result != null)
            {
                // Both updates share this one dictionary, so the invoice row and the journal row
                // get the same timestamp.
                var Date = new Dictionary<string, object>() {
                                    { "lastupdateddate", DateTime.UtcNow}
                                 };
                var invoiceupdateddate = new Update("galmeliotransact_invoices").Values(Date).Where(Exp.Eq("invoiceid", Invoiceinfo.Result.InvoiceId));
                var invoiceResult = await BaseManager._repository.ExecuteAsync(request, invoiceupdateddate);
                // The journal row is matched on journalid equal to the invoice's own id, so it
                // assumes the two tables share id values.
                var journalsupdateddate = new Update("galmeliotransact_journals").Values(Date).Where(Exp.Eq("journalid", Invoiceinfo.Result.InvoiceId));
                var JournalResult = await BaseManager._repository.ExecuteAsync(request, journalsupdateddate);

            }

            // No form object goes back to the caller; only the primary key the provider was given
            // is echoed.
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = null;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", returnresponse);
        }
    }
}
