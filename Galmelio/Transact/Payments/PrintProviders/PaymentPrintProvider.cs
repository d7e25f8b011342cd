/*
 * Builds payment print templates by resolving the payment manager on each call and asking it for
 * the HTML of the payment whose id is the request's PkId. A success passes through unchanged, and
 * a failure becomes an error response with code "1". There is a blocking form and an awaited form.
 */
using Galmelio.Transact.Payments.Managers;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Payments.PrintProviders
{
    class PaymentPrintProvider : BaseManager, IPrintProvider
    {
        public string ProviderName => "PaymentPrintProvider";
        public UniqueKey UniqueKey => Actions.PaymentPrint;
        public SelectResponse<PrintTemplate> GetHtml(SelectRequest srequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            try
            {
                IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
                // Blocks on the task. If the task faults, the exception arrives wrapped in an
                // AggregateException, and its message becomes the error text.
                var response = paymentManager.GetPaymentHtmlAsync(srequest, obj.PkId, 0).Result;
                if (response.Status == ResponseStatus.Success)
                {
                    return response;
                }
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", response.Message);
            }
            catch (Exception e)
            {
                // Any exception here, including a failure to resolve the manager, becomes an error
                // response instead of being thrown.
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", e.Message);
            }
        }

        public async Task<SelectResponse<PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
            // This form does not catch exceptions, so they reach the awaiting caller.
            var response = await paymentManager.GetPaymentHtmlAsync(sRequest, obj.PkId, 0);
            if (response.Status == ResponseStatus.Success)
            {
                return response;
            }
            else
            {
                // Only the manager's message is kept, and the error code is always "1".
                return SelectResponse<PrintTemplate>.CreateErrorResponse("1", response.Message);
            }
        }
    }
}
