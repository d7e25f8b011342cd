/*
 * Plugs sales returns into the platform's template system under the "Invoices" group, with the
 * shared template-info view and the sales return template and app keys. Both content methods
 * resolve IInvoiceManager on each call and obtain HTML from GetVatInvoiceHtmlAsync for record Id
 * and template TemplateId. GetHtmlAsync passes true as the last argument, and
 * GenerateTemplatePdfAsync passes false. When IsExcise is true, GetHtmlAsync skips the manager
 * call and returns an empty string. GetSubject and GetBody return empty strings.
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
    public class SalesReturnTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName => "Invoices";

        public string Notes => "Sales Return Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.SalesReturn;

        public string TemplateProviderName => "Sales Return Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.SalesReturn;


         
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            string templateText = "";

            // With IsExcise true the result is an empty string and no lookup is made; with false
            // the invoice manager renders the document.
            if (IsExcise)
            {
                templateText = "";
            }
            else
            {
                templateText = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);
            }    

            return templateText;
             
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            // The false flag is the only difference from the GetHtmlAsync call, and the manager
            // returns the string directly, with no Result wrapper.
            var html = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, false);

            return html;
        }

       

        #endregion Public Methods
    }
}
