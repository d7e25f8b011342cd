using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): a template of a template provider (table unibase_templates).</summary>
    public class Template : BaseInfo, IInfo
    {
        public long TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string ProviderName { get; set; }
        public string TemplateText { get; set; }
        public string TemplateImageUrl { get; set; }
        public long TemplateProviderId { get; set; }
        public string TemplateProviderName { get; set; }
        public long InstalledAppId { get; set; }
        public string templateheader { get; set; }
        public string templatefooter { get; set; }

        public string __TableName => "unibase_templates";

        public SortList GetDefaultSort() => new SortList { new Sort("templateid") };
    }
}
