/*
 * Maps a named holiday span from galmeliohrms_holidayrequests, given by FromDate and ToDate.
 * Holiday rows point back to it through HolidayRequestId. GetDefaultSort puts the highest
 * holidayrequestid first.
 */
using System;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.HRMS.Infos
{
    public class HolidayRequest : BaseInfo, IInfo
    {
        #region IInfo Members

        public enum property
        {
            HolidayRequestId,
            FromDate,
            ToDate,
            HolidayName
        }

        #endregion

        public long HolidayRequestId { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string HolidayName { get; set; }
        public string __TableName { get { return "galmeliohrms_holidayrequests"; } }

        public override Select GetQuery()
        {
            // Unlike Holiday's date, fromdate and todate are selected without date(), so any time
            // part stored with them is kept.
            return new Select("galmeliohrms_holidayrequests").Columns(
            "galmeliohrms_holidayrequests.holidayrequestid",
            "galmeliohrms_holidayrequests.fromdate",
            "galmeliohrms_holidayrequests.todate",
            "galmeliohrms_holidayrequests.holidayname");
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("holidayrequestid", SortOrder.Descending));
            return sorts;
        }
    }
}
