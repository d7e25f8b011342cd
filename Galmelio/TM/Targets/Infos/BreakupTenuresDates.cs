/*
 * Describes one row of galmeliotm_breakuptenuredates, a FromDate to Todate range for a breakup
 * tenure, together with its table name, a Property enum and a default sort by ascending
 * BreakupTenureDateId.
 */
using System;
using System.Web;
using Unibase.Platform.Data;
using CTMThemes = Galmelio.TM.Targets;
using System.Data.SqlTypes;
using UnibaseApps = Unibase.Platform.Apps;
using UnibaseCrmContact = Galmelio.CRM.Contacts;

namespace Galmelio.TM.Targets.Infos
{
    /// <summary>
    /// A dated period of a breakup tenure, tied to a target definition or a potential definition.
    /// It is stored in galmeliotm_breakuptenuredates.
    /// </summary>
    public class BreakupTenuresDates : BaseInfo, IInfo
    {
        //------- table props ----------

        public long BreakupTenureDateId { get; set; }
        public int BreakupTenureId { get; set; }
        public string BreakupTenureName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime Todate { get; set; }
        public long TargetDefinitionId { get; set; }
        public long PotentialDefinitionId { get; set; }
        public bool IsPortabilityData { get; set; }
        public string BreakupTenureDateName { get; set; }
        public string __TableName { get { return "galmeliotm_breakuptenuredates"; } }

        /// <summary>
        /// Only seven properties appear here; IsPortabilityData and BreakupTenureDateName have no
        /// entry.
        /// </summary>
        public enum Property
        {
            BreakupTenureDateId,
            BreakupTenureId,
            BreakupTenureName,
            FromDate,
            Todate,
            TargetDefinitionId,
            PotentialDefinitionId
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            // Ascending BreakupTenureDateId is also the order that ContactTarget.GetQuery counts
            // in. A tenure's TargetNo therefore equals its place in this listing once the rows are
            // limited to one target definition.
            sorts.Add(new Unibase.Data.Sorting.Sort("BreakupTenureDateId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }
}
