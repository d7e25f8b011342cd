using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Templates.Infos
{
    /// <summary>Stand-in (Unibase platform): the template rule of an installed app for an object type
    /// and an additional id (table unibase_templatesettings).</summary>
    public class TemplateSetting : BaseInfo, IInfo
    {
        public long TemplateSettingId { get; set; }
        public long ObjectTypeId { get; set; }
        public long AdditionalId { get; set; }
        public long InstalledAppId { get; set; }
        public long TemplateId { get; set; }

        public string __TableName => "unibase_templatesettings";

        public SortList GetDefaultSort() => new SortList { new Sort("templatesettingid") };
    }
}
