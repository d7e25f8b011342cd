/*
 * Describes purchase estimates as a template provider in the "Orders" group, with fixed display
 * names, the shared template info view, no reference column and the PurchaseEstimate system and
 * app keys. Only the async members produce output. Each resolves the estimate manager on every
 * call, passes it the request, the estimate Id and the TemplateId, and returns the PrintHTML of
 * the response payload. The synchronous GetHtml and GenerateTemplatePdf return null, and subject
 * and body are empty strings. No state is kept between calls.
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

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    /// <summary>
    /// Purchase estimate provider in the "Orders" group.
    /// </summary>
    public class PurchaseEstimateTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                // Shares the "Orders" group with the delivery challan, goods receipt and purchase
                // opportunity providers.
                return "Orders";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Purchase Estimate Template";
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
                return Galmelio.Transact.TemplateProviders.PurchaseEstimate;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Purchase Estimate Template";
            }
           
        }
            

        /// <summary>
        /// Empty whatever request, RefId or SqlWhere is passed; none of them is read.
        /// </summary>
        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
          
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;

        }

        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseEstimate;

        /// <summary>
        /// Always returns null, so the try block can never catch anything.
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Synchronous PDF generation always returns null; use GenerateTemplatePdfAsync instead.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;
        }  

        /// <summary>
        /// Renders through the estimate manager; IsExcise is not used.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            // Resolved per call rather than stored in a field.
            IEstimateManager manager = DependencyConfig.Resolve<IEstimateManager>();
            // The argument order here is Id then TemplateId, the reverse of this method's
            // parameters.
            var estimateHtml = await manager.GetEstimateHtmlAsync(srequest, Id, TemplateId);
            // Result is the payload of the manager's response, and its status is not checked
            // first.
            return estimateHtml.Result.PrintHTML;
        }
        /// <summary>
        /// Makes the same manager call as GetHtmlAsync, so preview and PDF start from the same
        /// HTML. The string returned is HTML, not PDF bytes.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IEstimateManager manager = DependencyConfig.Resolve<IEstimateManager>();
            var estimateHtml = await manager.GetEstimateHtmlAsync(srequest, Id, TemplateId);
            return estimateHtml.Result.PrintHTML;
        }
    }
}
