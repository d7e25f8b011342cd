namespace Unibase.Core.Helpers.AutoComplete
{
    /// <summary>Stand-in (Unibase platform): one choice of an autocomplete list.</summary>
    public class Option
    {
        public Option(string label, string value, string id = null, object addlData = null)
        {
            Label = label;
            Value = value;
            Id = id;
            AddlData = addlData;
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public string Id { get; set; }
        public object AddlData { get; set; }
    }
}
