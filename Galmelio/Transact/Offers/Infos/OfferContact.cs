/*
 * Holds one organization's enrolment in an offer, with its date range, status, extra amount and
 * three pairs of targets. GetQuery builds the select behind it. That select starts from the
 * offer-contacts table and adds the offer's name and stage plus the organization's display name
 * through joins. __TableName returns a view name, and GetDefaultSort orders results by
 * organization name.
 */
using System;
using Unibase.Data;
using Unibase.Platform.Data;

using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;

using Unibase.Platform.Data;

namespace Galmelio.Transact.Offers.Infos
{
    public class OfferContact : BaseInfo, IInfo
    {
        /// <summary>
        /// Keys that callers can use for filtering or sorting. OfferStageId matches the
        /// offerstageid alias that GetQuery gives to the offer's stage column.
        /// </summary>
        public enum Property
        {
            OfferId,
            OfferName,
            OfferContactId,
            OfferStageId,
            PlanPriority,
            PlanStatusId,
            OrganizationId,
            OrganizationName,
            GroupStatusId,
            StatusId

        }
        /// <summary>
        /// ToDate is nullable, so an enrolment can leave its end date empty. FromDate is a plain
        /// DateTime, so when nothing sets it, it holds DateTime.MinValue.
        /// </summary>
        public DateTime? ToDate
        { get; set; }
        public DateTime FromDate
        { get; set; }
        public long OfferContactId
        { get; set; }
        public long OrganizationId
        { get; set; }
        public long OfferId
        { get; set; }
        public string OrganizationName
        { get; set; }
        public string OfferName
        { get; set; }
        public bool IsManualContact
        { get; set; }
        public long GroupStatusId
        { get; set; }
        /// <summary>
        /// Comes from the additionalamount column of the offer-contacts row.
        /// </summary>
        public decimal AdditionalAmount
        { get; set; }
        public String AdditionalNotes
        { get; set; }
        /// <summary>
        /// These lower-case targets take their names from the selected columns actualtarget,
        /// salespersontarget and customertarget. targetupdatecount and the reduced* trio come from
        /// columns of the same names in the same table.
        /// </summary>
        public decimal actualtarget
        { get; set; }
        public decimal salespersontarget
        { get; set; }
        public decimal customertarget
        { get; set; }
        public int targetupdatecount
        { get; set; }
        public decimal reducedactualtarget
        { get; set; }
        public decimal reducedsalespersontarget
        { get; set; }
        public decimal reducedcustomertarget
        { get; set; }
        public string __TableName
        {
            get
            {
                return "vw_GalmelioTransact_OfferContactsInfo";
            }
        }

        /// <summary>
        /// Each column is qualified with its table because the joined tables share column names
        /// such as organizationid and offerid. contactname is aliased to organizationname so it
        /// fills OrganizationName, and the offer's stageid is aliased to offerstageid. All three
        /// joins are inner joins, so an enrolment appears only when its organization, its offer and
        /// the matching contact row all exist.
        /// </summary>
        public override Unibase.Data.Sql.Select GetQuery()
        {
            string[] columns = {"galmeliotransact_offercontacts.offercontactid","galmeliotransact_offercontacts.organizationid","galmeliotransact_offercontacts.offerid",
            "galmeliotransact_offers.offername","galmeliocrm_contacts.contactname AS organizationname",
            "galmeliocrm_contacts.cin",
            "galmeliotransact_offers.versionguid","galmeliotransact_offercontacts.fromdate","galmeliotransact_offercontacts.todate",
            "galmeliotransact_offercontacts.statusid","galmeliotransact_offers.stageid AS offerstageid",
            "galmeliotransact_offercontacts.ismanualcontact",
            "galmeliotransact_offercontacts.createddate","galmeliotransact_offercontacts.createdby","galmeliotransact_offercontacts.additionalamount",
            "galmeliotransact_offercontacts.tenantid","galmeliotransact_offercontacts.actualtarget","galmeliotransact_offercontacts.salespersontarget",
            "galmeliotransact_offercontacts.customertarget","galmeliotransact_offercontacts.targetupdatecount","galmeliotransact_offercontacts.reducedactualtarget",
            "galmeliotransact_offercontacts.reducedsalespersontarget",
            "galmeliotransact_offercontacts.reducedcustomertarget"};

            return new Select("galmeliotransact_offercontacts")
            .Columns(columns)
            .InnerJoin("galmeliocrm_organizations", Exp.EqColumns("galmeliotransact_offercontacts.organizationid", "galmeliocrm_organizations.organizationid"))

            .InnerJoin("galmeliotransact_offers", Exp.EqColumns("galmeliotransact_offercontacts.offerid", "galmeliotransact_offers.offerid"))
            .InnerJoin("galmeliocrm_contacts", Exp.EqColumns("galmeliocrm_organizations.organizationid", "galmeliocrm_contacts.contactid"));
        }

        /// <summary>
        /// Sorts on OrganizationName alone, with no order argument given to Sort.
        /// </summary>
        public SortList GetDefaultSort()
        {
            SortList sort = new SortList();
            sort.Add(new Sort("OrganizationName"));
            return sort;
        }
    }
}
