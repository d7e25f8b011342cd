using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Templates.Managers;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The platform's template manager for a request.
    /// </summary>
    public static class TemplateLoader
    {
        public static ITemplateManager Manager(BaseRequest request) => DependencyConfig.Resolve<ITemplateManager>();
    }
}
