/*
 * Carries one expense line together with values borrowed from its claim and from the ledger and
 * branch its category is booked to. GetQuery builds one select that walks from the item to its
 * claim, then its category, the category's ledger setting, and that setting's ledger, branch and
 * branch contact address. Mileage, amount and document fields come from the item row, while
 * customer, submitter and line of business come from the claim. GetDefaultSort orders results by
 * item id.
 */
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using System;

namespace Galmelio.Transact.Expenses.Infos
{
    /// <summary>
    /// Read model for an expense line joined with its claim, category, ledger setting, ledger,
    /// branch and branch address.
    /// </summary>
    public class ExpenseItem : BaseInfo, IInfo
    {
        public long ExpenseItemId { get; set; }
        /// <summary>
        /// Links the item to its claim; GetQuery joins galmelioexpense_expenses on this id, so an
        /// item whose claim row does not exist is not returned.
        /// </summary>
        public long ExpenseId { get; set; }
        /// <summary>
        /// The category decides the ledger and branch. The ledger setting is matched on this id
        /// alone, so a category with two ledger settings yields two rows for the same item, one per
        /// setting.
        /// </summary>
        public long ExpenseCategoryId { get; set; }
        public DateTime FromDate { get; set; }
        public bool ExpenseTypeId { get; set; }
        public decimal MileageRate { get; set; }
        public long MileageTypeId { get; set; }
        public long VehicleTypeId { get; set; }
        public int StartReading { get; set; }
        public int EndReading { get; set; }
        /// <summary>
        /// Read as stored from the item row; nothing here derives it from StartReading and
        /// EndReading or multiplies it by MileageRate.
        /// </summary>
        public decimal Mileage { get; set; }
        public decimal ExpAmount { get; set; }
        public string GstNo { get; set; }
        public long DocumentId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentName { get; set; }
        /// <summary>
        /// Lob, SubmitTo, CustomerId, EmployeesId and Description come from the claim row, so every
        /// item of one claim carries the same values for them.
        /// </summary>
        public long Lob { get; set; }
        public long SubmitTo { get; set; }
        public long CustomerId { get; set; }
        public string EmployeesId { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Taken from the ledger setting of the item's category, not from the item itself.
        /// </summary>
        public long LedgerId { get; set; }
        /// <summary>
        /// Both galmelioexpense_expledgersettings.branchid and galmeliocrm_branches.branchid are
        /// selected, and the branch join requires them to be equal, so either one yields the same
        /// value.
        /// </summary>
        public long BranchId { get; set; }
        /// <summary>
        /// Filled from the contact address aliasname, renamed branchname in GetQuery.
        /// </summary>
        public string BranchName { get; set; }
        public string LedgerName { get; set; }
        public long ExpLedgerSettingId { get; set; }
        /// <summary>
        /// ApprovalDate, ApprovalBy, ClaimAmount, BalanceAmount, Reason, CheckExpenseItem and
        /// ErrorMessage have no column in GetQuery. A row it loads holds their defaults unless
        /// other code sets them.
        /// </summary>
        public DateTime ApprovalDate { get; set; }
        public string ApprovalBy { get; set; }
        public decimal ClaimAmount { get; set; }
        public decimal ReconciliationAmount { get; set; }
        public decimal BalanceAmount { get; set; }
        public string Description { get; set; }
        public string Reason { get; set; }
        public bool CheckExpenseItem { get; set; }
        public long InstalledAppId { get; set; }
        public string ErrorMessage { get; set; }
        public string Files { get; set; }
        public string Deviation { get; set; }
        public string __TableName
        {
            get
            {
                // Mixed case differs from the lower-case name used in GetQuery; both point at the
                // same table only if the database treats names case-insensitively.
                return "GalmelioExpense_ExpenseItems";
            }
        }
        /// <summary>
        /// Builds a new Select per call, rooted at the item table, with the joins chained so that
        /// each one keys on a table joined before it. The ledger and branch joins both read from
        /// the ledger setting, which is reached only through the category.
        /// </summary>
        public override Select GetQuery()
        {
            // Several selected columns (code, seriesid, stageid, versionguid, todate, expensename,
            // contactaddressid) have no matching property, and the item and claim both expose a
            // fromdate column.
            string[] Query = new string[] {"galmelioexpense_expenseitems.expenseitemid", "galmelioexpense_expenseitems.expensecategoryid", "galmelioexpense_expenseitems.expenseid", "galmelioexpense_expenseitems.startreading", "galmelioexpense_expenseitems.endreading", "galmelioexpense_expenseitems.fromdate", "galmelioexpense_expenseitems.expamount", "galmelioexpense_expenseitems.vehicletypeid", "galmelioexpense_expenseitems.gstno", "galmelioexpense_expenseitems.mileagetypeid", "galmelioexpense_expenseitems.mileagerate","galmelioexpense_expenseitems.expensetypeid", "galmelioexpense_expenseitems.mileage","galmelioexpense_expenseitems.documentid", "galmelioexpense_expenseitems.documenttypeid", "galmelioexpense_expenseitems.documentname", "galmelioexpense_expenses.code", "galmelioexpense_expenses.seriesid", "galmelioexpense_expenses.expensename", "galmelioexpense_expenses.customerid", "galmelioexpense_expenses.submitto", "galmelioexpense_expenses.fromdate", "galmelioexpense_expenses.todate", "galmelioexpense_expenses.employeesid", "galmelioexpense_expenses.description", "galmelioexpense_expenses.lob", "galmelioexpense_expenses.versionguid", "galmelioexpense_expenses.installedappid", "galmelioexpense_expenses.stageid", "galmelioexpense_expensecategories.categoryname", "galmelioexpense_expledgersettings.expledgersettingid", "galmelioexpense_expledgersettings.branchid", "galmeliotransact_ledgers.ledgername", "galmeliotransact_ledgers.ledgerid", "galmeliocrm_contactaddress.aliasname as branchname", "galmeliocrm_branches.branchid", "galmeliocrm_contactaddress.contactaddressid", "galmelioexpense_expenseitems.files", "galmelioexpense_expenseitems.deviation", "galmelioexpense_expenseitems.reconciliationamount" };
            // Every join is inner, so an item is dropped whenever its category lacks a ledger
            // setting, or the ledger or branch is missing.
            return new Select("galmelioexpense_expenseitems").Columns(Query).InnerJoin("galmelioexpense_expenses",Exp.EqColumns("galmelioexpense_expenseitems.expenseid", "galmelioexpense_expenses.expenseid")).InnerJoin("galmelioexpense_expensecategories", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expenseitems.expensecategoryid")).InnerJoin("galmelioexpense_expledgersettings", Exp.EqColumns("galmelioexpense_expensecategories.expensecategoryid", "galmelioexpense_expledgersettings.expensecategoryid")).InnerJoin("galmeliotransact_ledgers", Exp.EqColumns("galmeliotransact_ledgers.ledgerid", "galmelioexpense_expledgersettings.ledgerid")).InnerJoin("galmeliocrm_branches", Exp.EqColumns("galmeliocrm_branches.branchid", "galmelioexpense_expledgersettings.branchid")).InnerJoin("galmeliocrm_contactaddress", Exp.EqColumns("galmeliocrm_contactaddress.contactaddressid", "galmeliocrm_branches.branchid"));
        }
        public SortList GetDefaultSort()
        {
            // A new list is made per call, so a caller that adds or changes sorts does not affect
            // later callers.
            SortList Sorts = new SortList();
            // Ascending by item id keeps lines in entry order within a claim.
            Sorts.Add(new Sort("ExpenseItemId", Unibase.Data.Enums.SortOrder.Ascending));
            return Sorts;
        }
        public enum Property
        {
            /// <summary>
            /// Includes names such as StatusId and VersionGuid that are not properties of this
            /// class.
            /// </summary>
            ExpenseItemId, ExpenseId, ExpenseCategoryId, FromDate, ExpenseTypeId, MileageRate, MileageTypeId, VehicleTypeId, StartReading, EndReading, Mileage, ExpAmount, GstNo, StatusId, InstalledAppId, DocumentId, DocumentTypeId, DocumentName, VersionGuid, CategoryName, SubmitTo, CustomerId, EmployeesId, Lob, LedgerId, BranchId, ExpLedgerSettingId, LedgerName, BranchName, ClaimAmount, BalanceAmount, ApprovalDate, ApprovalBy, Description, CheckExpenseItem, ErrorMessage, ReconciliationAmount, Deviation, Files, Reason
        }
    }
}
