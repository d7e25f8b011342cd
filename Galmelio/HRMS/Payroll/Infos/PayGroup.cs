/*
 * Maps pay groups stored in public.galmeliopayroll_paygroup; each group has a name and may hold
 * employee and designation lists as text. GetQuery reads each group's columns, including
 * installedappid and versionguid, and GetDefaultSort lists the newest groups first.
 */
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Platform.Data;

namespace Galmelio.Hrms.Payroll.Infos
{
    public class PayGroup : BaseInfo, IInfo
    {

        #region Public Enums

        /// <summary>
        /// Only PayGroupId has an explicit number; the rest follow in order, so PayGroupName is 1,
        /// Employees is 2 and Designations is 3.
        /// </summary>
        public enum Property
        {
            PayGroupId = 0,
            PayGroupName,
            Employees,
            Designations,
        }

        #endregion Public Enums

        #region Public Properties

        public long PayGroupId { get; set; }

        /// <summary>
        /// Nullable, so a group may have no employee list; the text is kept as stored and is not
        /// parsed here.
        /// </summary>
        public string? Employees { get; set; }

        public string? Designations { get; set; }

        public string PayGroupName { get; set; }

        public string __TableName
        {
            get
            {
                return "public.galmeliopayroll_paygroup";
            }
        }
        public SortList GetDefaultSort()
        {
            var sortList = new SortList();
            sortList.Add(new Sort("createddate", Unibase.Data.Enums.SortOrder.DESC));
            return sortList;
        }

        public override Select GetQuery()
        {
            return new Select("public.galmeliopayroll_paygroup")
                  .Columns(new[] { "public.galmeliopayroll_paygroup.paygroupid",
                        "public.galmeliopayroll_paygroup.createddate",
                        "public.galmeliopayroll_paygroup.paygroupname",
                        "public.galmeliopayroll_paygroup.installedappid",
                        "public.galmeliopayroll_paygroup.versionguid",
                        "public.galmeliopayroll_paygroup.employees",
                        "public.galmeliopayroll_paygroup.designations" });
        }

        #endregion Public Properties
    }
}
