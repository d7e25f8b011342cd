/*
 * Request describing a template provider by id: a provider class string, system, provider, group
 * and view names, notes, a status code, two separate series ids and an installed app id.
 */
using Unibase.Platform.Data;

namespace Galmelio.Communication.Requests
{
    public class TemplateProvider : BaseRequest
    {
        public long TemplateProviderId { get; set; }
        public string ProviderClass { get; set; }
        public string Notes { get; set; }
        public string SystemName { get; set; }
        public string TemplateProviderName { get; set; }
        public int StatusId { get; set; }
        public long SeriesId { get; set; }
        public long codeseriesId { get; set; }
        public long InstalledAppId { get; set; }
        public string GroupName { get; set; }
        public string ViewName { get; set; }
    }
}
