/*
 * Maps one row of the active wallets table to a class that is keyed by a long identity the
 * database generates. Each row holds wallet and reference numbers, dates, status and type ids, and
 * decimal amounts. The class implements IEntity<long> and states its table and key column again as
 * strings, and these must match the Table and Column attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Entities;

[Table("GalmelioTransact_ActiveWallets")]
internal class ActiveWalletEntity : BaseEntity, IEntity<long>
{
    [Key]
    [Column("ActiveWalletId")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long __Id { get; set; }

    #region Members
    public string WalletNo { get; set; }
    public string RefNo { get; set; }
    public DateTime WalletDate { get; set; }
    public DateTime RefDate { get; set; }
    public long SystemStatusId { get; set; }
    public long ContactId { get; set; }
    public long JournalId { get; set; }
    public long WalletTypeId { get; set; }
    public long WalletStatusId { get; set; }
    public decimal ConsumedValue { get; set; }
    public long AppliedTypeId { get; set; }
    public long LobId { get; set; }
    /// <summary>
    /// Nullable, so a row can hold null here as a third state apart from false.
    /// </summary>
    public bool? IsSystemGenerated { get; set; }
    public bool? IsFinalized { get; set; }
    public string Description { get; set; }
    public string RefGuid { get; set; }
    public decimal WalletValue { get; set; }
    public long LedgerId { get; set; }
    public bool Ishidden { get; set; }
    public long ItemId { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal WalletAssesibleAmount { get; set; }
    public decimal PointValue { get; set; }

    #endregion
    /// <summary>
    /// Returns the same name as the Column attribute on __Id, so renaming one without the other
    /// makes them disagree.
    /// </summary>
    public string __PkColumn => "ActiveWalletId";

    public string __TableName => "GalmelioTransact_ActiveWallets";

    public bool IsTransient()
    {
        throw new NotImplementedException();
    }
}
