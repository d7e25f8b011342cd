/*
 * Carries a designation's id, status and name, in lower-case property names.
 */
using Unibase.Platform.Data;

namespace Galmelio.CRM.Requests.designations
{
    public class Designation : BaseRequest
    {
        public long designationid { get; set; }
        public int statusid { get; set; }
        public string designationname { get; set; }
    }
}
