namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a request model that a form or action posts.</summary>
    public interface IRequest
    {
    }
}
