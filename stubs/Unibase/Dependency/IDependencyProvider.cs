namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): a part registers its managers in the container.</summary>
    public interface IDependencyProvider
    {
        void BuildContainer(IUnibaseContainer container);
    }
}
