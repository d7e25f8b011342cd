/*
 * Maps one row of the galmeliotransact_subscriptionorders table, keyed by subscriptionorderid,
 * holding an order's ids, token, invoice, reference date, branch and organization. The table and
 * key names appear twice: once in the mapping attributes and once as string properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Data;
using Unibase.Platform;
using Unibase.Platform.Data;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Inventory.Infos;

namespace Galmelio.Transact.Inventory.Entities
{
    [Serializable]
    [Table("galmeliotransact_subscriptionorders")]
    [Audit(false)]
    public class SubscriptionOrderDetails : BaseEntity, IEntity<long>
    {
        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not create the key, so __Id must be
        /// set before the row is inserted.
        /// </summary>
        [Key]
        [Column("subscriptionorderid")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long __Id { get; set; }

        /// <summary>
        /// Must match the Column name on __Id; changing one without the other leaves them out of
        /// step.
        /// </summary>
        public string __PkColumn
        {
            get { return "subscriptionorderid"; }
        }

        public string __TableName
        {
            get { return "galmeliotransact_subscriptionorders"; }
        }
        public string OrderId { get; set; }
        public string OrderToken { get; set; }
        public long InvoiceId { get; set; }
        public string RefDate { get; set; }
        public long BranchId { get; set; }
        public long OrganizationId { get; set; }
        public long BizOrderId { get; set; }

        #region Logical Delete

        /// <summary>
        /// Returns false for every instance, whatever its __Id holds.
        /// </summary>
        public bool IsTransient()
        {
            return false;
        }

        #endregion
    }
}
