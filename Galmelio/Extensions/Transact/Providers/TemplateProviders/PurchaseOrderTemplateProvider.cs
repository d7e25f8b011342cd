/*
 * Plugs purchase orders into the platform's template system. Fixed metadata places the provider in
 * the "Orders" group, points it at the shared template-info view, and links it to the purchase
 * order template and app keys. Content comes only from the two async methods. On each call they
 * resolve IOrderManager from the dependency container, fetch the rendered order for a record Id
 * and template Id, and return its PrintHTML. GetSubject and GetBody return empty strings, and the
 * synchronous GetHtml and GenerateTemplatePdf return null.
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
    public class PurchaseOrderTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName =>  "Orders";

        public string Notes => "Purchase Order Template";

        /// <summary>
        /// A new Package is built from the runtime type's assembly-qualified name on each read, so
        /// a subclass would report its own type.
        /// </summary>
        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.PurchaseOrder;

        public string TemplateProviderName => "Purchase Order Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseOrder; 

        public  string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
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
            // Id is passed before TemplateId, the reverse of this method's parameter order.
            // Swapping them would look up a different record.
            var html = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);

            return html.Result.PrintHTML;
             
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            // Produces the same HTML string as GetHtmlAsync; nothing in this class converts it to
            // PDF.
            var TemplateHtml = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);
            return TemplateHtml.Result.PrintHTML;
        } 
        #endregion Public Methods
    }
}
