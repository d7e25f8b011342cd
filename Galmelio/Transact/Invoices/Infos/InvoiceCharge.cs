/*
 * Holds one charge line of an invoice: which charge and ledger it posts to, its position, its
 * percentage, fixed and adjusted amounts, and its total. __TableName, the Property enum and
 * GetDefaultSort describe the record to the data layer through IInfo, and ToRequest copies the
 * stored values into a Requests.InvoiceCharge. Every property is a plain settable auto-property,
 * so nothing is checked or computed when values are set.
 */
using Galmelio.Transact.Invoices.Infos;
using System.Text.Json.Serialization;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using static Galmelio.Transact.Invoices.Infos.InvoiceCharge;

namespace Galmelio.Transact.Invoices.Infos
{
    public class InvoiceCharge : BaseInfo, IInfo
    {
        #region Enums        
        #endregion

        #region Public Properties
        /// <summary>
        /// Field InvoiceChargeId.
        /// </summary>        
        public long InvoiceChargeId { get; set; }

        /// <summary>
        /// Field InvoiceId.
        /// </summary>        
        public long InvoiceId { get; set; }

        /// <summary>
        /// Field ChargeId.
        /// </summary>        
        public long ChargeId { get; set; }

        /// <summary>
        /// Field ChargeName.
        /// </summary>        
        public string ChargeName { get; set; }

        /// <summary>
        /// Field LedgerId.
        /// </summary>        
        public long LedgerId { get; set; }

        /// <summary>
        /// Field ChargeIndex.
        /// </summary>        
        public int ChargeIndex { get; set; }

        /// <summary>
        /// Field Adjustment.
        /// </summary>        
        public decimal Adjustment { get; set; }

        /// <summary>
        /// Field Percentage.
        /// </summary>        
        public decimal Percentage { get; set; }

        /// <summary>
        /// Field FixedAmount.
        /// </summary>        
        public decimal FixedAmount { get; set; }

        /// <summary>
        /// Field Description.
        /// </summary>        
        public string Description { get; set; }

        /// <summary>
        /// Field ApplyWhole.
        /// </summary>        
        public bool ApplyWhole { get; set; }

        /// <summary>
        /// Field TotalAmount.
        /// </summary>        
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Field ChargeTypeId.
        /// </summary>        
        public long ChargeTypeId { get; set; }

        /// <summary>
        /// Field TaxGroupId.
        /// </summary>        
        public long TaxGroupId { get; set; }

        /// <summary>
        /// Returns the same constant name for every instance, independent of the property values.
        /// </summary>
        public string __TableName
        {
            get { return "vw_GalmelioTransact_InvoiceChargesInfo"; }
        }
        #endregion
        #region Constructors        
        #endregion

        #region Properties
        /// <summary>
        /// Specifies fields of the InvoiceCharge table.
        /// </summary>
        public enum Property
        {
            InvoiceChargeId,
            InvoiceId,
            ChargeId,
            ChargeName,
            LedgerId,
            ChargeIndex,
            Adjustment,
            Percentage,
            FixedAmount,
            Description,
            ApplyWhole,
            TotalAmount,
            ChargeTypeId
        }
        #endregion

        #region Public Methods        

        public SortList GetDefaultSort()
        {
            SortList sorts = new();
            // The sort key is passed as a string, so it must keep matching the InvoiceChargeId
            // property name; for example, rows with ids 7, 3 and 5 come back ordered 3, 5, 7.
            sorts.Add(new Sort("InvoiceChargeId", SortOrder.Asc));
            return sorts;
        }
        /// <summary>
        /// Reads only from the info argument and never from this instance, so any InvoiceCharge
        /// object can be used to call it for another one.
        /// </summary>
        public Requests.InvoiceCharge ToRequest(InvoiceCharge info)
        {
            // Copies twelve values one to one, with no conversion or rounding; ChargeName and
            // TaxGroupId are not set here, so the request keeps whatever defaults
            // Requests.InvoiceCharge gives them.
            Requests.InvoiceCharge request = new()
            {
                InvoiceChargeId = info.InvoiceChargeId,
                InvoiceId = info.InvoiceId,
                ChargeId = info.ChargeId,
                LedgerId = info.LedgerId,
                ChargeIndex = info.ChargeIndex,
                ChargeTypeId = info.ChargeTypeId,
                Adjustment = info.Adjustment,
                Percentage = info.Percentage,
                FixedAmount = info.FixedAmount,
                Description = info.Description,
                ApplyWhole = info.ApplyWhole,
                TotalAmount = info.TotalAmount
            };
            // A new request object is built on every call, so changing it later leaves the info it
            // came from untouched.
            return request;
        }
        #endregion
    }
}
