/*
 * Describes payments as a template provider in the "Payments" group, with fixed display names, the
 * shared template info view, no reference column and the Payments system and app keys. Subject and
 * body are always empty strings. Both preview and PDF HTML come from the payment manager, which is
 * resolved from the dependency container on every call and given the request, the payment Id and
 * the TemplateId. Its response payload carries PrintHTML, which is returned as is. The class holds
 * no state, so its members can be called in any order.
 */
using System;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;
using Galmelio.Transact.Payments.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    /// <summary>
    /// Payment provider in the "Payments" group; it has async members only.
    /// </summary>
    public class PaymentTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Payments";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Payment Template";
            }
            
        }

        public Package ProviderClass
        {
            get
            {
                // Built from the runtime type, so a subclass would report its own
                // assembly-qualified name.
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
                // No reference column, so lookups are not tied to a column of the view.
                return null;
            }
           
        }

        public UniqueKey SystemName
        {
            get
            {
                return Galmelio.Transact.TemplateProviders.Payments;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Payment Template";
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

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.Payments;

       

        /// <summary>
        /// IsExcise is ignored; receipts render the same either way.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            // Resolved inside the method on every call; the provider keeps no reference to the
            // manager between calls.
            IPaymentManager IPaymanager = DependencyConfig.Resolve<IPaymentManager>();
            // The manager takes Id before TemplateId, the reverse of this method's parameter
            // order, so swapping them would fetch the wrong record.
            var templateText = await IPaymanager.GetPaymentHtmlAsync(srequest, Id, TemplateId);
            // PrintHTML is read without checking the response status, so an error response can
            // surface as an exception here.
            return templateText.Result.PrintHTML;
        }
        /// <summary>
        /// Same manager call as GetHtmlAsync, so the PDF source HTML matches the preview.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IPaymentManager IPaymanager = DependencyConfig.Resolve<IPaymentManager>();
            // Identical call to GetHtmlAsync; no PDF conversion happens in this class.
            var templateText = await IPaymanager.GetPaymentHtmlAsync(srequest, Id, TemplateId);
            return templateText.Result.PrintHTML;
        }
    }
}
