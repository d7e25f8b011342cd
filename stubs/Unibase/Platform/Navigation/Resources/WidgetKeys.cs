namespace Unibase.Platform.Navigation.Resources
{
    /// <summary>Stand-in (Unibase platform): the names of the widget designs.</summary>
    public static class WidgetKeys
    {
        public const string Details_DoubleColumn = "Details_DoubleColumn";
    }
}
