namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): the platform's reflection helper (its callers use no member yet).</summary>
    public interface IReflectionHelper
    {
    }
}
