/*
 * Supplies the purchase-contract print template to the platform's template system under the
 * "Orders" group, keyed by TemplateProviders.PurchaseContract and Apps.PurchaseContract. Its
 * metadata are constant getters, and ProviderClass wraps the runtime type's assembly-qualified
 * name. Markup comes only from the two async methods. Each resolves IEstimateManager through
 * DependencyConfig on every call and returns the PrintHTML of the estimate result, so the contract
 * is rendered by the estimate manager. The synchronous GetHtml and GenerateTemplatePdf return
 * null, and the subject and body are empty strings.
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
    public class PurchaseContractTemplateProvider : ITemplateProvider
    {

        public string GroupName
        {
            get { return "Orders"; }
        }

        public string Notes
        {
            get { return "Purchase Contract Template"; }
        }

        public Package ProviderClass
        {
            // Built from GetType() on each read, so a derived class would report its own type
            // name.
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
            get { return Galmelio.Transact.TemplateProviders.PurchaseContract; }
        }

        public string TemplateProviderName
        {
            get { return "Purchase Contract Template"; }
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
            get { return Apps.PurchaseContract; }

        }

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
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
            // The record Id is passed before TemplateId, the reverse of this method's own
            // parameter order.
            var templateText = await iEstimateManager.GetEstimateHtmlAsync(srequest, Id, TemplateId);

            return templateText.Result.PrintHTML;
        }
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IEstimateManager iEstimateManager = DependencyConfig.Resolve<IEstimateManager>();
            // Makes the same call as GetHtmlAsync, so the value returned is HTML markup, not PDF
            // bytes or a file path.
            var html = await iEstimateManager.GetEstimateHtmlAsync(srequest, Id, TemplateId);
            return html.Result.PrintHTML;
        }
    }
}
