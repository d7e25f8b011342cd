using Unibase.Platform.Keys;

namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): a provider that offers app configurations under its key.</summary>
    public interface IAppConfiguration
    {
        UniqueKey UniqueKey { get; }
    }
}
