namespace Unibase.Platform.Analytics.Requests
{
    /// <summary>Stand-in (Unibase platform): a row template of a report (header and row html).</summary>
    public class TemplateView
    {
        public string TemplateName { get; set; }
        public string HeaderText { get; set; }
        public string TemplateText { get; set; }
    }
}
