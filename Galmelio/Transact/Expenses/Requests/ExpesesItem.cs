/*
 * Defines request payloads for the expense module. ExpenseItem carries one expense line together
 * with header-level data such as employee, ledger, branch, stage and status. Tires carries one
 * designation's limits for a tire and expense category. Both derive from BaseRequest and hold data
 * only. This Tires shares its name with the container in Galmelio.Transact.Expenses.Infos, so code
 * that imports both namespaces must qualify it.
 */
using System;


using Unibase.Data.Sql;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Expenses.Requests
{
    /// <summary>
    /// Combines the fields of ExpenseItemEntity with expense header and workflow values;
    /// StartReading and EndReading are int here, while the entity stores them as long.
    /// </summary>
    public class ExpenseItem : BaseRequest
    {
        public long ExpenseItemId { get; set; }
        public long CreatedBy { get; set; }
        public bool IsPartial { get; set; }
        public long ExpenseId { get; set; }
        public long ExpenseCategoryId { get; set; }
        public DateTime FromDate { get; set; }
        public bool ExpenseTypeId { get; set; }
        public decimal MileageRate { get; set; }
        public long MileageTypeId { get; set; }
        public long VehicleTypeId { get; set; }
        public int StartReading { get; set; }
        public int EndReading { get; set; }
        public decimal Mileage { get; set; }
        public decimal ExpAmount { get; set; }
        public decimal ClaimAmount { get; set; }
        public string GstNo { get; set; }
        public string VersionGuid { get; set; }
        public long DocumentId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentName { get; set; }
        public long Lob { get; set; }
        public long SubmitTo { get; set; }
        public long CustomerId { get; set; }
        public string EmployeesId { get; set; }
        public string CategoryName { get; set; }
        public long LedgerId { get; set; }
        public long BranchId { get; set; }
        /// <summary>
        /// Old and new stage names, and old and new reference status ids, are held as pairs, so a
        /// request can carry both sides of a stage or status change.
        /// </summary>
        public string NewStageName { get; set; }
        public string OldStageName { get; set; }
        public string BranchName { get; set; }
        public string LedgerName { get; set; }
        public long ExpLedgerSettingId { get; set; }
        public long StatusId { get; set; }
        public long NewRefStatusId { get; set; }
        public long RefStatusId { get; set; }
        public long LedgerGroupId { get; set; }
        public string Code { get; set; }
        public long InstalledAppId { get; set; }
        public long CategoryLedgerId { get; set; }
        public long EmployeeId { get; set; }
        public long StageId { get; set; }
        public string StageName { get; set; }
        public long SeriesId { get; set; }
    }
    public class Tires : BaseRequest
    {
        public long TireId { get; set; }
        public long DesignationId { get; set; }
        public decimal ExpLimit { get; set; }
        public decimal ProofLimit { get; set; }
        public long ExpenseCategoryId { get; set; }
    }
}
