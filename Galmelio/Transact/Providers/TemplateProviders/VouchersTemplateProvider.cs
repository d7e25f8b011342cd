/*
 * Supplies the voucher print template in the "Vouchers" group, keyed by TemplateProviders.Vouchers
 * and Apps.Vouchers, and derives from BaseManager. Both async methods resolve IVoucherManager from
 * DependencyConfig and call GetVouchersHtmlAsync with the request and the record Id. Both return
 * the same thing: the PrintHTML when the response carries a result, and otherwise the response's
 * Message.
 */
using System;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Providers.TemplateProviders
{
    public class VouchersTemplateProvider : BaseManager, ITemplateProvider
    {
        public string GroupName
        {
            get { return "Vouchers"; }
        }

        public string Notes
        {
            get { return "Vouchers Template"; }
        }

        public Package ProviderClass
        {
            get { return new Package(GetType().AssemblyQualifiedName); }
        }

        public string ViewName
        {
            get { return "Unibase_TemplateProviders"; }
        }

        public string RefColumn
        {
            get { return null; }
        }

        public UniqueKey SystemName
        {
            get { return Galmelio.Transact.TemplateProviders.Vouchers; }
        }

        public string TemplateProviderName
        {
            get { return "Vouchers Template"; }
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
            get { return Apps.Vouchers; }
        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            IVoucherManager iVoucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var templateText = await iVoucherManager.GetVouchersHtmlAsync(srequest, Id);
            // When Result is null, reading PrintHTML would throw, so the response's Message is
            // returned in its place. Callers therefore receive either markup or message text in
            // the same string and cannot tell them apart by type.
            if (templateText.Result != null)
                return templateText.Result.PrintHTML;

            return templateText.Message;
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            IVoucherManager iVoucherManager = DependencyConfig.Resolve<IVoucherManager>();
            var html = await iVoucherManager.GetVouchersHtmlAsync(srequest, Id);
            // Uses the same branch as GetHtmlAsync, so this also returns HTML or a message, never
            // PDF data.
            if (html.Result != null)
                return html.Result.PrintHTML;

            return html.Message;
        }
    }
}
