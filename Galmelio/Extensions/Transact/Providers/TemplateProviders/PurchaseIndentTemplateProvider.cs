/*
 * Registers the purchase indent template in its own PurchaseIndent group as an ITemplateProvider
 * with fixed metadata. The Async methods resolve IOrderManager and await
 * GetPurchaseIndentHtmlAsync with the record Id before TemplateId. They return PrintHTML, or an
 * empty string when the response Status is Error. The synchronous GetHtml and GenerateTemplatePdf
 * always return an empty string, as do the subject and body.
 */
using System;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Providers;

using Galmelio.Transact.Estimates.Managers;
using Galmelio.Transact.Orders.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class PurchaseIndentTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "PurchaseIndent";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Purchase Indent Template";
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
                return Galmelio.Transact.TemplateProviders.PurchaseIndent;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Purchase Indent Template";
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

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseIndent;

        /// <summary>
        /// This returns an empty string without resolving or calling any manager; the try block
        /// holds only that constant return.
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                return "";

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// This returns the same constant empty string as GetHtml; no manager is called.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return "";
        }  

        /// <summary>
        /// IsExcise is not read. Example: a response whose Status is Error yields "" before Result
        /// is touched, so PrintHTML is only read from responses with any other Status.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var orderHtml = await manager.GetPurchaseIndentHtmlAsync(srequest, Id, TemplateId);

            // Only Error is tested; every other Status falls through to reading Result.PrintHTML.
            if (orderHtml.Status == ResponseStatus.Error)
            {
                return "";
            }
            return orderHtml.Result.PrintHTML;
        }
        /// <summary>
        /// This uses the same request and the same Error guard as GetHtmlAsync; the returned string
        /// is HTML, not PDF bytes.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IOrderManager manager = DependencyConfig.Resolve<IOrderManager>();
            var orderHtml = await manager.GetPurchaseIndentHtmlAsync(srequest, Id, TemplateId);

            if (orderHtml.Status == ResponseStatus.Error)
            {
                return "";
            }

            return orderHtml.Result.PrintHTML;
        }
    }
}
