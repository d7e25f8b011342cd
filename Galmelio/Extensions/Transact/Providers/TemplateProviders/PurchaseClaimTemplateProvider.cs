/*
 * Registers the purchase claim template under the Invoices group as an ITemplateProvider with
 * fixed metadata. In both Async methods the HTML comes from IOrderManager.GetOrderHtmlAsync,
 * called with the record Id before TemplateId, and PrintHTML is read from the response's Result.
 * The synchronous GetHtml and GenerateTemplatePdf return null without calling any manager. Subject
 * and body are always empty strings.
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
using Galmelio.Transact.Orders.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class PurchaseClaimTemplateProvider : ITemplateProvider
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
                return "Purchase Claim Template";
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
                return Galmelio.Transact.TemplateProviders.PurchaseClaim;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Purchase Claim Template";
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
        /// Both keys use PurchaseClaim: this one comes from Apps, and SystemName's comes from
        /// TemplateProviders.
        /// </summary>
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseClaim;

        /// <summary>
        /// This returns null rather than an empty string; purchase claim HTML is produced only by
        /// the Async methods.
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return null;
        }
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;
        } 

        /// <summary>
        /// IsExcise is not read. Result.PrintHTML is read directly from the order manager's
        /// response, with no Status check like the one in the purchase indent provider.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var OrderHtml = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);
            return OrderHtml.Result.PrintHTML;
        }
        /// <summary>
        /// This makes the same order HTML call as GetHtmlAsync; the returned string is HTML, not
        /// PDF data.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var TemplateHtml = await manager.GetOrderHtmlAsync(srequest, Id, TemplateId);
            return TemplateHtml.Result.PrintHTML;
        }
    }
}
