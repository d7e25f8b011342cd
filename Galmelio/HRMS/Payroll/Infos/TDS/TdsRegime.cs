/*
 * Plain holder for one employee's income tax figures under the old and new regimes side by side:
 * gross pay, eligible deductions, taxable and total income for each regime, surcharge, cess and
 * the final regime amounts. It has no table mapping, query or logic, so the code that fills it
 * sets every value.
 */
using Galmelio.Hrms.Payroll.Entities;
namespace Galmelio.Hrms.Payroll.Infos.TDS
{
    public class TdsRegime
    {
        #region TaxRegime

        public long Employeeid { get; set; }
        public decimal NewTaxRegime_Amount { get; set; }
        public decimal OldTaxRegime_Amount { get; set; }

        public decimal GrossPay { get; set; }
        public decimal EligibleDeductions { get; set; }

        /// <summary>
        /// Old and New pairs are stored separately, and nothing here keeps them consistent with
        /// GrossPay or EligibleDeductions.
        /// </summary>
        public decimal OldTaxableIncome { get; set; }
        public decimal NewTaxableIncome { get; set; }
        public decimal TotalIncome { get; set; }
        public decimal Surcharge { get; set; }
        public decimal HealthandEducationCess { get; set; }
        public decimal CessOnOldTaxAmount { get; set; }
        public decimal CessOnNewTaxAmount { get; set; }
        public decimal OldTaxTotalIncome { get; set; }
        public decimal NewTaxTotalIncome { get; set; }
        public long SalaryComponentId { get; set; }   
        #endregion    
    }




}
