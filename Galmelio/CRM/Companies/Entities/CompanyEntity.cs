/*
 * Holds company data for the data layer. Fixed strings name its table and key column, and __Id
 * holds the key value. GetDefaultSort returns a fresh list that orders rows by company name rather
 * than by the key.
 */
using Unibase.Platform.Data;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;

namespace Galmelio.CRM.Companies.Entities
{
    /// <summary>
    /// Stored record for a company in the "galmeliocrm_companies" table, keyed by companyid.
    /// </summary>
    public class CompanyEntity : BaseEntity, IEntity<long>
    {
        #region Properties
        public long companyid { get; set; }
        public long seriesid { get; set; }
        public string companyname { get; set; }
        public string description { get; set; }
        public string code { get; set; }
        public string shortcode { get; set; }
        public bool enablefutureinvoice { get; set; }

        /// <summary>
        /// The enum has eleven names numbered 0 to 10. Four of them, createdby, imageurl, tenantid
        /// and statusid, have no property declared in this class.
        /// </summary>
        public enum Property
        {
            companyid = 0,
            seriesid = 1,
            companyname = 2,
            description = 3,
            code = 4,
            createdby = 5,
            shortcode = 6,
            imageurl = 7,
            tenantid = 8,
            statusid = 9,
            enablefutureinvoice = 10,
        }
        #endregion

        #region IEntity
        public string __TableName
        {
            get
            {
                return "galmeliocrm_companies";
            }
        }
        public string __PkColumn
        {
            get
            {
                return "companyid";
            }
        }
        /// <summary>
        /// Nothing in this class links __Id to companyid, so each must be set on its own.
        /// </summary>
        public long __Id
        {
            get; set;
        }
        #endregion

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            // This is the only sort key given, so the order of companies that share a name is left
            // to the data layer.
            sorts.Add(new Sort("companyname", SortOrder.Ascending));
            return sorts;
        }
    }
}
