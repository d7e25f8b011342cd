/*
 * Request describing a named copy item linked to a template by TemplateId, with an integer
 * ItemIndex.
 */
using Unibase.Platform.Data;

namespace Galmelio.Communication.Requests
{
    public class CopyItem : BaseRequest
    {
        public long CopyItemId { get; set; }
        public long TemplateId { get; set; }
        public string CopyItemName { get; set; }
        public int ItemIndex { get; set; }
    }
}
