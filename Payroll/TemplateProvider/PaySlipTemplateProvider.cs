/*
 * Supplies the PaySlip template to the template framework: the properties identify the provider,
 * its view and app, and the subject and body are always empty. Every HTML and PDF method resolves
 * the payroll manager, fetches the pay slip HTML for the given Id, and returns its PrintHTML text.
 * The PDF methods therefore return the same HTML string as the HTML methods rather than a rendered
 * file. TemplateId and IsExcise are accepted but not used. The synchronous pair block on the async
 * manager call, and the async pair await it.
 */
using System.Threading.Tasks;
using Galmelio.Hrms;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Payroll.TemplateProvider
{
    public class PaySlipTemplateProvider : ITemplateProvider
    {
        public string GroupName => "PaySlip";

        public string Notes => "PaySlip Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => TemplateProviders.PaySlip;

        public string TemplateProviderName => "PaySlip Template";

        /// <summary>
        /// Returns an empty string whatever the request, RefId or SqlWhere.
        /// </summary>
        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public UniqueKey AppProviderUniqueName => Apps.PaySlip;

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            var payrollmanager = DependencyConfig.Resolve<IPayRollManager>();
            // The first Result blocks until the task finishes; the second reads the payload of the
            // returned response.
            var templateText = payrollmanager.GetPaySlipHtmlAsync(srequest, Id);
            return templateText.Result.Result.PrintHTML;
        }
        
        /// <summary>
        /// Same lookup as GetHtml, so the caller receives HTML text here, not PDF bytes.
        /// </summary>
        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            var payrollmanager = DependencyConfig.Resolve<IPayRollManager>();
            var templateText = payrollmanager.GetPaySlipHtmlAsync(srequest, Id);
            return templateText.Result.Result.PrintHTML;
        }
        
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            var payrollmanager = DependencyConfig.Resolve<IPayRollManager>();
            var templateText = await payrollmanager.GetPaySlipHtmlAsync(srequest, Id);

            return templateText.Result.PrintHTML;
        }

        /// <summary>
        /// Awaits the same manager call as GetHtmlAsync and returns the identical PrintHTML string.
        /// </summary>
        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            var payrollmanager = DependencyConfig.Resolve<IPayRollManager>();
            var templateText = await payrollmanager.GetPaySlipHtmlAsync(srequest, Id);
            return templateText.Result.PrintHTML;
        }
    }
}
