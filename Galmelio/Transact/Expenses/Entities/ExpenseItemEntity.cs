/*
 * Maps one expense line to the GalmelioExpense_ExpenseItems table, keyed by ExpenseItemId. The
 * line carries a category, mileage readings and rate, amounts and an attached document.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Expenses.Entities
{
    public class ExpenseItemEntity : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// Identity value required by IEntity&lt;long&gt;, kept separate from the ExpenseItemId
        /// column that is named as the primary key.
        /// </summary>
        public long __Id { get; set; }
        public long ExpenseItemId { get; set; }
        public long ExpenseId { get; set; }
        public long ExpenseCategoryId { get; set; }
        public bool ExpenseTypeId { get; set; }
        public decimal MileageRate { get; set; }
        public long MileageTypeId { get; set; }
        public long VehicleTypeId { get; set; }
        public long StartReading { get; set; }
        public long EndReading { get; set; }
        public decimal Mileage { get; set; }
        public decimal ExpAmount { get; set; }
        public long DocumentId { get; set; }
        public long DocumentTypeId { get; set; }
        public string DocumentName { get; set; }
        public decimal ClaimAmount { get; set; }
        public decimal BalanceAmount { get; set; }
        public DateTime FromDate { get; set; }
        /// <summary>
        /// Names the key column the data layer uses for this entity, so it must match the column
        /// name in the table.
        /// </summary>
        public string __PkColumn
        {
            get
            {
                return "ExpenseItemId";
            }
        }

        public string __TableName
        {
            get
            {
                return "GalmelioExpense_ExpenseItems";
            }
        }
    }
}
