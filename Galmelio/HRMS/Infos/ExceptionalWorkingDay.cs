/*
 * Maps rows of galmeliohrms_exceptionworkingdays. Each row has a Date, a short Applicable code, a
 * StageId, and Shifts and Branches held as single strings rather than id lists. GetDefaultSort
 * lists the highest exceptionworkingdayid first.
 */
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using System;

namespace Galmelio.HRMS.Infos
{
    public class ExceptionalWorkingDay : BaseInfo, IInfo
    {
        #region IInfo Members

        public enum property
        {
            ExceptionWorkingDayId,
            Date,
            VersionguId,
            Applicable,
            Shifts,
            Branches
        }

        #endregion

        public long ExceptionWorkingDayId { get; set; }
        public DateTime Date { get; set; }
        public short Applicable { get; set; }
        public string Shifts { get; set; }
        public string Branches { get; set; }
        public long StageId { get; set; }
        public string __TableName { get { return "galmeliohrms_exceptionworkingdays"; } }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("exceptionworkingdayid", SortOrder.Descending));
            return sorts;
        }
    }
}
