/*
 * Maps one row of GalmelioTransact_OfferContacts, linking an organization to an offer with dates,
 * notes, an extra amount and tag values. The identity key hides the inherited __Id, and
 * __TableName and __PkColumn repeat the table and key column named in the attributes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Entities;

[Table("GalmelioTransact_OfferContacts")]
[Serializable]
public class OffersContactEntity : BaseEntity, IEntity<long>
{
    /// <summary>
    /// The database fills this key on insert.
    /// </summary>
    [Key, Column("OfferContactId"), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public new long __Id { get; set; }

    public long OrganizationId { get; set; }

    public long OfferId { get; set; }

    public DateTime FromDate { get; set; }

    public DateTime? ToDate { get; set; }

    public string AdditionalNotes { get; set; }

    public decimal AdditionalAmount { get; set; }

    public bool IsManualContact { get; set; }

    public DateTime AgreementStartDate { get; set; }

    public DateTime agreementenddate { get; set; }

    public long InstalledAppId { get; set; }

    public long PreviousTag { get; set; }

    public long CurrentTag { get; set; }


    /// <summary>
    /// These strings duplicate the Table and Column attribute values, so a rename must change both
    /// places.
    /// </summary>
    public string __TableName => "GalmelioTransact_OfferContacts";
    public string __PkColumn => "OfferContactId";
}
