namespace Unibase.Platform.Themes.Requests
{
    /// <summary>Stand-in (Unibase platform): the parameters a list widget posts (its dates, widget and title).</summary>
    public class ListWidget
    {
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public long WidgetId { get; set; }
        public string Title { get; set; }
    }
}
