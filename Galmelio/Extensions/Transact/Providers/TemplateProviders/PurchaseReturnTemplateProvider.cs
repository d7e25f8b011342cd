/*
 * Plugs purchase returns into the platform's template system under the "Invoices" group, using the
 * shared template-info view and the purchase return template and app keys. Both content methods
 * resolve IInvoiceManager on each call and ask GetVatInvoiceHtmlAsync for the HTML of record Id
 * with template TemplateId. GetHtmlAsync passes true as the last argument, and
 * GenerateTemplatePdfAsync passes false. When IsExcise is true, GetHtmlAsync returns an empty
 * string without calling the manager. GetSubject and GetBody return empty strings.
 */
using Galmelio.Transact.Invoices.Managers;
using System;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Dependency;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class PurchaseReturnTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName => "Invoices";

        public string Notes => "Purchase Return Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.PurchaseReturn;

        public string TemplateProviderName => "Purchase Return Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseReturn;


         
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            string templateText = "";

            if (IsExcise)
            {
                templateText = "";
            }
            else
            {
                // Example: with IsExcise false, Id 42 and TemplateId 7, this becomes
                // GetVatInvoiceHtmlAsync(srequest, 42, 7, true), with the record Id placed before
                // the template Id.
                templateText = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);
            }    

            return templateText;
             
        } 
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            // The invoice manager returns the HTML string itself, so unlike the order-based
            // providers there is no Result.PrintHTML to unwrap.
            var html = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, false);

            return html;
        }

      

        #endregion Public Methods
    }
}
