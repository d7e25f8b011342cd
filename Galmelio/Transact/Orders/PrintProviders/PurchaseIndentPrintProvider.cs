/*
 * Supplies purchase-indent print output as a PDF-type print provider keyed by
 * Actions.PurchaseIndentPrint. GetHtmlAsync asks the order manager for the indent HTML of the
 * request's PkId and returns an OK response unchanged. Any other status becomes an error response.
 * Synchronous GetHtml returns null, and CSV export throws.
 */
using Galmelio.Transact.Orders.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Enums;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;
using Unibase.Platform.Templates.Requests;

namespace Galmelio.Transact.Orders.PrintProviders;

internal class PurchaseIndentPrintProvider : BaseManager,
    IPrintProvider
{
    public string ProviderName => "PurchaseIndentPrintProvider";

    public Unibase.Platform.Keys.UniqueKey UniqueKey
    {
        get { return Actions.PurchaseIndentPrint; }

    }


    public SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate> GetHtml(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
    {
        return null;
    }

    public async Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
    {


        // Resolved on each call rather than injected, so the IOrderManager registration in
        // OrdersDependencyProvider must already be in the container.
        IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
        SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate> PrintInfo = await _orderManager.GetPurchaseIndentHtmlAsync(sRequest, obj.PkId, 0);

        if (PrintInfo.Status == ResponseStatus.OK)
        {
            return PrintInfo;
        }
        // Every non-OK status is turned into code "417", keeping only the manager's message text.
        return SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>.CreateErrorResponse("417", PrintInfo.Message.ToString());
    }

    public PrintProviderType ProviderType => PrintProviderType.pdf;

    public Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetCsvAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
    {
        throw new NotSupportedException();
    }
}
