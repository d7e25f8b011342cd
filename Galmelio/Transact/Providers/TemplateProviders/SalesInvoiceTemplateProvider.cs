/*
 * Supplies the sales-invoice print template in the "Invoices" group, keyed by
 * TemplateProviders.SalesInvoice and Apps.SalesInvoice. It derives from BaseManager as well as
 * implementing ITemplateProvider. Each async method resolves IInvoiceManager from DependencyConfig
 * on every call and returns the string from GetVatInvoiceHtmlAsync for record Id and template
 * TemplateId. Both pass true as the final flag, so for the same arguments they return the same
 * markup. Subject and body are empty strings.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Providers.TemplateProviders
{
    public class SalesInvoiceTemplateProvider : BaseManager, ITemplateProvider
    {
        public string GroupName
        {
            get { return "Invoices"; }
        }

        public string Notes
        {
            get { return "Sales Invoice Template"; }
        }

        public Package ProviderClass
        {
            // Read from GetType() each time, giving the runtime type's assembly-qualified name.
            get { return new Package(GetType().AssemblyQualifiedName); }
        }

        public string ViewName
        {
            get { return "Unibase_TemplateProviders"; }
        }

        public string RefColumn
        {
            get { return null; }
        }

        public UniqueKey SystemName
        {
            get { return Galmelio.Transact.TemplateProviders.SalesInvoice; }
        }

        public string TemplateProviderName
        {
            get { return "Sales Invoice Template"; }
        }

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public UniqueKey AppProviderUniqueName
        {
            get { return Apps.SalesInvoice; }
        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IInvoiceManager iInvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            string templateText = string.Empty;
            if (IsExcise)
                templateText = await iInvoiceManager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);
            else
                templateText = await iInvoiceManager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);

            return templateText;
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IInvoiceManager iInvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            // Returns HTML, not a PDF, passing the string back exactly as the invoice manager
            // built it.
            var html = await iInvoiceManager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);
            return html;
        }
    }
}
