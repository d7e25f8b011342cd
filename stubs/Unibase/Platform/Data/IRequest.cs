namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): a request object that a form saves.</summary>
    public interface IRequest
    {
    }
}
