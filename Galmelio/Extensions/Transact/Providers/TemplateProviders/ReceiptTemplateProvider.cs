/*
 * Plugs receipts into the platform's template system under the "Payments" group, with the shared
 * template-info view and the receipts template and app keys. Both async methods resolve
 * IPaymentManager on each call and pass the request, record Id and template Id to
 * GetPaymentHtmlAsync. They return the PrintHTML from the response's Result, so for the same
 * inputs they yield the same string. IsExcise is accepted but not read. GetSubject and GetBody
 * return empty strings, and no synchronous HTML or PDF methods are defined here.
 */
using Galmelio.Transact.Payments.Managers;
using System;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Dependency;

namespace Galmelio.Extensions.Transact.Providers.TemplateProviders
{
    public class ReceiptTemplateProvider : ITemplateProvider
    {
        #region Public Properties

        public string GroupName => "Payments";

        public string Notes => "Receipt Template";

        public Package ProviderClass => new Package(GetType().AssemblyQualifiedName);

        public string ViewName => "vw_GalmelioCommunications_TemplateInfo";

        public string RefColumn => null;

        public UniqueKey SystemName => Galmelio.Transact.TemplateProviders.Receipts;

        public string TemplateProviderName => "Receipt Template";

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
         
        public UniqueKey AppProviderUniqueName => Galmelio.Transact.Apps.Receipts;

         
        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {

            IPaymentManager IPaymanager = DependencyConfig.Resolve<IPaymentManager>();

            // Id is passed before TemplateId, the reverse of this method's parameter list.
            var templateText = await IPaymanager.GetPaymentHtmlAsync(srequest, Id, TemplateId);

            return templateText.Result.PrintHTML;
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IPaymentManager IPaymanager = DependencyConfig.Resolve<IPaymentManager>();

            var templateText = await IPaymanager.GetPaymentHtmlAsync(srequest, Id, TemplateId);

            return templateText.Result.PrintHTML;
        }


        #endregion Public Methods
    }
}
