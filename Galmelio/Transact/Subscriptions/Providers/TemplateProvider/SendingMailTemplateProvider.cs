/*
 * Implements the platform's template-provider contract for a subscriptions mail template. It
 * exposes fixed metadata and the content methods that the template framework calls. Each content
 * method returns a fixed value: subject, body, synchronous HTML and the PDF path are empty
 * strings, and both async variants complete with null. The synchronous HTML and PDF methods
 * resolve an ISubscriptionManager through DependencyConfig before returning.
 */
using Galmelio.Transact.Modules.Subscriptions.Managers.Interfaces;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Templates.Providers;

namespace Galmelio.Transact.Subscriptions.Providers.TemplateProvider
{
    public class SendingMailTemplateProvider : ITemplateProvider
    {
        public string GroupName { get { return "Subscriptions"; } }

        public string Notes { get { return "Subscriptions Mail Template"; } }

        /// <summary>
        /// Built from the runtime type's assembly-qualified name, so a subclass would report its
        /// own type rather than this one.
        /// </summary>
        public Package ProviderClass => new Package(this.GetType().AssemblyQualifiedName);

        public string ViewName { get { return ""; } }

        public string RefColumn { get { return null; } }

        /// <summary>
        /// The provider is keyed by the SalesOpportunity entries, not by a subscriptions-specific
        /// key, as is AppProviderUniqueName below.
        /// </summary>
        public UniqueKey SystemName { get { return TemplateProviders.SalesOpportunity; } }

        public string TemplateProviderName { get { return "Subscribed User Mail Template"; } }

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return string.Empty;
        }

        public UniqueKey AppProviderUniqueName { get { return Apps.SalesOpportunity; } }

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            try
            {
                string html = "";
                ISubscriptionManager sm = DependencyConfig.Resolve<ISubscriptionManager>();

                return html;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            string Path = "";
            ISubscriptionManager sm = DependencyConfig.Resolve<ISubscriptionManager>();

            return Path;

        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return null;
        }

        public async Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            // Task.Delay(0) returns an already-completed task, so the method finishes
            // synchronously.
            await Task.Delay(0);
            return null;
        }


    }
}
