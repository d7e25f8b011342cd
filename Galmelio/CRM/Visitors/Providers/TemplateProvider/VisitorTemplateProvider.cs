/*
 * Plugs the visitor area into the template system. Fixed properties name its group, view, system
 * key and app key, and the provider class is built from this type's own assembly-qualified name.
 * Only GetHtmlAsync reads data: it gets the visitor manager from the dependency container and
 * returns a visitor's print HTML. The subject, body, sync HTML and PDF members return empty
 * strings or null.
 */
using System;
using Unibase.Platform.Managers;
using Unibase.Platform.Templates.Providers;
using System.Threading.Tasks;
using Unibase.Platform.Keys;
using Unibase.Platform.Data;
using Unibase.Dependency;
using Galmelio.CRM.Visitors.Managers;
using Unibase.Platform.Templates.Infos;

namespace Galmelio.CRM.Visitors.Providers.TemplateProvider
{
    public class VisitorTemplateProvider : BaseManager, ITemplateProvider
    {
        public string GroupName
        {
            get
            {
                return "Visitors";
            }
        }

        public string Notes
        {
            get
            {
                return "Visitors Template";
            }
        }

        public Package ProviderClass
        {
            // GetType() gives the runtime type, so a subclass would report its own name rather
            // than this class.
            get { return new Package(GetType().AssemblyQualifiedName); }
        }

        public string ViewName { get { return "Unibase_TemplateProviders"; } }
        public string RefColumn { get { return null; } }
        public UniqueKey SystemName { get { return TemplateProviders.Visitors; } }
        public string TemplateProviderName { get { return "Visitor Template"; } }

        public string GetSubject(SelectRequest request, string RefId, string SqlWhere)
        {
            return String.Empty;
        }

        public string GetBody(SelectRequest request, string RefId, string SqlWhere)
        {
            return String.Empty;
        }

        public UniqueKey AppProviderUniqueName
        {
            get { return Apps.Visitors; }
        }

        public async Task<string> GetHtmlAsync(SelectRequest srequest, long TemplateId, bool IsExcise, long visitorid)
        {
            // This resolves on every call and depends on the IVisitorManager registration in
            // VisitorsDependencyProvider; TemplateId and IsExcise are not used here.
            IVisitorManager template = DependencyConfig.Resolve<IVisitorManager>();
            var rtext = await template.GetVisitorshtmlAsync(srequest, visitorid);
            // If no result comes back, the manager's message is returned as the string instead, so
            // callers get text either way.
            if (rtext.Result != null)
            {
                return rtext.Result.PrintHTML;
            }
            return rtext.Message;
        }

        public string GetHtml(SelectRequest srequest, long TemplateId, bool IsExcise, long Id)
        {
            return null;
        }

        public string GenerateTemplatePdf(SelectRequest srequest, long TemplateId, long Id)
        {
            return null;
        }

        public Task<string> GenerateTemplatePdfAsync(SelectRequest srequest, long TemplateId, long Id)
        {
            // A completed task holding null matches the sync GenerateTemplatePdf.
            return Task.FromResult<string>(null);
        }

    }
}
