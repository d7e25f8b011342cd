/*
 * Holds an order's tax calculation results as settable totals, a tax-group breakdown and cart
 * lines, with no logic of its own.
 */
using System.Collections.Generic;


namespace Galmelio.Transact.Orders.Infos
{
    public class TaxCalculations
    {
        public decimal TotalAmount { get; set; }
        public decimal TotalDiscountAmount { get; set; }
        public decimal TotalScrapDiscountAmount { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public decimal TotalAmountWithDiscount { get; set; }
        public decimal TotalPacks { get; set; }
        public decimal OverallOrderQuantity { get; set; }
        public decimal AssessableAmount { get; set; }
        public bool IsBomAvail { get; set; }
        /// <summary>
        /// Starts null, so callers must assign a list before adding groups.
        /// </summary>
        public List<AppliedTaxGroup> AppliedTaxGroups { get; set; }
        public List<CartItem> CartItems { get; set; }
    }
    /// <summary>
    /// Pairs a tax group's id and name with a tax amount.
    /// </summary>
    public class AppliedTaxGroup
    {
        public long TaxGroupId { get; set; }
        public string TaxGroupName { get; set; }
        public decimal TaxAmount { get; set; }
    }
}
