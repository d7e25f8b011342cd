namespace Unibase.Platform.Data
{
    /// <summary>Stand-in (Unibase platform): marks a request object (a form's data) that a manager saves.</summary>
    public interface IRequest
    {
    }
}
