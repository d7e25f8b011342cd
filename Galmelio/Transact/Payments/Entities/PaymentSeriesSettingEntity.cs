/*
 * Holds one row of the GalmelioTransact_PaymentSeries table, tying a series to a journal type,
 * branch, ledger and payment mode. The IEntity region supplies the key column and table name as
 * fixed strings.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Dynamic;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Payments.Entities
{
  [Serializable, Table("GalmelioTransact_PaymentSeries")]
  public class PaymentSeriesSettingEntity : BaseEntity, IEntity<long>
  {
    public long __Id { get; set; }
    public long SeriesId { get; set; }
    public int JournalTypeId { get; set; }
    public long BranchId { get; set; }
    public long LedgerId { get; set; }
    public int PaymentModeId { get; set; }
    #region IEntity
    public string __PkColumn { get { return "PaymentSeriesId"; } }
    /// <summary>
    /// Returns the same string as the Table attribute on the class.
    /// </summary>
    public string __TableName { get { return "GalmelioTransact_PaymentSeries"; } }
    #endregion


    public bool IsTransient()
    {
      throw new NotImplementedException();
    }
  }
}
