/*
 * Maps one row of the wallets table, keyed by a long identity the database generates. It has the
 * same members as the active wallet entity plus Planvolumeid. It also states its table name and
 * key column again as strings for IEntity<long>.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Entities;

[Table("GalmelioTransact_Wallets")]
internal class WalletEntity : BaseEntity, IEntity<long>
{
    [Key]
    [Column("WalletId")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long __Id { get; set; }

    #region Members
    public string WalletNo { get; set; }
    public string RefNo { get; set; }
    /// <summary>
    /// Non-nullable, so a date that is never set holds DateTime.MinValue, not null.
    /// </summary>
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
    /// <summary>
    /// Only this entity has this member and the active wallet entity does not, so code that copies
    /// values between the two must set it separately.
    /// </summary>
    public long Planvolumeid { get; set; }
    #endregion
    public string __PkColumn => "WalletId";

    /// <summary>
    /// Must stay equal to the text of the Table attribute, since both name the same table.
    /// </summary>
    public string __TableName => "GalmelioTransact_Wallets";

    public bool IsTransient()
    {
        throw new NotImplementedException();
    }
}
