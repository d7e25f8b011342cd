/*
 * Re-evaluates which automatic, current offers an organization qualifies for by its tags, and
 * rewrites its offer-contact rows inside one request transaction. ExecuteAsync reads a numeric id
 * from the request object, then loads the organization and the offers that pass a fixed filter.
 * When the organization's RefStatusId is 3, it handles each offer in turn: it deletes the
 * organization's non-manual rows, builds raw SQL from the offer's included and excluded tag groups
 * through ToIdList, saves an offer contact with clamped dates when that query returns a row, and
 * closes rows on the offers listed in IsExcludeOffer. Any exception inside the transaction rolls
 * it back and becomes an error response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Linq;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Requests;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using OfferContact = Galmelio.Transact.Offers.Infos.OfferContact;


namespace Galmelio.Transact.Offers.ActionProviders
{
    public class CampaignContactTagsPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Resolved from the runtime type, so a subclass would report its own assembly-qualified
        /// name.
        /// </summary>
        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public UniqueKey UniqueId => Actions.CampaignContactTagsPostActionProvider;
        public string FormActionName => "CampaignContactTagsPostActionProvider";
        public string Description => "Manage the Customers for Offers";
        public int ActionType => 2;
        /// <summary>
        /// A new one-item list is built on every read, so a caller that changes it does not affect
        /// later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CampaignContactTagsPostActionProvider };

        /// <summary>
        /// Splits on '|' and ',', drops empty pieces, trims each piece and keeps only tokens that
        /// parse as long, joined by commas; " 12|abc, 7 |" becomes "12,7", and input with no
        /// numeric token gives an empty string.
        /// </summary>
        private static string ToIdList(string value)
        {
            return string.Join(",", value.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).Where(v => long.TryParse(v, out _)));
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            IOfferManager OfferManager = DependencyConfig.Resolve<IOfferManager>();
            IContactManager manager = DependencyConfig.Resolve<IContactManager>();
            // srequest receives the offer filter below, is also passed to the organization lookup,
            // and supplies the tenant id for the per-offer contact query.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IOrganizationManager OManager = DependencyConfig.Resolve<IOrganizationManager>();
            var exp = srequest.Filter();
            // Offers are kept when RefStatusId equals 1, ToDate is not before now, and IsAuto
            // passes a Ge comparison against true.
            exp &= Exp.Eq(Offer.Property.RefStatusId.ToString(), 1);
            exp &= Exp.Ge(Offer.Property.ToDate.ToString(), DateTime.Now);
            exp &= Exp.Ge(Offer.Property.IsAuto.ToString(), true);
            srequest.Filter(exp);
            IDictionary<string, Object> dictObj = obj;
            // The value stored under "VersionGuid" must be numeric; this conversion runs before
            // the try block, so a parse failure surfaces as an exception instead of an error
            // response.
            string contactId = dictObj["VersionGuid"].ToString();
            var ContactId = Convert.ToInt64(contactId);
            SelectResponse<List<Offer>> offerslist = await OfferManager.GetOffersAsync(srequest);
            SelectResponse<Organization> OrgList = await OManager.GetOrganizationAsync(srequest, ContactId);
            // Commit and rollback below run only when StartedLocal is true.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                try
                {

                    // Nothing is deleted or saved unless the organization was found with
                    // RefStatusId 3; otherwise the loop is skipped and the success response is
                    // still returned.
                    if (OrgList.Result != null && OrgList.Result.RefStatusId == 3)
                    {

                        foreach (Offer CInfo in offerslist.Result)
                        {
                            // Rows marked IsManualContact 'true' survive; the other rows for this
                            // organization and offer are removed before they are rebuilt below.
                            var query = "delete from galmeliotransact_offercontacts where organizationid=" + ContactId.ToString() + "  and  IsManualContact!='true' and offerid=" + CInfo.OfferId.ToString();
                            var res = await BaseManager._dbContext.ExecuteScalarAsync<string>(this.GetConnectionAsync(request), query, InstructionType.Sql, null);
                            // '&' separates tag groups; each group is later reduced by ToIdList to
                            // a comma list of ids.
                            string[] includedTags = CInfo.IncludedTags != null ? CInfo.IncludedTags.Split('&') : null;
                            string[] excludedTags = CInfo.ExcludedTags != null ? CInfo.ExcludedTags.Split('&') : null;

                            string sql = "";
                            string insql = "";
                            string exsql = "";
                            var exp1 = srequest.Filter();

                            // The inner join to unibasecmn_groupwisetags keeps only contacts that
                            // have at least one group-wise tag row, and the query is limited to
                            // the caller's tenant.
                            sql = "SELECT GalmelioCrm_Contacts.contactname,GalmelioCrm_Contacts.ContactId,GalmelioCrm_Contacts.DecidedDate FROM GalmelioCrm_Organizations right join GalmelioCrm_Contacts on GalmelioCrm_Contacts.ContactId = GalmelioCrm_Organizations.OrganizationId left join unibase_stages s on s.stageid = GalmelioCrm_Organizations.stageid left join unibase_stagestatus ss on ss.stagestatusid = s.stagestatusid left join unibase_installedapps on galmeliocrm_organizations.installedappid = unibase_installedapps.installedappid inner join unibasecmn_groupwisetags gt on gt.refid=GalmelioCrm_Contacts.contactid  where GalmelioCrm_Contacts.TenantId=" + srequest.Identity.TenantId.ToString() + "  ";

                            if (includedTags != null)
                            {
                                foreach (var item in includedTags)

                                {
                                    if (!string.IsNullOrEmpty(item) && item != "|")
                                    {
                                        // Groups are joined with INTERSECT, so a contact must
                                        // match every group, while any id within one group is
                                        // enough. For IncludedTags "5|6&9" the groups give "5,6"
                                        // and "9", so a contact needs tag 5 or 6 (or a tag whose
                                        // parent is one of them) and also tag 9 or a child of it.
                                        if (!string.IsNullOrEmpty(insql))
                                        {
                                            insql += "intersect ";
                                        }
                                        var inctag = ToIdList(item);
                                        if (inctag.Length > 0)
                                        {
                                            insql = insql + " select coalesce(refid,0) from unibasecmn_TagItems where   unibasecmn_TagItems.tagid in (select tagid from UnibaseCmn_TagParents  where parentid in (" + inctag + ")) or unibasecmn_TagItems.tagid in  (" + inctag + ") ";
                                        }


                                    }

                                }

                                if (!string.IsNullOrEmpty(insql))
                                    sql = sql + "and ContactId in(" + insql + ")";
                                // This block sits inside the included-tags check, so when
                                // IncludedTags is null, ExcludedTags are not applied either.
                                if (excludedTags != null)
                                {/*using unibasecmn_TagItems as internal_tagitems*/
                                    foreach (var excluditem in excludedTags)
                                    {
                                        if (!string.IsNullOrEmpty(excluditem) && excluditem != "|")
                                        {
                                            var exctag = ToIdList(excluditem);
                                            // Excluded groups are joined with UNION, and a group
                                            // with no parsable ids is skipped.
                                            if (exctag.Length > 0)
                                            {
                                                if (!string.IsNullOrEmpty(exsql))
                                                {
                                                    exsql += " union ";
                                                }
                                                exsql = exsql + " select coalesce(refId,0) from unibasecmn_TagItems as internal_tagitems where internal_tagitems.tagid in (select tagid from UnibaseCmn_TagParents where parentid in (" + exctag + ")) or internal_tagitems.tagid in (" + exctag + ") ";
                                            }


                                        }

                                    }
                                    if (!string.IsNullOrEmpty(exsql))
                                        sql = sql + "and ContactId not in (" + exsql + ")";

                                }
                            }
                            // A zero id leaves the query covering every matching contact in the
                            // tenant; otherwise it is narrowed to this organization.
                            if (ContactId!=0)
                            {
                                sql = sql + " and  galmeliocrm_organizations.organizationid=" + ContactId.ToString() + "";
                            }




                            DataTable OrgList1 = await BaseManager._dbContext.GetTableAsync(this.GetConnectionAsync(request), sql, InstructionType.Sql, null);


                            SelectRequest selectRequest = SelectRequest.FromRequest(request);
                            DateTime DecidedDate = DateTime.MinValue;
                            SelectRequest srequest1 = SelectRequest.FromRequest(request);
                            // At least one row means the organization still matches the offer's
                            // tag rules, so an offer contact is saved for it.
                            if (OrgList1.Rows.Count  > 0 && OrgList1 != null)
                            {

                                // The contact is looked up by the organization's id, the same key
                                // the query joins contacts and organizations on.
                                SelectResponse<Contact> contactinfo = await manager.GetContactAsync(selectRequest, OrgList.Result.OrganizationId);
                                Requests.OfferContact ReqObj = new Requests.OfferContact();
                                long OfferContactId = 0;
                                // When the decided date's text does not parse, TryParse leaves
                                // DecidedDate at DateTime.MinValue, so the offer's FromDate wins
                                // below.
                                DateTime.TryParse(contactinfo.Result.DecidedDate.ToString(), out DecidedDate);
                                if (contactinfo!=null && OrgList1.Rows.Count > 0)
                                {
                                    // An existing row for this contact and offer supplies its
                                    // OfferContactId to the save request; otherwise the id stays
                                    // 0.
                                    SelectResponse<OfferContact> existingCgcontact = await OfferManager.GetOfferContactAsync(srequest1, contactinfo.Result.ContactId, CInfo.OfferId);
                                    if (existingCgcontact.Result != null)
                                        OfferContactId = existingCgcontact.Result.OfferContactId;
                                    if (OrgList1.Rows.Count == 0 && existingCgcontact != null)
                                    {

                                        ReqObj.FromDate = existingCgcontact.Result.FromDate;
                                        ReqObj.ToDate = CInfo.ToDate >= DateTime.Now.Date ? DateTime.Now.Date : CInfo.ToDate;
                                        ReqObj.StatusId = 2;
                                    }
                                    else
                                    {
                                        // FromDate is the later of DecidedDate and the offer's
                                        // FromDate, capped at the offer's ToDate. For an offer
                                        // running from day 10 to day 40, a decided day of 25 gives
                                        // 25, day 50 gives 40, and day 3 gives 10. A null ToDate
                                        // makes the cap comparison false, leaving FromDate
                                        // unchanged.
                                        ReqObj.FromDate = DecidedDate < CInfo.FromDate ? CInfo.FromDate : DecidedDate;
                                        ReqObj.FromDate = ReqObj.FromDate >= CInfo.ToDate ? CInfo.ToDate.Value : ReqObj.FromDate;
                                        ReqObj.ToDate = CInfo.ToDate;
                                        ReqObj.StatusId = 1;
                                    }

                                    // Only the first returned row is used; its ContactId column
                                    // becomes the saved organization id.
                                    ReqObj.OrganizationId = OrgList1.Rows.Count == 0 ? OrgList.Result.OrganizationId : Convert.ToInt64(OrgList1.Rows[0]["ContactId"].ToString());
                                    ReqObj.OfferId = CInfo.OfferId;
                                    ReqObj.OfferContactId = OfferContactId;
                                    ReqObj.CurrentTag = 0;
                                    ReqObj.PreviousTagId = 0;
                                    // For scheme type 5, the offer's own FromDate replaces the
                                    // clamped date.
                                    if (CInfo.SchemeTypeId == 5)
                                    {
                                        ReqObj.FromDate = CInfo.FromDate;
                                    }

                                    ActionResponse<OfferContact> result = await OfferManager.SaveOfferContactAsync(request, ReqObj);
                                }
                            }

                            // Runs even when no contact was saved for this offer, as long as
                            // IsExcludeOffer is non-empty.
                            if(CInfo.IsExcludeOffer!=null && CInfo.IsExcludeOffer != "")
                            {
                                // For this organization, if it has a row on the current offer and
                                // that offer's StatusId is not 2, each of its status-1 rows on the
                                // offers listed in IsExcludeOffer gets StatusId 2 and a ToDate one
                                // day before that row's own created date.
                                string qsql = "update public.GalmelioTransact_OfferContacts set ToDate=date(c.FromDate)-1,StatusId=2 from (select * from (select  cgs.createddate as FromDate, cgs.ToDate,cg.OfferName,cg.OfferId,cgs.organizationid,cgs.OfferContactId as ExclOfferContactId from public.GalmelioTransact_OfferContacts cgs inner join public.GalmelioTransact_Offers cg on cg.OfferId=cgs.OfferId where cg.OfferId     in ("+ ToIdList(CInfo.IsExcludeOffer)+ ") and cgs.statusid=1) a  inner join  (select OfferContactId, FromDate as distfromdate, ToDate as disttodate, StatusId, OrganizationId, OfferId from  public.GalmelioTransact_OfferContacts where organizationid="+ ContactId.ToString() +" and  OfferId   in (select offerid from public.GalmelioTransact_Offers where OfferId   in ("+ CInfo.OfferId.ToString() +")  and StatusId <> 2 )) b on  a.organizationid=b.organizationid ) c where c.ExclOfferContactId=public.GalmelioTransact_OfferContacts.OfferContactId ";
                                var result = await BaseManager._dbContext.ExecuteScalarAsync<string>(this.GetConnectionAsync(request), qsql, InstructionType.Sql, null);

                            }


                        }
                    }
                    // No object is returned; PkValue echoes the provider's default primary key
                    // value.
                    FormActionResponse returnresponse = new FormActionResponse();
                    returnresponse.Obj = null;
                    returnresponse.PkValue = defaultPKValue;
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                    return ActionResponse<FormActionResponse>.CreateSuccessResponse("Contact Successfully Added to Offer", returnresponse); ;
                }
                catch (Exception ex)
                {
                    // The error code is "1", and the exception message is appended to the text
                    // returned to the caller.
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Contact Adding failed due to " + ex.Message);
                }
            }
        }
    }
}
