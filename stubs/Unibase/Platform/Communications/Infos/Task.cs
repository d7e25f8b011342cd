using System;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Unibase.Platform.Communications.Infos
{
    /// <summary>Stand-in (Unibase platform): a workflow task (table unibasecommunications_tasks), linked to a record
    /// by RefGuid (its version guid) and RefId; RefStatusId is its stage's status.</summary>
    public class Task : BaseInfo, IInfo
    {
        public long TaskId { get; set; }
        public string Subject { get; set; }
        public long InstalledAppId { get; set; }
        public string RefId { get; set; }
        public string RefGuid { get; set; }
        public long StageId { get; set; }
        public int RefStatusId { get; set; }
        public DateTime? StartDate { get; set; }
        public long AssignedTo { get; set; }

        public new enum Property { TaskId, Subject, InstalledAppId, RefId, RefGuid, StageId, RefStatusId, StartDate, AssignedTo }

        public string __TableName => "unibasecommunications_tasks";
        public override string __PkColumn => "taskid";

        public SortList GetDefaultSort() => new SortList { new Sort("t.taskid") };

        public override Select GetQuery() => new Select("unibasecommunications_tasks t")
            .Columns("t.*", "coalesce(ss.refstatusid, 0) AS refstatusid")
            .LeftOuterJoin("unibase_stages s", Exp.EqColumns("s.stageid", "t.stageid"))
            .LeftOuterJoin("unibase_stagestatus ss", Exp.EqColumns("ss.stagestatusid", "s.stagestatusid"));
    }
}
