namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a request model that a form or method takes.</summary>
    public interface IRequest
    {
    }
}
