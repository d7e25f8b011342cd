/*
 * Persistent entity for a GST invoice type lookup row. It holds a name and a short code, keyed by
 * an int mapped to the GSTInvoiceTypeId column.
 */
using System;

using Unibase.Platform.Data;

using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galmelio.Extensions.Transact.Entities
{
    [Serializable]
    [Table("TTeamTransact_GSTInvoiceTypes")]
    class GSTRInvoiceTypeEntity : BaseEntity, IEntity<int>
    {
        #region Properties
        /// <summary>
        /// Gets or sets the GSTInvoiceTypeId.
        /// </summary> 
        [Column("GSTInvoiceTypeId")]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }
        public string GSTInvoiceTypeName { get; set; }
        public string ShortCode { get; set; }
        public string __PkColumn { get { return "GSTInvoiceTypeId"; } }
        public string __TableName { get { return "TTeamTransact_GSTInvoiceTypes"; } }
        /// <summary>
        /// This is a separate property from Id, and only Id carries the GSTInvoiceTypeId column
        /// attribute.
        /// </summary>
        public int __Id { get; set; }

        public bool IsTransient()
        {
            return false;
        }
        #endregion
    }
}
