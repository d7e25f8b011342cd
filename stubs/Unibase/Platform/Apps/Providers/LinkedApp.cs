namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): an app linked to another app.</summary>
    public class LinkedApp
    {
    }
}
