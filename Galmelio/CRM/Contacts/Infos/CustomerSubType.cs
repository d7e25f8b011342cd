/*
 * Pairs each customer type with one of its subtypes, so every row of GetQuery carries both the
 * type's and the subtype's id and name. Rows are ordered by CustomerTypeId through GetDefaultSort.
 * The inner join means a type appears once per subtype and not at all when it has no subtypes.
 */
namespace Galmelio.CRM.Contacts.Infos
{
    using System.Data.Common;

    using Unibase.Data.Expressions;
    using Unibase.Data.Sorting;
    using Unibase.Data.Sql;

    using Unibase.Platform.Common;
    using Unibase.Platform.Data;
    using Unibase.Platform;

    using Unibase.Data;

    public class CustomerSubType : BaseInfo, IInfo
    {
        public long CustomerTypeId { get; set; }
        public string CustomerTypeName { get; set; }
        public long CustomerSubTypeId { get; set; }
        public string CustomerSubTypeName { get; set; }

        public string __TableName
        {
            get
            {
                return "galmeliocrm_customertypes";
            }
        }

        public SortList GetDefaultSort()
        {
            SortList sorts = new SortList();
            sorts.Add(new Sort("CustomerTypeId"));
            return sorts;
        }

        /// <summary>
        /// Example: type 1 with subtypes 5 and 6 yields two rows, both with CustomerTypeId 1 and
        /// the same CustomerTypeName, and with subtype ids 5 and 6. A type with no subtypes yields
        /// no row.
        /// </summary>
        public override Select GetQuery()
        {
            string[] columns = {"galmeliocrm_customertypes.customertypeid","galmeliocrm_customertypes.customertypename","galmeliocrm_customersubtypes.customersubtypeid","galmeliocrm_customersubtypes.customersubtypename" };
            Select query = new Select("galmeliocrm_customertypes")
                .Columns(columns)

                .InnerJoin("galmeliocrm_customersubtypes", Exp.EqColumns("galmeliocrm_customersubtypes.customertypeid", "galmeliocrm_customertypes.customertypeid"));
            return query;
        }

        public enum Property
        {
            CustomerTypeId,
            CustomerTypeName,
            CustomerSubTypeId,
            CustomerSubTypeName,
        }
    }
}
