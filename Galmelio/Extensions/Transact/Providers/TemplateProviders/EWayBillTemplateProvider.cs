/*
 * Supplies e-way bill template metadata to a template system, with the subject and body left empty
 * and the synchronous HTML and PDF methods returning null. Only the async methods produce content:
 * each resolves IEwayBillManager from DependencyConfig, awaits PrintEWayBillAsync for the given
 * Id, and returns the PrintHTML of the response's Result.
 */
using System.Threading.Tasks;
using Galmelio.Transact.Integrations.EwayBill.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;
namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class EWayBillTemplateProvider : ITemplateProvider
    {
        public string GroupName => "Ewaybill";
        public string Notes => "EWayBill Template";
        public Package ProviderClass => new(GetType().AssemblyQualifiedName);
        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";
        public string RefColumn => null;
        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.EWayBill;
        public string TemplateProviderName => "EWayBill Template";
        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }
        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.EWayBill;
        /// <summary>
        /// The synchronous variants produce no content, so callers that need output must use the
        /// async methods.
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
        /// The manager is resolved on every call, so IEwayBillManager must already be registered in
        /// the container before this runs.
        /// </summary>
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            var manager = DependencyConfig.Resolve<IEwayBillManager>();
            var html = await manager.PrintEWayBillAsync(srequest, Id);
            return html.Result.PrintHTML;
        }

        /// <summary>
        /// This follows the same path as GetHtmlAsync, so its result is the e-way bill print HTML
        /// string.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            var manager = DependencyConfig.Resolve<IEwayBillManager>();
            var html = await manager.PrintEWayBillAsync(srequest, Id);
            return html.Result.PrintHTML;
        }
    }
}
