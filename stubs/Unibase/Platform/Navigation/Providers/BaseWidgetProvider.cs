namespace Unibase.Platform.Navigation.Providers
{
    /// <summary>Stand-in (Unibase platform): base class of a widget provider.</summary>
    public abstract class BaseWidgetProvider
    {
    }
}
