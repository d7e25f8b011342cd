using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Series.Managers;

namespace Galmelio.CRM.Loaders
{
    /// <summary>
    /// The platform's series (numbering) manager for a request.
    /// </summary>
    public static class SeriesLoader
    {
        public static ISeriesManager SeriesManager(BaseRequest request) => DependencyConfig.Resolve<ISeriesManager>();
    }
}
