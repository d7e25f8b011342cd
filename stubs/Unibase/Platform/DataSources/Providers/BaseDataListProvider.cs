using Unibase.Platform.DataSources.Enums;

namespace Unibase.Platform.DataSources.Providers
{
    /// <summary>Stand-in (Unibase platform): base class of a data list provider; the connection its query runs on.</summary>
    public abstract class BaseDataListProvider
    {
        public virtual DataProvider DataSource { get { return DataProvider.PlatformConnectionString; } }
    }
}
