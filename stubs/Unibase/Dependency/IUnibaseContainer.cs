namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): the container the parts register their types in.</summary>
    public interface IUnibaseContainer
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
    }
}
