/*
 * Holds one row of the GalmelioTransact_Payments table as plain properties: who paid, the amounts,
 * the dates and the linked account, series and stage identifiers. The IEntity region gives the key
 * column and table name as fixed strings. It also reports that the key is not an identity column.
 */
using System;
using Unibase.Platform.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;


namespace Galmelio.Transact.Payments.Entities
{
  [Serializable, Table("GalmelioTransact_Payments")]
  public class PaymentEntity : BaseEntity, IEntity<long>
  {
    /// <summary>
    /// Kept apart from PaymentId, which is the property that __PkColumn names as the key column.
    /// </summary>
    public long __Id { get; set; }
    public long ContactId { get; set; }
    public long PaymentId { get; set; }
    public int PaymentTypeId { get; set; }
    public long InstalledAppId { get; set; }
    public long PaymentModeId { get; set; }
    public string Notes { get; set; }
    public long PaymentStatusId { get; set; }
    /// <summary>
    /// Nullable, like ConsumedAmount and DiscountAmount, so a missing amount stays distinct from
    /// zero; PaymentAmount and BounceCharges have no such null state.
    /// </summary>
    public decimal? AdvanceAmount { get; set; }
    public decimal PaymentAmount { get; set; }
    public long LobId { get; set; }
    public decimal? ConsumedAmount { get; set; }
    /// <summary>
    /// DecidedDate and DecidedBy are both nullable and can stay null until a decision is recorded.
    /// </summary>
    public DateTime? DecidedDate { get; set; }
    public long? DecidedBy { get; set; }
    public DateTime? ToDepositDate { get; set; }
    public DateTime? DepositedDate { get; set; }
    public long DiscountAccountId { get; set; }
    public decimal? DiscountAmount { get; set; }
    public long OrgContactId { get; set; }
    public long SavedcardId { get; set; }
    public long PaymentAccountId { get; set; }
    public long ContactSavedCardId { get; set; }
    public long TemplateId { get; set; }
    public long SeriesId { get; set; }
    public decimal BounceCharges { get; set; }
    #region IEntity
    /// <summary>
    /// Returns the string "PaymentId", which matches the PaymentId property rather than __Id.
    /// </summary>
    public string __PkColumn { get { return "PaymentId"; } }
    public bool __IsIdentity { get { return false; } }
    /// <summary>
    /// Returns the same string as the Table attribute on the class, so the two names agree.
    /// </summary>
    public string __TableName { get { return "GalmelioTransact_Payments"; } }
    #endregion

    public long StageId { get; set; }

    public DateTime StageUpdatedDate { get; set; }
    public decimal ConversionRateDifference { get; set; }

    public long ReasonId { get; set; }

    public bool IsTransient()
    {
      throw new NotImplementedException();
    }
  }
}
