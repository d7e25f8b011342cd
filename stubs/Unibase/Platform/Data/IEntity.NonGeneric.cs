namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a written row without naming its key type.</summary>
    public interface IEntity
    {
    }
}
