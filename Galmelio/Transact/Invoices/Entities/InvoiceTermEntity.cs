/*
 * Entity for one row of GalmelioTransact_InvoiceTerms, tied to its invoice by InvoiceId. The key
 * InvoiceTermId is not database-generated and __IsIdentity is false, so the caller assigns __Id
 * before insert; __PkColumn and __TableName repeat the attribute names, so a rename must change
 * both.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Invoices.Entities;

[Serializable]
[Table("GalmelioTransact_InvoiceTerms")]
public class InvoiceTermEntity : BaseEntity, IEntity<long>
{
    [Key]
    [Column("InvoiceTermId")]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long __Id { get; set; }
    public long InvoiceId { get; set; }
    public string Description { get; set; }
    public decimal AddlDiscountPercent { get; set; }
    public decimal AddlDiscountValue { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public long LedgerId { get; set; }
    #region Database Specific

    #region Implementation of IEntity<TPK>
    public string __PkColumn => "InvoiceTermId";
    public string __TableName => "GalmelioTransact_InvoiceTerms";
    public override bool __IsIdentity => false;
    #endregion

    #endregion
}
