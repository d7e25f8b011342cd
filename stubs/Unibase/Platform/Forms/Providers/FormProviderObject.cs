namespace Unibase.Platform.Forms.Providers
{
    /// <summary>Stand-in (Unibase platform): another older name of what a form action provider gets
    /// (the record's id, the posted form and its documents).</summary>
    public class FormProviderObject : FormActionProviderObject
    {
    }
}
