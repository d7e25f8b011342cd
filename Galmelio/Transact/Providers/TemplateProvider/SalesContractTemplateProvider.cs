/*
 * Supplies the sales-contract print template under the "Orders" group, keyed by
 * TemplateProviders.SalesContract and Apps.SalesContract, and uses the same view name as the
 * purchase-contract provider. Fixed metadata come from constant getters. Both async methods
 * resolve IEstimateManager from DependencyConfig on each call and ask it for the estimate HTML of
 * record Id with template TemplateId. Each returns the result's PrintHTML, so the two give the
 * same markup for the same arguments. GetHtml and GenerateTemplatePdf return null, while
 * GetSubject and GetBody return empty strings.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Estimates.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Providers.TemplateProvider
{
    public class SalesContractTemplateProvider : ITemplateProvider
    {

        public string GroupName
        {
            get { return "Orders"; }
        }

        public string Notes
        {
            get { return "Sales Contract Template"; }
        }

        public Package ProviderClass
        {
            // Reflects GetType() at read time, so a subclass would report its own
            // assembly-qualified name.
            get { return new Package(GetType().AssemblyQualifiedName); }
        }

        public string ViewName
        {
            get { return "vw_GalmelioCommunications_TemplateInfo"; }
        }

        public string RefColumn
        {
            get { return null; }
        }

        public UniqueKey SystemName
        {
            get { return Galmelio.Transact.TemplateProviders.SalesContract; }
        }

        public string TemplateProviderName
        {
            get { return "Sales Contract Template"; }
        }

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
            get { return Apps.SalesContract; }

        }

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                IEstimateManager iEstimateManager = DependencyConfig.Resolve<IEstimateManager>();
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;
        }
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IEstimateManager iEstimateManager = DependencyConfig.Resolve<IEstimateManager>();
            // Arguments go in as (request, Id, TemplateId). Swapping the two longs would still
            // compile but would fetch a different record.
            var templateText = await iEstimateManager.GetEstimateHtmlAsync(srequest, Id, TemplateId);

            return templateText.Result.PrintHTML;
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IEstimateManager iEstimateManager = DependencyConfig.Resolve<IEstimateManager>();
            // Returns HTML markup despite the method name, because no PDF conversion happens here.
            var html = await iEstimateManager.GetEstimateHtmlAsync(srequest, Id, TemplateId);
            return html.Result.PrintHTML;
        }
    }
}
