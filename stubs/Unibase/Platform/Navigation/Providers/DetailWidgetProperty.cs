namespace Unibase.Platform.Navigation.Providers
{
    /// <summary>Stand-in (Unibase platform): a labelled value of a detail widget ({{column}} placeholders filled from the report row).</summary>
    public class DetailWidgetProperty
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public int PropertyIndex { get; set; }
        public string HyperLink { get; set; }
    }
}
