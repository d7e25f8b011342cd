using Unibase.Platform.Data;

namespace Unibase.Platform.Storage
{
    /// <summary>Stand-in (Unibase platform): the older form's action on a record: the record's values as the
    /// form model (Model, an ExpandoObject's dynamic view the action changes in place) and the request it
    /// runs in (its identity and database session).</summary>
    public class RecordActionEx
    {
        public dynamic Model { get; set; }
        public BaseRequest Request { get; set; }
    }
}
