/*
 * Registers the purchase opportunity template under the Orders group as an ITemplateProvider with
 * fixed metadata and the PurchaseOpportunity keys. Every HTML method returns an empty string. The
 * synchronous pair returns a local empty string, and the Async pair wraps string.Empty in a
 * completed Task. Subject and body are empty too, so none of the request, Id, TemplateId or
 * IsExcise values affect any result here.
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
using Galmelio.Transact.Opportunities.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class PurchaseOpportunityTemplateProvider : ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Orders";
            }
            

        }

        public string Notes
        {
            get
            {
                return "Purchase Opportunity Template";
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
                return Galmelio.Transact.TemplateProviders.PurchaseOpportunity;
            }
            
        }

        public string TemplateProviderName
        {
            get
            {
                return "Purchase Opportunity Template";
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
        /// This is the PurchaseOpportunity app key, matching the TemplateProviders key of the same
        /// name that SystemName returns.
        /// </summary>
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.PurchaseOpportunity;

        /// <summary>
        /// IsExcise, Id, TemplateId and the request have no effect; the returned value is always
        /// "".
        /// </summary>
        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {

                string templateText = "";
                IOpportunityManager opportunityManager = DependencyConfig.Resolve<IOpportunityManager>();
                return templateText;



            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// This gives the same empty text as GetHtml; no HTML or PDF is generated from the request.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            string templateText = "";
            IOpportunityManager opportunityManager = DependencyConfig.Resolve<IOpportunityManager>();
            return templateText;
        }  

        /// <summary>
        /// Returns a completed Task holding an empty string, so awaiting it yields empty HTML.
        /// </summary>
        public Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return Task.FromResult(string.Empty);
        }
        /// <summary>
        /// The same completed Task as GetHtmlAsync, so callers can await it directly.
        /// </summary>
        public Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            return Task.FromResult(string.Empty);
        }
    }
}
