namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): run once at the host's start to hook platform events.</summary>
    public interface IStartupProvider
    {
        void Initialize();
    }
}
