/*
 * Request object holding a checklist entry's id, owning task id, notes, ordering index and boolean
 * status.
 */
namespace Galmelio.PM.Requests
{
    using Unibase.Platform.Data;

    public class CheckList : BaseRequest
    {
        public long CheckListId { get; set; }
        public long TaskId { get; set; }
        public string Notes { get; set; }
        public long CheckListIndex { get; set; }
        public bool CheckListStatus { get; set; }
    }
}
