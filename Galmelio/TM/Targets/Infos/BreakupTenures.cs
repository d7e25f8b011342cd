/*
 * Describes one row of galmeliotm_breakuptenures for the platform data layer: the table name, a
 * Property enum naming its two columns, and a default sort that lists rows by ascending
 * BreakupTenureId.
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
    /// A breakup tenure stored in galmeliotm_breakuptenures, with only an id and a name.
    /// </summary>
    public class BreakupTenures : BaseInfo, IInfo
    {
        //------- table props ----------

        public long BreakupTenureId { get; set; }
        public string BreakupTenureName { get; set; }
    
        public string __TableName { get { return "galmeliotm_breakuptenures"; } }

        public enum Property
        {
            BreakupTenureId,
            BreakupTenureName,
           
        }

        public Unibase.Data.Sorting.SortList GetDefaultSort()
        {
            Unibase.Data.Sorting.SortList sorts = new Unibase.Data.Sorting.SortList();
            // The sort names its column by the string "BreakupTenureId", so renaming the property
            // does not change the sort.
            sorts.Add(new Unibase.Data.Sorting.Sort("BreakupTenureId", Unibase.Data.Enums.SortOrder.Ascending));
            return sorts;
        }
    }   
}
