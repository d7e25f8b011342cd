/*
 * Supplies the debit note template under the Invoices group as an ITemplateProvider with fixed
 * metadata. Its HTML comes from IInvoiceManager.GetVatInvoiceHtmlAsync, which is given the record
 * Id before TemplateId plus a trailing boolean. GetHtmlAsync passes true and
 * GenerateTemplatePdfAsync passes false. Subject and body are always empty strings.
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
    public class DebitNotesTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Invoices";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Debit Note Template";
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
                return Galmelio.Transact.TemplateProviders.DebitNote;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Debit Note Template";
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

        /// <summary>
        /// This app key is DebitNotes, while SystemName separately returns the DebitNote key from
        /// TemplateProviders.
        /// </summary>
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.DebitNotes;

        /// <summary>
        /// Example: with IsExcise true the result is an empty string and the resolved manager is
        /// never called. With IsExcise false the VAT invoice HTML for Id and TemplateId is awaited,
        /// with the final flag set to true.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            var templateText = "";
            if (IsExcise)
            {
                templateText = "";
            }
            else
            {
                // This manager returns the HTML string itself, so no response Result or PrintHTML
                // step is needed, unlike the Dc, item and order managers in the other providers.
                templateText =  await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, true);

            }
            return templateText;
        }
        /// <summary>
        /// There is no IsExcise parameter here, so the VAT invoice call is always made, with the
        /// final flag false where GetHtmlAsync passes true.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IInvoiceManager manager = DependencyConfig.Resolve<IInvoiceManager>();
            string html = await manager.GetVatInvoiceHtmlAsync(srequest, Id, TemplateId, false);
            return html;
        }
    }
}
