using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Unibase.Platform.Forms.Infos
{
    /// <summary>Stand-in (Unibase platform): a form action (table unibase_formactions): its name and the
    /// class of the provider that runs it.</summary>
    public class FormAction : BaseInfo, IInfo
    {
        public long FormActionId { get; set; }
        public string FormActionName { get; set; }
        public string ControllerClass { get; set; }

        public new enum Property { FormActionId, FormActionName, ControllerClass }

        public string __TableName => "unibase_formactions";

        public SortList GetDefaultSort() => new SortList { new Sort("formactionid") };
    }
}
