namespace Unibase.Platform.Navigation.Resources
{
    /// <summary>Stand-in (Unibase platform): the names of the widget layouts.</summary>
    public static class WidgetLayouts
    {
        public const string Details = "Details";
    }
}
