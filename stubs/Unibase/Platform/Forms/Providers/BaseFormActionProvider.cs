using Unibase.Platform.Managers;

namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): base of the form action providers, with a manager's data access.</summary>
    public class BaseFormActionProvider : BaseManager
    {
    }
}
