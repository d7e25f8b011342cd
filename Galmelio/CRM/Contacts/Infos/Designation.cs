/*
 * Holds one designation row (id, status, name) from galmeliocrm_designations, with lower-case
 * property names that match its columns and rows ordered by designation name.
 */
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.CRM.Contacts.Infos
{
    public class Designation : BaseInfo, IInfo
    {
        public long designationid { get; set; }
        public int statusid { get; set; }
        public string designationname { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliocrm_designations";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("designationname"));
            return sorts;
        }

        public enum Property
        {
         designationid,
         statusid,
         designationname
        }
    }
}
