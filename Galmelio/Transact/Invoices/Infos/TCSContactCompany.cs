/*
 * Links a TCS contact to a company by their ids, with rows ordered by the link's own id.
 */
using Unibase.Data;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Infos
{
    public class TCSContactCompany : BaseInfo, IInfo
    {
        public enum Property
        {
            TCSContactCompanyId,
            TCSContactId,
            CompanyId,
        }

        public long TCSContactCompanyId { get; set; }
        public long TCSContactId { get; set; }
        public long CompanyId { get; set; }
        /// <summary>
        /// Returns the table name as a fixed string through an expression-bodied getter.
        /// </summary>
        public string __TableName => "GalmelioTransact_TCSContactCompanies";

        public SortList GetDefaultSort()
        {
            return new SortList { new Sort("TCSContactCompanyId", Unibase.Data.Enums.SortOrder.Asc) };
        }
    }
}
