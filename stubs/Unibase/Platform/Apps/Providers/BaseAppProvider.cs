namespace Unibase.Platform.Apps.Providers
{
    /// <summary>Stand-in (Unibase platform): base class of an app provider (the app's name, permissions, settings and widgets).</summary>
    public abstract class BaseAppProvider
    {
    }
}
