using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The platform's stage and app managers for a request.
    /// </summary>
    public static class AppLoader
    {
        public static IStageManager StageManager(BaseRequest request) => DependencyConfig.Resolve<IStageManager>();

        public static IAppManager AppManager(BaseRequest request) => DependencyConfig.Resolve<IAppManager>();
    }
}
