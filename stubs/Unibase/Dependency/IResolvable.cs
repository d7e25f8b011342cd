namespace Unibase.Dependency
{
    /// <summary>Stand-in (Unibase platform): marks a manager interface the container resolves.</summary>
    public interface IResolvable
    {
    }
}
