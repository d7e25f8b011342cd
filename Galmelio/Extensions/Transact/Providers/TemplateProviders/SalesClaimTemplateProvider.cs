/*
 * Plugs sales claims into the platform's template system under the "Invoices" group, yet renders
 * them through IOrderManager, the same path the purchase and sales order providers use. Each async
 * call resolves the manager from the dependency container, fetches the rendered document for
 * record Id and template Id, and returns its PrintHTML. GetSubject and GetBody return empty
 * strings, and the synchronous GetHtml and GenerateTemplatePdf return null, so only the async pair
 * yields content.
 */
using Galmelio.Transact.Orders.Managers;
using System;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Dependency;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class SalesClaimTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName =>  "Invoices";

        public string Notes => "Sales Claim Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.SalesClaim;

        public string TemplateProviderName => "Sales Claim Template";

        #endregion Public Properties

        #region Public Methods

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        { 
            return string.Empty;
        }

        /// <summary>
        /// This key names the sales claim app, while SystemName names the template provider; the
        /// two are separate keys.
        /// </summary>
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.SalesClaim; 

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return null;
        }

        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;

        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            // Id goes before TemplateId here; passing them in this method's parameter order would
            // fetch a different record.
            var html = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);

            return html.Result.PrintHTML;
             
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var TemplateHtml = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);
            // Returns the same HTML as GetHtmlAsync; nothing here converts it to PDF.
            return TemplateHtml.Result.PrintHTML;
        } 

        #endregion Public Methods
    }
}
