/*
 * Describes purchase invoices as a template provider in the "Invoices" group, with fixed display
 * names, the shared template info view, no reference column and the PurchaseInvoice system and app
 * keys. Both async members resolve the invoice manager on every call and ask it for VAT invoice
 * HTML for the given Id and TemplateId. They differ only in the final flag, true for the preview
 * and false for the PDF source. The preview returns an empty string when IsExcise is set. No
 * synchronous GetHtml or GenerateTemplatePdf is declared, and subject and body are always empty.
 */
using System;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;

using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    /// <summary>
    /// Purchase invoice provider in the "Invoices" group; its rendering is the same as
    /// DebitNotesTemplateProvider's.
    /// </summary>
    public class PurchaseInvoiceTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                // Shares the "Invoices" group with the debit note and purchase claim providers.
                return "Invoices";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Purchase Invoice Template";
            }
            
        }

        public Package ProviderClass
        {
            get
            {
                return new Package(this.GetType().AssemblyQualifiedName);
            }
        }

        public string ViewName
        {
            get
            {
                return "vw_GalmelioCommunications_TemplateInfo";
            }
           
        }

        public string RefColumn
        {
            get
            {
                return null;
            }
           
        }

        public UniqueKey SystemName
        {
            get
            {
                return Galmelio.Transact.TemplateProviders.PurchaseInvoice;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Purchase Invoice Template";
            }
           
        }
            

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
          
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;

        }

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseInvoice;

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            // Resolution happens before the IsExcise check, so the container is used even when the
            // result will be empty.
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            var templateText = "";
            // IsExcise short-circuits to an empty string without calling the manager.
            if (IsExcise)
            {
                templateText = "";
            }
            else
            {
                // Passing true selects the on-screen variant; the PDF path below passes false.
                templateText = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);

            }
            // For example, IsExcise true gives "", and IsExcise false gives the manager's string
            // unchanged.
            return templateText;
        }
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            // The manager returns a plain string, so there is no status to check.
            string html = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, false);
            // Whatever string the manager returns goes straight to the caller without any further
            // processing.
            return html;
        }
    }
}
