namespace Unibase.Core.Helpers.AutoComplete
{
    /// <summary>Stand-in (Unibase platform): the id and the text of one autocomplete row.</summary>
    public class AutoCompleteProperty
    {
        public string AutoCompleteIdColumn { get; set; }
        public string AutoCompleteTextColumn { get; set; }
    }
}
