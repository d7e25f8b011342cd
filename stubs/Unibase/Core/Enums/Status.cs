namespace Unibase.Core.Enums
{
    /// <summary>Stand-in (Unibase platform): whether a platform process succeeded.</summary>
    public enum Status
    {
        Success = 1,
        Error = 2
    }
}
