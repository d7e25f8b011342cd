/*
 * Maps the warranty of one stock row to galmeliotransact_warranty: the contact holding it, whether
 * it is enabled, and separate warranty and expiry date ranges, keyed by a database identity.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Inventory.Entities
{
    /// <summary>
    /// The warranty of one stock row (serial number) as ItemManager activates it.
    /// </summary>
    [Serializable, Table(WarrantyEntity.c_TableName)]
    public class WarrantyEntity : BaseEntity, IEntity<Int64>
    {
        public const String c_TableName = "galmeliotransact_warranty";

        [Column("WarrantyId"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Int64 __Id { get; set; }
        /// <summary>
        /// StockId ties the warranty to one stock row; ItemId is kept alongside it.
        /// </summary>
        public Int64 StockId { get; set; }
        public Int64 ItemId { get; set; }
        public String ContactName { get; set; }
        public Int64 ContactId { get; set; }
        /// <summary>
        /// PhoneNumber is a 64-bit integer, so a leading zero or plus sign of a number is not
        /// stored.
        /// </summary>
        public Int64 PhoneNumber { get; set; }
        public Boolean EnableWarranty { get; set; }
        public DateTime WarrantyFromDate { get; set; }
        public DateTime WarrantyToDate { get; set; }
        public DateTime ExpiryFromDate { get; set; }
        public DateTime ExpiryToDate { get; set; }
        public override string __TableName => c_TableName;
        public override string __PkColumn => "WarrantyId";
    }
}
