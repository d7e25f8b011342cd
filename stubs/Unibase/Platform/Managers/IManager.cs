namespace Unibase.Platform.Managers
{
    /// <summary>Stand-in (Unibase platform): marks a class whose [ActionMethod] and [SelectMethod]
    /// methods the host serves.</summary>
    public interface IManager
    {
    }
}
