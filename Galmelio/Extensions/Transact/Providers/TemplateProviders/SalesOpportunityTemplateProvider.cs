/*
 * Registers sales opportunities with the platform's template system under the "Orders" group, with
 * the shared template-info view and the sales opportunity template and app keys, but produces no
 * document content. Every content method returns empty text. GetSubject, GetBody and the
 * synchronous GetHtml and GenerateTemplatePdf return empty strings, and the async pair return
 * completed tasks holding empty strings. Unlike the other providers, the async methods call no
 * manager, so Id, TemplateId and IsExcise have no effect on what they return.
 */
using System;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Dependency;
using Galmelio.Transact.Opportunities.Managers;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class SalesOpportunityTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName =>  "Orders";

        public string Notes => "Sales Opportunity Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.SalesOpportunity;

        public string TemplateProviderName => "Sales Opportunity Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.SalesOpportunity;

        /// <summary>
        /// Returns the empty string held in templateText; the request and ids are not consulted.
        /// </summary>
        public  string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                string templateText = "";

                IOpportunityManager manager = DependencyConfig.Resolve<IOpportunityManager>();

                return templateText;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Like GetHtml, hands back an empty string regardless of the arguments.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            string templateText = "";
            IOpportunityManager manager = DependencyConfig.Resolve<IOpportunityManager>();
            return templateText;

        }

        /// <summary>
        /// Returns a completed task holding an empty string.
        /// </summary>
        public Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Not marked async: Task.FromResult gives back a finished task, so an awaiting caller
        /// continues at once.
        /// </summary>
        public Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            return Task.FromResult(string.Empty);
        }
        #endregion Public Methods
    }
}
