/*
 * Supplies the credit-note print template in the "Invoices" group, keyed by
 * TemplateProviders.CreditNote and Apps.CreditNote, with the view name
 * "Unibase_TemplateProviders". Both async methods resolve IInvoiceManager from DependencyConfig on
 * each call. They return the string that GetVatInvoiceHtmlAsync produces for record Id and
 * template TemplateId, with no further processing. They differ only in the final boolean:
 * GetHtmlAsync passes true and GenerateTemplatePdfAsync passes false.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Providers.TemplateProviders
{
    public class CreditNotesTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get { return "Invoices"; }

        }

        public string Notes
        {
            get { return "Credit Note Template"; }
        }

        public Package ProviderClass
        {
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
            get { return Galmelio.Transact.TemplateProviders.CreditNote; }
        }

        public string TemplateProviderName
        {
            get { return "Credit Note Template"; }
        }

        /// <summary>
        /// Subject and body are empty strings rather than null, so they can be concatenated without
        /// a null check.
        /// </summary>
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
            get { return Apps.CreditNote; }

        }
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IInvoiceManager iInvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            // This empty value is always replaced, since both branches below assign the awaited
            // result.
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
            // Unlike GetHtmlAsync, this passes false as the last flag. The result is still an HTML
            // string, returned unchanged.
            var html = await iInvoiceManager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, false);
            return html;

        }
    }
}
