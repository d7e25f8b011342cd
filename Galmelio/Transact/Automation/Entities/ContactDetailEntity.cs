using System;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.Entities
{
    /// <summary>
    /// Record of one contact's credit, tax and automation settings, keyed by ContactId.
    /// </summary>
    public class ContactDetailEntity : BaseEntity, IEntity<long>, IEntity
    {
        #region Properties

        /// <summary>
        /// Key value for the ContactDetailId column; IEntity&lt;long&gt; fixes it as a long.
        /// </summary>
        public long __Id { get; set; }
        /// <summary>
        /// Contact Id
        /// </summary>
        public long ContactId { get; set; }

        /// <summary>
        /// Credit Limit
        /// </summary>
        public decimal? CreditLimit { get; set; }

        /// <summary>
        /// PanNo
        /// </summary>
        public string PanNo { get; set; }

        /// <summary>
        /// PaymentTermId
        /// </summary>
        public long PaymentTermId { get; set; }

        /// <summary>
        /// TaxTypeId
        /// </summary>
        public long TaxTypeId { get; set; }

        /// <summary>
        /// LedgerId
        /// </summary>
        public long LedgerId { get; set; }

        /// <summary>
        /// TinNo
        /// </summary>
        public string TinNo { get; set; }

        /// <summary>
        /// TinDate
        /// </summary>
        public DateTime? TinDate { get; set; }

        /// <summary>
        /// ITDate
        /// </summary>
        public DateTime? ITDate { get; set; }

        /// <summary>
        /// ITNo
        /// </summary>
        public string ITNo { get; set; }

        /// <summary>
        /// CstNo
        /// </summary>
        public string CSTNo { get; set; }

        /// <summary>
        /// CstDate
        /// </summary>
        public DateTime? CSTDate { get; set; }

        /// <summary>
        /// CreditRuleId
        /// </summary>
        public long? CreditRuleId { get; set; }

        /// <summary>
        /// GstNo
        /// </summary>
        public string GstNo { get; set; }

        /// <summary>
        /// IsAutomated
        /// </summary>
        public int IsAutomated { get; set; }

        /// <summary>
        /// IsExcluded
        /// </summary>
        public bool IsExcluded { get; set; }

        /// <summary>
        /// Held as a long rather than a bool, so any stored value other than zero or one is kept as
        /// read.
        /// </summary>
        public long IsOverrideCreditLimit { get; set; }
        public bool IsCreditLimitManualContact { get; set; }

        /// <summary>
        /// Names the primary key column; the key value itself is held in __Id, so the column is
        /// ContactDetailId even though the property is not.
        /// </summary>
        public string __PkColumn { get { return "ContactDetailId"; } }
        public string __TableName
        {
            // Table name used to map this entity, so renaming it moves reads and writes to a
            // different table.
            get { return "GalmelioTransact_ContactDetails"; }
        }
        #endregion

        public bool IsTransient()
        {
            throw new NotImplementedException();
        }
    }
}
