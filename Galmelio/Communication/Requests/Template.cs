/*
 * Request describing a template: its provider, tenant and branch, its text or file content, image
 * URL, apply type, data list, series and installed app, and the copy items it holds.
 */
using System.Collections.Generic;

using Unibase.Platform.Data;
namespace Galmelio.Communication.Requests
{
    public class Template : BaseRequest
    {
        public long TemplateId { get; set; }
        public long TemplateProviderId { get; set; }
        public string TemplateName { get; set; }
        public long TenantId { get; set; }
        public long BranchId { get; set; }
        public bool IsSystemDefined { get; set; }
        public string RefGuid { get; set; }
        public long InstalledAppId { get; set; }
        public string TemplateText { get; set; }
        public string TemplateImageUrl { get; set; }
        public int TemplateApplyType { get; set; }
        /// <summary>
        /// Holds info objects from the Infos namespace, not CopyItem requests from this namespace,
        /// and stays null unless set.
        /// </summary>
        public List<Galmelio.Communication.Infos.CopyItem> CopyItems { get; set; }
        public long DataListId { get; set; }
        public string TemplateFileName { get; set; }
        public long SeriesId { get; set; }
    }
}
