/*
 * Supplies HTML print output through the platform print-provider contract: GetHtmlAsync resolves
 * IDcManager, asks it for the HTML, and returns a successful reply unchanged while turning any
 * other status into a new error response.
 */
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Enums;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;
using Unibase.Platform.Templates.Requests;

namespace Galmelio.Transact.Inventory.PrintProvider
{
    internal class DCandGrnPrintprovider : BaseManager, IPrintProvider
    {
        #region IPrintProvider

        public string ProviderName
        {
            get { return "DcandGRNPrintProvider"; }
        }

        public UniqueKey UniqueKey
        {
            get { return Actions.DcandGRNPrint; }
        }

        public SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate> GetHtml(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            throw new System.NotImplementedException();
        }

        public async Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetHtmlAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
           
            // The manager is resolved from the container on each call rather than kept in a field,
            // so every request uses whatever the container currently maps to IDcManager.
            Inventory.Managers.IDcManager _DcManager = DependencyConfig.Resolve<Inventory.Managers.IDcManager>();
            // Only PkId is taken from the incoming template; its other properties are not read
            // here.
            SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate> PrintInfo = await _DcManager.GetDcHtmlAsync(sRequest, obj.PkId, 0);
            if (PrintInfo.Status == ResponseStatus.Success)
            {
                return PrintInfo;
            }
            else
            {
                // Any status other than Success is rebuilt as an error response that carries the
                // manager's message text.
                return SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>.CreateErrorResponse("417", PrintInfo.Message.ToString());
            }
        }

        public PrintProviderType ProviderType
        {
            get
            {
                // Declares HTML as the output kind, which GetHtmlAsync produces.
                return PrintProviderType.HTML;
            }
        }

        public Task<SelectResponse<Unibase.Platform.Templates.Infos.PrintTemplate>> GetCsvAsync(SelectRequest sRequest, Unibase.Platform.Templates.Requests.PrintTemplate obj)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
