/*
 * Reads statutory payroll settings. GetQuery selects component settings from
 * galmeliopayroll_statutorycomponents (alias sc) and inner-joins galmeliopayroll_statutorytypes
 * (alias st), so each row carries its type's name and ids. GetDefaultSort returns rows oldest
 * first by created date. Some public properties have no selected column, so this query leaves them
 * at their default values.
 */
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform;



namespace Galmelio.Hrms.Payroll.Infos
{
    public class StatutoryComponents : BaseInfo, IInfo
    {
        #region Properties

        /// <summary>
        /// Names five properties. StatusId has no public property declared in this class, although
        /// GetQuery selects sc.statusid.
        /// </summary>
        public enum Property
        {
            StatutoryId,
            StatutoryTypeId,
            StatusId,
            SettingId,
            LedgerId
        }

        #endregion

        #region Public Properties       

        public bool IsEmployersedilContributioninCTC { get; set; }
        public long InstalledAppId { get; set; }
        public long LocationId { get; set; }
        public decimal EmployersContribution { get; set; }
        public decimal EmployeesContribution { get; set; }
        public bool IsConsiderAllApplicablEPFComponents { get; set; }
        public bool IsProrateRestrictedPFWage { get; set; }
        public bool IsOverridEpfContributionRateInCTC { get; set; }
        public bool IsAdminChargesCTC { get; set; }
        public bool IsIncludeEmployersContributionInCTC { get; set; }
        public int EmployeeContributionRatetypeId { get; set; }
        public int EmployerContributionRateTypeId { get; set; }
        public int DeductionCycleTypeId { get; set; }
        public string ComponentNo { get; set; }
        /// <summary>
        /// The join requires sc.settingid to equal st.statutoryid, so in every row from GetQuery
        /// this equals StatutoryId.
        /// </summary>
        public long SettingId { get; set; }
        public long StatutoryComponentId { get; set; }

         /// <summary>
         /// IsLabourStatus and LabourStatus are not among the selected columns, so GetQuery leaves
         /// them false and 0.
         /// </summary>
         public bool IsLabourStatus { get; set; }
         public int LabourStatus { get; set; }
        public string StatutoryType { get; set; }
        public long StatutoryId { get; set; }
        /// <summary>
        /// EmployeeShare, EmployerShare and TotalShare are not selected either, so after GetQuery
        /// they stay 0 unless other code sets them.
        /// </summary>
        public decimal EmployeeShare { get; set; }
        public decimal EmployerShare { get; set; }
        public decimal TotalShare { get; set; }
        public int StatutoryTypeId { get; set; }
        public long LedgerId { get; set; }
        #endregion

        #region IInfo Members

        /// <summary>
        /// Names only the component table, even though GetQuery also reads the statutory types
        /// table.
        /// </summary>
        public string __TableName
        {
            get { return "galmeliopayroll_statutorycomponents"; }
        }

        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            // Sorts on the created-date column, which GetQuery selects as sc.createddate.
            sort.Add(new Sort("Createddate", SortOrder.Asc));

            return sort;
        }

        #endregion

        #region BaseInfo Members

        public override Select GetQuery()
        {
            // Each sc entry is the lowercased name of a property above. For example,
            // sc.isoverridepfcontributionrateinctc matches IsOverridEpfContributionRateInCTC. The
            // st entries supply StatutoryType, StatutoryId and StatutoryTypeId.
            string[] statutoryComponentsQuery = new string[]
            {
                "st.statutorytype",
                "st.statutoryid",
                "st.statutorytypeid",
                "sc.statutorycomponentid",
                "sc.settingid",
                "sc.componentno",
                "sc.deductioncycletypeid",
                "sc.employercontributionratetypeid",
                "sc.employeecontributionratetypeid",
                "sc.isincludeemployerscontributioninctc",
                "sc.isadminchargesctc",
                "sc.isoverridepfcontributionrateinctc",
                "sc.isproraterestrictedpfwage",
                "sc.isconsiderallapplicablepfcomponents",
                "sc.employeescontribution",
                "sc.employerscontribution",
                "sc.locationid",
                "sc.isemployersedilcontributioninctc",
                "sc.installedappid",
                "sc.statusid",
                "sc.createddate",
                 "sc.ledgerid"
            };

            // Because this is an inner join, a component whose settingid matches no statutory type
            // row is left out of the results.
            return new Select("public.galmeliopayroll_statutorycomponents sc")
                    .Columns(statutoryComponentsQuery)
                    .InnerJoin("public.galmeliopayroll_statutorytypes st",
                    Exp.EqColumns("st.statutoryid", "sc.settingid"));
        }


        #endregion

    }

}
