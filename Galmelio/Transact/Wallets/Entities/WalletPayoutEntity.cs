/*
 * Maps one row of the wallet payouts table, keyed by a long identity the database generates. Each
 * row refers by plain long ids to a wallet, plan, item, invoice item, tax group, invoice and
 * payout request, and holds decimal value, tax and points amounts. No navigation properties are
 * declared, so joins go through these ids.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Entities;

[Table("GalmelioTransact_WalletPayouts")]
internal class WalletPayoutEntity : BaseEntity, IEntity<long>
{
    [Key]
    [Column("WalletPayoutId")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long __Id { get; set; }

    #region Members
    public long WalletId { get; set; }
    public long PlanId { get; set; }
    public long ItemId { get; set; }
    public decimal WalletValue { get; set; }
    public string? Notes { get; set; }
    public long InvoiceItemId { get; set; }
    public long TaxGroupId { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal ManufacturingTotalPoints { get; set; }
    public decimal MarketingTotalPoints { get; set; }
    public long PayoutRequestId { get; set; }
    public DateTime PayoutDate { get; set; }
    public decimal BaseValue { get; set; }
    public decimal IncentiveValue { get; set; }
    public decimal LuckyCouponValue { get; set; }
    public decimal DiscountValue { get; set; }
    public decimal tabretantionpercent { get; set; }
    public decimal tabretantionvalue { get; set; }
    public decimal nettabvalue { get; set; }

    public long invoiceid { get; set; }

    /// <summary>
    /// A plain bool, so a row is false here unless it is set.
    /// </summary>
    public bool Isreturn { get; set; }
    #endregion
    /// <summary>
    /// Matches the Column attribute on __Id.
    /// </summary>
    public string __PkColumn => "WalletPayoutId";

    public string __TableName => "GalmelioTransact_WalletPayouts";

    public bool IsTransient()
    {
        throw new NotImplementedException();
    }
}
