/*
 * Describes a pay run record and builds the query that reads it. The query joins the run's stage
 * and that stage's status, so each row also carries a stage name and a reference status id.
 * GetQuery selects the run columns from public.galmeliopayroll_payrun, GetDefaultSort puts the
 * newest runs first, and __TableName names the table the record belongs to.
 */
namespace Galmelio.Hrms.Payroll.Infos
{
    using System;
    using Unibase.Data.Enums;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;
    using Unibase.Data.Expressions;
    using Unibase.Platform.Data;

    public class PayRun : BaseInfo, IInfo
    {
        public long PayRunId { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime ToDate { get; set; }
        public string PayrunName { get; set; }
        public long InstalledappId { get; set; }
        public long StageId { get; set; }
        public int PayRunTypeId { get; set; }
        /// <summary>
        /// Filled from unibase_stagestatus.refstatusid through the two joins in GetQuery, not from
        /// a column of the pay run table.
        /// </summary>
        public int RefStatusId { get; set; }
        public long PayGroupId { get; set; }
        public long SeriesId{ get; set; }
        public string __TableName
        {
            get
            {
                return "public.galmeliopayroll_payrun";
            }
        }

        /// <summary>
        /// Orders by createddate descending, so the most recently created run comes first.
        /// </summary>
        public SortList GetDefaultSort()
        {
            var sortlist = new SortList();
            sortlist.Add(new Sort("createddate", SortOrder.Descending));
            return sortlist;
        }

        public override Select GetQuery()
        {
               // Both joins are inner. A run is left out of the results when its stageid has no
               // stage row, or when its stage's stagestatusid has no status row.
               return new Select("public.galmeliopayroll_payrun")
                .Columns(new string[]
                {
                    "public.galmeliopayroll_payrun.payrunid",
                    "public.galmeliopayroll_payrun.paygroupid",
					"public.galmeliopayroll_payrun.fromdate",
					"public.galmeliopayroll_payrun.todate",
                    "public.galmeliopayroll_payrun.createddate",
                    "public.galmeliopayroll_payrun.payrunname",
                    "public.galmeliopayroll_payrun.installedappid",
                    "public.galmeliopayroll_payrun.versionguid",
                    "public.galmeliopayroll_payrun.stageid",
                    "public.galmeliopayroll_payrun.payruntypeid",
                    "public.unibase_stages.stagename",
                    "public.unibase_stagestatus.refstatusid",
                    "public.galmeliopayroll_payrun.seriesid"
                })
                .InnerJoin("public.unibase_stages", Exp.EqColumns("public.unibase_stages.stageid", "galmeliopayroll_payrun.stageid"))
                .InnerJoin("public.unibase_stagestatus", Exp.EqColumns("public.unibase_stages.stagestatusid", "public.unibase_stagestatus.stagestatusid"));
        }           

        public enum Property
        {
            PayRunId,
            FromDate,
            ToDate,
            PayRunTypeId,
            RefStatusId,
            PayGroupId
        }
    }
}
