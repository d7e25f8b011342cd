/*
 * Maps one row of the payout request table, keyed by a long identity the database generates. A
 * request refers by id to a wallet, contact, stage, voucher and series. It records the requested
 * and wallet values, points totals, and payment and credit note details.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Wallets.Entities;

[Table("GalmelioTransact_PayoutRequest")]
internal class WalletPayoutRequestEntity : BaseEntity, IEntity<long>
{
    [Key]
    [Column("PayoutRequestId")]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long __Id { get; set; }

    #region Members

    /// <summary>
    /// No Column attribute renames this property, so its lowercase name is the column name as
    /// written.
    /// </summary>
    public string code { get; set; }

    public long WalletId { get; set; }
    public long ContactId { get; set; }
    public decimal RedeemValue { get; set; }
    public decimal WalletValue { get; set; }
    public DateTime PayoutRequestDate { get; set; }
    public long StageId { get; set; }
    public decimal ManufacturingTotalPoints { get; set; }
    public decimal MarketingTotalPoints { get; set; }
    public string PaymentDocumentNo { get; set; }
    public string PaymentTxtno { get; set; }
    public DateTime PaymentPostingDate { get; set; }
    public DateTime PaymentDate { get; set; }
    public decimal PaymentAmount { get; set; }
    public string ModeofPayment { get; set; }
    public DateTime CreditNoteDate { get; set; }
    public string CreditNoteNumber { get; set; }
    public long VoucherId { get; set; }
    public long seriesid { get; set; }
    /// <summary>
    /// An int, unlike the long ids around it, so its range is that of Int32.
    /// </summary>
    public int RequestType { get; set; }
    public string? Description { get; set; }
    #endregion
    public string __PkColumn => "PayoutRequestId";

    public string __TableName => "GalmelioTransact_PayoutRequest";

    public bool IsTransient()
    {
        throw new NotImplementedException();
    }
}
