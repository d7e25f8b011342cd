namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): the older name of what a form action provider gets; it
    /// carries the same record id, posted form and documents.</summary>
    public class ProviderObject : FormActionProviderObject
    {
    }
}
