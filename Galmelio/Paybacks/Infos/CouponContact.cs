/*
 * Describes a row of an organisation and contact lookup with no query override, so reading relies
 * on the base class's GetQuery. The default sort and the extra user column both key on
 * OrganizationId.
 */
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Platform.Data;

namespace Galmelio.Paybacks.Infos
{
    /// <summary>
    /// Organisation and contact lookup read from an autocomplete view.
    /// </summary>
    public class CouponContact : BaseInfo, IInfo
    {
        public long OrganizationId { get; set; }
        public long OrgContactId { get; set; }
        public long CompanyId { get; set; }
        public int OrgStatusId { get; set; }
        public int OrganizationStatusId { get; set; }
        public string OrganizationName { get; set; }
        public string ContactName { get; set; }
        public string OrgContactName { get; set; }
        public string __TableName => "vw_galmeliopaybacks_organizationautocompleteinfo";

        public SortList GetDefaultSort()
        {
            SortList sl = new SortList();
            // Sorts by organisation id, newest first.
            sl.Add(new Sort("OrganizationId", SortOrder.Descending));
            return sl;
        }

        public override List<UserColumn> GetUserColumns()
        {
            // Starts from the base class's default column list, so the added entry comes after
            // every default one.
            List<UserColumn> userColumns = base.GetDefautUserColumns();
            // Adds OrganizationId to the base columns, marked as not an employee column.
            userColumns.Add(new UserColumn() { ColumnName = "OrganizationId", IsEmployee = false });
            return userColumns;
        }

        public enum Property
        {
            OrganizationId,
            OrganizationName,
            ContactName,
            OrgContactId,
            OrgStatusId,
            /// <summary>
            /// OrganizationGroupId has no property on this class.
            /// </summary>
            OrganizationGroupId,
            OrganizationStatusId,
            OrgContactName,
            CompanyId,
        }
    }
}
