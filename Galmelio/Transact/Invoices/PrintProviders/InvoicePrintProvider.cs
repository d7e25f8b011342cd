/*
 * Produces invoice print output for the invoice print action by passing the work to the invoice
 * manager. Only the asynchronous HTML path works; the synchronous and CSV calls throw
 * NotSupportedException.
 */
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;
using Unibase.Platform.Templates.Enums;
using System;
using System.Threading.Tasks;

namespace Galmelio.Transact.Invoices.PrintProviders
{
    class InvoicePrintProvider : BaseManager, IPrintProvider
    {
        public string ProviderName
        {
            get
            {
                return "InvoicePrintProvider";
            }
        }

        public UniqueKey UniqueKey { get { return Actions.InvoicePrint; } }

        public SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate> GetHtml(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            throw new NotSupportedException();
        }

        async public Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            var _InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            // The template request's PkId goes to the invoice manager as the record to print, and
            // both flags are fixed for every call.
            var PrintInfo = await _InvoiceManager.PrintInvoiceAsync(sRequest, obj.PkId, true, false);

          

            if (PrintInfo.Status == ResponseStatus.Success)
            {
                return PrintInfo;
            }
            else
            {
                // A failed print is wrapped again with code 417 and the manager's message text, so
                // callers see that code whatever status detail the manager returned.
                return SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>.CreateErrorResponse("417", PrintInfo.Message.ToString());
            }
        }

        public PrintProviderType ProviderType { get { return PrintProviderType.PDF; } }

        public Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetCsvAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            throw new NotSupportedException();
        }
    }
}
