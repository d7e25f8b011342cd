/*
 * Plugs sales estimates into the platform's template system under the "Orders" group, using the
 * shared template-info view and the sales estimate template and app keys. On each call the async
 * pair resolves IEstimateManager and asks GetEstimateHtmlAsync for the document of record Id with
 * template TemplateId. Both return the PrintHTML of the response's Result, so they produce the
 * same string for the same inputs. IsExcise is not read. GetSubject and GetBody return empty
 * strings, and the synchronous GetHtml and GenerateTemplatePdf return null.
 */
using Galmelio.Transact.Estimates.Managers;
using System;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Dependency;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class SalesEstimateTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName =>  "Orders";

        public string Notes => "Sales Estimate Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.SalesEstimate;

        public string TemplateProviderName => "Sales Estimate Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.SalesEstimate; 

        /// <summary>
        /// Yields null, so callers wanting estimate HTML have to use GetHtmlAsync.
        /// </summary>
        public  string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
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

        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;

        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        { 
            IEstimateManager manager = DependencyConfig.Resolve<IEstimateManager>();
            // Id is passed before TemplateId: Id 42 with TemplateId 7 becomes
            // GetEstimateHtmlAsync(srequest, 42, 7).
            var html = await manager.GetEstimateHtmlAsync(srequest, Id, TemplateId);

            return html.Result.PrintHTML;
             
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IEstimateManager manager = DependencyConfig.Resolve<IEstimateManager>();
            // Same call and unwrapping as GetHtmlAsync; the string handed back is HTML, not PDF
            // content.
            var html = await manager.GetEstimateHtmlAsync(srequest, Id, TemplateId);

            return html.Result.PrintHTML;
             
        }
        #endregion Public Methods
    }
}
