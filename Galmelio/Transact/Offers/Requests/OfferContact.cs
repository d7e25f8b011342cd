/*
 * Request payload that ties a contact to an offer, carrying its date range, status, organisation,
 * tag filters, target amounts and agreement period as plain settable properties.
 */
using System;
using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Requests
{
    public class OfferContact: BaseRequest
    {
		public DateTime FromDate { get; set; }
		public DateTime? ToDate { get; set; }
		public long OfferId { get; set; }
		public long OfferContactId { get; set; }
		public long InstalledAppId { get; set; }
		public long StatusId { get; set; }
		public long OrganizationId { get; set; }
		public decimal AdditionalAmount { get; set; }
		public string AdditionalNotes { get; set; }
		public string ExcludedTags { get; set; }
		public string IncludedTags { get; set; }
        public bool IsManualContact { get; set; }

        public decimal actualtarget { get; set; }
        public decimal salespersontarget { get; set; }
        public decimal customertarget { get; set; }


        public DateTime AgreementStartDate { get; set; }
        public DateTime AgreementEndDate { get; set; }
        public long PreviousTagId { get; set; }
        public long CurrentTag { get; set; }
        /// <summary>
        /// DocTypeName, DocTypeGroupName and IsCustom return the same constants for every instance
        /// and have no setter, so no caller can change them.
        /// </summary>
        public string DocTypeName => "OfferContact";

		public string DocTypeGroupName => "GalmelioOffer";

        public bool IsCustom => false;
    }
}
