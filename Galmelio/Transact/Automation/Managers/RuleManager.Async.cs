/*
 * Reads and saves per-contact credit details and contact defaults used by the automation rules.
 * Most query methods take a SelectRequest, add equality conditions to whatever filter it already
 * holds, store the combined filter back on that request, and fetch one row or a list through
 * GetSingleAsync or GetListAsync, so a request passed to a second query keeps the earlier
 * conditions unless its filter is cleared. SaveCreditLimitRuleDetailtContactAsync sets IsAutomated
 * and the exclusion flag from the credit limit and any stored row, then hands the model to
 * SaveContactDetailsAsync. That method merges stored override values, inserts or updates a
 * ContactDetailEntity inside a transaction, commits only a transaction it opened itself, and reads
 * the saved row back. UpdateContactDetailAsync changes only the credit limit of one existing row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM;
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Requests;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;
using ContactDetail = Galmelio.Transact.Automation.Infos.ContactDetail;
namespace Galmelio.Transact.Automation.Managers
{
    partial class RuleManager : BaseManager, IRuleManager
    {
        /// <summary>
        /// Finds the single contact default that matches both the contact and the order approval
        /// rule, on top of any conditions already in the request's filter.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultByOrderApprovalRuleIdAsync(SelectRequest srequest, long ContactId, long OrderApprovalRuleId)
        {
            var filter = srequest.Filter();
            filter &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            filter &= Exp.Eq(ContactDefault.Property.OrderApprovalRuleId.ToString(), OrderApprovalRuleId);
            // Storing the combined filter back on the request means that filter stays on the
            // request after this call returns.
            srequest.Filter(filter);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// This method is used to get a  detail
        /// </summary>
        /// <param name="request">Select request that contain ContactId</param>
        /// <param name="Id">Is Id is the Id of the ContactDetails module</param>
        /// <returns>ContactDetail Info</returns>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailAsync(SelectRequest request, long Id, long? CreditRuleId)
        {
            // Matches the contact's detail row only while it is not soft-deleted, so a deleted row
            // reads as no result and a later save creates a new one.
            var filter = request.Filter();
            filter &= Exp.Eq(ContactDetail.Property.ContactId.ToString(), Id);
            filter &= Exp.Eq(ContactDetail.Property.IsDeleted.ToString(), false);
            request.Filter(filter);
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;

        }
        /// <summary>
        /// Looks up a contact detail by its own primary key, not by contact.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailByIdAsync(SelectRequest request, long ContactDetailId)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(ContactDetail.Property.ContactDetailId.ToString(), ContactDetailId);
            request.Filter(filter);
            var ContactDetailInfo = await GetSingleAsync<ContactDetail>(request);
            return ContactDetailInfo;
        }
        /// <summary>
        /// Save Contact Details
        /// </summary>
        /// <param name="request"></param>
        /// <param name="obj"></param>
        /// <returns>If Success returns ActionResponse<ContactDetail></returns>
        /// <exception cref="Exception"></exception>
        public async Task<ActionResponse<ContactDetail>> SaveContactDetailsAsync(ActionRequest request, Requests.ContactDetail obj)
        {
            // An existing undeleted detail row for the contact decides whether this is an update.
            // When that row has the credit limit override set, its stored limit and flags replace
            // the values in the request.
            try
            {
                // Every read and the write below run on request.Transaction, so the lookup and the
                // save see the same data.
                using (var requestTrans = await request.BeginTransactionAsync())
                {
                    // A separate select request is used so the filters built by the lookups do not
                    // end up on the caller's action request.
                    var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                    var cont = await GetContactDetailAsync(rrequest, obj.ContactId,obj.CreditRuleId);
                    // GetContactDetailAsync left its ContactId and IsDeleted conditions on
                    // rrequest. Clearing them lets the entity load and the read-back below start
                    // from an empty filter.
                    rrequest.Filter(null);
                    if(cont.Result!=null)
                    {

                        // When the stored row has IsOverrideCreditLimit equal to 1, its credit
                        // limit, override flag and IsAutomated value replace the incoming ones.
                        // For example, a stored limit of 50000 with override 1 keeps 50000 even if
                        // the caller sent 20000.
                        if (cont.Result.IsOverrideCreditLimit==1)
                        {
                            obj.IsOverrideCreditLimit = cont.Result.IsOverrideCreditLimit;
                            obj.CreditLimit =cont.Result.CreditLimit;
                            // Within this branch the override flag is 1, so CreditRuleId is always
                            // set to 0, which detaches the contact from any credit rule.
                            if (cont.Result.IsOverrideCreditLimit == 1) obj.CreditRuleId = 0 ;
                            else obj.CreditRuleId = cont.Result.CreditRuleId;
                            obj.IsAutomated = cont.Result.IsAutomated;
                        }
                        // The stored row's id is copied even when there is no override, so a
                        // contact with an undeleted detail row is updated rather than given a
                        // second row.
                        obj.ContactDetailId = cont.Result.ContactDetailId;
                    }
                   
                    ContactDetailEntity entity;
                    // An id of 0 means no stored row was found and the caller supplied none, so a
                    // new entity is created. Otherwise the existing entity is loaded and all its
                    // fields are overwritten.
                    if (obj.ContactDetailId == 0)
                    {
                        entity = new ContactDetailEntity()
                        {
                            __IsNewEntity = true,
                        };
                       
                    }
                    else
                    {
                        // The entity is loaded before its fields are assigned so that properties
                        // this method does not set keep their stored values.
                        entity = await _repository.GetAsync<ContactDetailEntity>(rrequest, obj.ContactDetailId);
                        entity.__IsNewEntity = false;
                    }
                    // Every saved field comes from obj, after the override merge above, so a null
                    // CreditLimit from the caller is written as null.
                    entity.__Id = obj.ContactDetailId;
                    entity.ContactId = obj.ContactId;
                    entity.CreditLimit = obj.CreditLimit;
                    entity.PaymentTermId = obj.PaymentTermId;
                    entity.LedgerId = obj.LedgerId;
                    entity.TinNo = obj.TinNo;
                    entity.TinDate = obj.TinDate;
                    entity.ITDate = obj.ITDate;
                    entity.ITNo = obj.ITNo;
                    entity.CSTNo = obj.CSTNo;
                    entity.CSTDate = obj.CSTDate;
                    entity.CreditRuleId = obj.CreditRuleId;
                    entity.GstNo = obj.GstNo;
                    entity.PanNo = obj.PanNo;
                    entity.IsAutomated = obj.IsAutomated;
                    entity.IsExcluded = obj.IsExcluded;
                    entity.IsOverrideCreditLimit = obj.IsOverrideCreditLimit;
                    // The save goes through the action request, which carries the transaction
                    // opened above.
                    var data = await _repository.SaveAsync(request, entity);
                    // The commit happens only when this call opened the transaction. When the
                    // caller passed one in, the caller commits it.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    var orgDetailInfo = new SelectResponse<ContactDetail>();
                    // The saved row is read back only when the entity has a non-zero id. The read
                    // uses the id that SaveAsync returned, so the response holds the values as
                    // stored, including the contact and SPOC names.
                    if (entity.__Id != 0)
                    {
                        orgDetailInfo = await GetContactDetailByIdAsync(rrequest, data.Result.__Id);
                    }
                    // The response copies a subset of the stored row. GstNo and
                    // IsOverrideCreditLimit are not copied.
                    ContactDetail sinfo = new ContactDetail()
                    {
                        ContactId = orgDetailInfo.Result.ContactId,
                        ContactName = orgDetailInfo.Result.ContactName,
                        SpocId = orgDetailInfo.Result.SpocId,
                        SpocName = orgDetailInfo.Result.SpocName,
                        CreditLimit = orgDetailInfo.Result.CreditLimit,
                        PaymentTermId = orgDetailInfo.Result.PaymentTermId,
                        TaxTypeId = orgDetailInfo.Result.TaxTypeId,
                        LedgerId = orgDetailInfo.Result.LedgerId,
                        TinNo = orgDetailInfo.Result.TinNo,
                        TinDate = orgDetailInfo.Result.TinDate,
                        ITDate = orgDetailInfo.Result.ITDate,
                        ITNo = orgDetailInfo.Result.ITNo,
                        CSTNo = orgDetailInfo.Result.CSTNo,
                        CSTDate = orgDetailInfo.Result.CSTDate,
                        CreditRuleId = orgDetailInfo.Result.CreditRuleId,
                        PanNo = orgDetailInfo.Result.PanNo,
                        PaymentTermName = orgDetailInfo.Result.PaymentTermName,
                        IsAutomated = orgDetailInfo.Result.IsAutomated,
                        IsExcluded = orgDetailInfo.Result.IsExcluded,
                    };
                    // The message text is fixed whether the row was inserted or updated.
                    return ActionResponse<ContactDetail>.CreateSuccessResponse("Organization Details saved successfully", sinfo);
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }
        /// <summary>
        /// Returns the credit rules that have the given status. When CreditRuleId is non-zero, the
        /// results are narrowed to that one rule.
        /// </summary>
        public async Task<SelectResponse<List<CreditRule>>> GetCreditRulesAsync(SelectRequest request, long StatusId, long CreditRuleId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(CreditRule.properties.StatusId.ToString(), StatusId);
            // The caller's request keeps only the status condition. The full expression, including
            // any rule id, is passed to a fresh request below.
            request.Filter(exp);
            if (CreditRuleId != 0)
                exp &= Exp.Eq(CreditRule.properties.CreditRuleId.ToString(), CreditRuleId);
            // The fresh request copies the transaction and identity, so the query runs under the
            // same caller and session.
            var rrequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            rrequest.Filter(exp);
            var infoList = await GetListAsync<CreditRule>(rrequest);
            return infoList;
        }
        /// <summary>
        /// Matches the contact's detail row without checking IsDeleted, so a soft-deleted row can
        /// be returned here, unlike the three-argument overload.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailAsync(SelectRequest request, long Id)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(ContactDetail.Property.ContactId.ToString(), Id);
            request.Filter(filter);
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;

        }



        /// <summary>
        /// Finds an undeleted detail row attached to the credit rule that is neither automated nor
        /// overridden. Those two flags mark rows whose limit the rule should not drive. For
        /// example, a row with IsAutomated equal to 1 is skipped.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetContactDetailByCreditRuleIdAsync(SelectRequest request, long CreditRueId)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(ContactDetail.Property.CreditRuleId.ToString(), CreditRueId);
            filter &= Exp.Eq(ContactDetail.Property.IsDeleted.ToString(), 0);
            // Negated equality keeps rows whose flag is 0 or any value other than 1.
            filter &= !Exp.Eq(ContactDetail.Property.IsAutomated.ToString(), 1);
            filter &= !Exp.Eq(ContactDetail.Property.IsOverrideCreditLimit.ToString(), 1);
            request.Filter(filter);
            var List = await GetSingleAsync<ContactDetail>(request);
            return List;

        }
        /// <summary>
        /// Sets only the credit limit of the detail row with the given id, inside a transaction. A
        /// null Amount stores a null limit.
        /// </summary>
        public async Task<ActionResponse> UpdateContactDetailAsync(ActionRequest request, Int64 Id, Decimal? Amount)
        {
            ActionResponse act = new ActionResponse();
            using (var transaction = await request.BeginTransactionAsync())
            {
                // The entity is loaded through the same transaction that the save then uses.
                var srequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                ContactDetailEntity? conentity = null;
                if (Id != 0)
                {
                    conentity = await _repository.GetAsync<ContactDetailEntity>(srequest, Id);
                }
                conentity!.CreditLimit = Amount;
                // Marking the entity as not new makes SaveAsync update the loaded row.
                conentity.__IsNewEntity = false;
                conentity.__Id = Id;
                var data = await _repository.SaveAsync(request, conentity);
                // As in SaveContactDetailsAsync, the commit happens only when this call opened the
                // transaction.
                if (transaction.StartedLocal) await request.CommitTransactionAsync();
                act.Result = data.Result;
            }
            return act;
            
        }
        /// <summary>
        /// Returns every detail row linked to the credit rule, whatever its deleted, automated or
        /// override flags.
        /// </summary>
        public async Task<SelectResponse<List<ContactDetail>>> GetContactDetailByCreditAsync(SelectRequest request,long CreditRuleId)
        {
            var filter = request.Filter();
            filter &= Exp.Eq(ContactDetail.Property.CreditRuleId.ToString(), CreditRuleId);
            request.Filter(filter);
            var List = await GetListAsync<ContactDetail>(request);
            return List;

        }
        public async Task<ActionResponse> UpdateCreditLimitRauleAsync(ActionRequest areq,long CreditRuleId)
        {
            return null;
        }
        /// <summary>
        /// This method is used to get the Contact Defaults that are not deleted
        /// </summary>
        /// <param name="srequest">Select request</param>
        /// <returns>List<ContactDefault> Info></returns>
        public async Task<SelectResponse<List<ContactDefault>>> GetContactDefaultAsync(SelectRequest srequest)
        {
            // Adds only the not-deleted condition, so any other conditions already on the
            // request's filter decide which defaults are listed.
            var sreq = srequest.Filter();
            sreq &= Exp.Eq(ContactDefault.Property.IsDeleted.ToString(), false);
            srequest.Filter(sreq);
            var info = await GetListAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// This method is used to get the Contact Default based on ContactId and LobId
        /// </summary>
        /// <param name="srequest">Select request</param>
        /// <param name="ContactId">Is ContactId is the Id of the contact</param>
        /// <param name="LobId">Is LobId is the Id of the LOB module</param>
        /// <returns>ContactDefault Info</returns>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest srequest,long ContactId,long LobId,long PaymentTermRuleId)
        {
            // Narrows to the undeleted default for one contact and one LOB. This assumes at most
            // one such row, since only a single result is returned.
            var sreq = srequest.Filter();
            sreq &= Exp.Eq(ContactDefault.Property.IsDeleted.ToString(), false);
            sreq &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            sreq &= Exp.Eq(ContactDefault.Property.LobId.ToString(), LobId);
            srequest.Filter(sreq);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// This method is used to get the Contact Default that is not excluded from price codes
        /// </summary>
        /// <param name="srequest">Select request</param>
        /// <param name="OrganizationId">Is OrganizationId is the Id of the contact</param>
        /// <param name="LobId">Is LobId is the Id of the LOB module</param>
        /// <returns>ContactDefault Info</returns>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultByPriceCodeIdAsync(SelectRequest srequest, long OrganizationId, long LobId, long PriceCodeRuleId)
        {
            // Matches the contact's default for the LOB only when that default is not excluded
            // from price codes. An excluded default reads as no result.
            var sreq = srequest.Filter();

            sreq &= Exp.Eq(ContactDefault.Property.IsPriceCodeExcluded.ToString(), false);
            sreq &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), OrganizationId);
            sreq &= Exp.Eq(ContactDefault.Property.LobId.ToString(), LobId);
            srequest.Filter(sreq);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// Returns the contact's default whose LobId is 0 and that is not excluded from order
        /// approval.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultsAsync(SelectRequest srequest, long ContactId,long LobId,long OrderApprovalRuleId)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            // The LOB condition is the constant 0, so only the LobId 0 row for the contact can
            // match.
            expcol &= Exp.Eq(ContactDefault.Property.LobId.ToString(), 0);
            expcol &= Exp.Eq(ContactDefault.Property.IsOrderApprovalExcluded.ToString(), false);
            srequest.Filter(expcol);
            var info=await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// All four values are matched exactly. Passing true or false for IsOrderApprovalExcluded
        /// checks for an excluded or an included row for the same rule, LOB and contact.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetContactexcludedcontactAsync(SelectRequest srequest,long OrderApprovalRuleId,long LobId, Boolean IsOrderApprovalExcluded,long ContactId)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.OrderApprovalRuleId.ToString(), OrderApprovalRuleId);
            expcol &= Exp.Eq(ContactDefault.Property.LobId.ToString(), LobId);
            expcol &= Exp.Eq(ContactDefault.Property.IsOrderApprovalExcluded.ToString(), IsOrderApprovalExcluded);
            expcol &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            srequest.Filter(expcol);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// Lists every contact default under the payment term rule that has the given exclusion
        /// flag, across all contacts and LOBs.
        /// </summary>
        public async Task<SelectResponse<List<ContactDefault>>> GetpaymenttermexcludedcontactAsync(SelectRequest srequest, long PaymentTermRuleId, Boolean IsPaymentTermExcluded)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.PaymentTermRuleId.ToString(), PaymentTermRuleId);
            expcol &= Exp.Eq(ContactDefault.Property.IsPaymentTermExcluded.ToString(), IsPaymentTermExcluded);
            srequest.Filter(expcol);
            var info = await GetListAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// The single-row overload adds LOB and contact conditions, so it tests one contact's
        /// exclusion state for the rule in one LOB.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetpaymenttermexcludedcontactAsync(SelectRequest srequest,long contactid, long PaymentTermRuleId, Boolean IsPaymentTermExcluded, long lobid)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.PaymentTermRuleId.ToString(), PaymentTermRuleId);
            expcol &= Exp.Eq(ContactDefault.Property.LobId.ToString(), lobid);
            expcol &= Exp.Eq(ContactDefault.Property.IsPaymentTermExcluded.ToString(), IsPaymentTermExcluded);
            expcol &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), contactid);
            srequest.Filter(expcol);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// Same shape as the payment term check, applied to the price code rule and its exclusion
        /// flag.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetpriccodeexcludedcontactAsync(SelectRequest srequest, long contactid, long PriceCodeRuleId, Boolean PriceCodeExcluded, long lobid)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.PriceCodeRuleId.ToString(), PriceCodeRuleId);
            expcol &= Exp.Eq(ContactDefault.Property.LobId.ToString(), lobid);
            expcol &= Exp.Eq(ContactDefault.Property.IsPriceCodeExcluded.ToString(), PriceCodeExcluded);
            expcol &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), contactid);
            srequest.Filter(expcol);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }
        /// <summary>
        /// Returns the contact's default for the LOB only when that default is not excluded from
        /// price codes.
        /// </summary>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultIdAsync(SelectRequest srequest, long ContactId,long LobId,long PriceCodeRuleId)
        {
            var expcol = srequest.Filter();
            expcol &= Exp.Eq(ContactDefault.Property.ContactId.ToString(), ContactId);
            expcol &= Exp.Eq(ContactDefault.Property.LobId.ToString(), LobId);
            expcol &= Exp.Eq(ContactDefault.Property.IsPriceCodeExcluded.ToString(), false);
            srequest.Filter(expcol);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;

        }
        /// <summary>
        /// This method is used to get a Contact Default
        /// </summary>
        /// <param name="srequest">Select request</param>
        /// <param name="Id">Is Id is the Id of the ContactDefault module</param>
        /// <returns>ContactDefault Info</returns>
        public async Task<SelectResponse<ContactDefault>> GetContactDefaultAsync(SelectRequest srequest, long Id)
        {
            // Looks up a contact default by its own primary key.
            var req = srequest.Filter();
            req &= Exp.Eq(ContactDefault.Property.ContactDefaultId.ToString(), Id);
            srequest.Filter(req);
            var info = await GetSingleAsync<ContactDefault>(srequest);
            return info;
        }

        public async Task<SelectResponse<CreditRule>> GetCreditRuleAsync(SelectRequest request, long Id)
        {
            // The request's existing filter is dropped first, so any earlier conditions cannot
            // narrow this lookup by id.
            request.Filter(null);
            var filter = request.Filter();
            filter &= Exp.Eq(CreditRule.properties.CreditRuleId.ToString(), Id);
            request.Filter(filter);
            var info = await GetSingleAsync<CreditRule>(request);
            return info;
        }
        [ActionMethod(AppName = "transact", PackageName = "galmelio", UniqueName = "unibase_transact_savecreditlimitruledefaultcontact",
       ApiName = "save creditlimitruledefaultcontact", MethodName = "savecreditimitruledefaultcontact",
       Description = "save creditlimitruledefaultcontact", ModuleName = "automationrules")]
        public async Task<ActionResponse> SaveCreditLimitRuleDetailtContactAsync(ActionRequest arequest, Galmelio.Transact.Automation.Requests.ContactDetail model)
        {
            // One select request on the action's transaction serves both lookups below.
            SelectRequest sreq = new SelectRequest(arequest.Transaction);
            SelectResponse<ContactDetail> orgDetailInfo = new SelectResponse<ContactDetail>();
            // When a row is found for the contact, its IsAutomated value is kept. When none is
            // found, the contact starts as automated with no override.
            SelectResponse<ContactDetail> OrderDetail = await GetdetailsByIdAsync(sreq, model.ContactId);
            if (OrderDetail.Result != null)
                model.IsAutomated = OrderDetail.Result.IsAutomated;
            else
            {
                model.IsAutomated = 1;
                model.IsOverrideCreditLimit = 0;
            }
            // The detail lookup ignores IsDeleted, so a soft-deleted row still supplies
            // ContactDetailId. SaveContactDetailsAsync then sets its own id from an undeleted row
            // only.
            SelectResponse<ContactDetail> orderdetailinfo = await GetContactDetailAsync(sreq, model.ContactId);
            if (orderdetailinfo.Result != null)
                model.ContactDetailId = orderdetailinfo.Result.ContactDetailId;

            // With no stored row and a non-zero limit, a new row is saved and included. For
            // example, ContactDetailId 0 with CreditLimit 25000 inserts a row with IsExcluded
            // false.
            if (model.ContactDetailId == 0 && model.CreditLimit != null && model.CreditLimit != 0)
            {
                
                model.IsExcluded = false;
                return await this.SaveContactDetailsAsync(arequest, model);
            }
            else if (model.ContactDetailId == 0 && model.CreditLimit == null)
            {
                // With no stored row and no limit, nothing is saved and a success response with
                // this message is returned.
                return ActionResponse.CreateSuccessResponse("CreditLimit is empty");

            }
            else if (model.ContactDetailId == 0)
            {
                // This case is reached only when ContactDetailId is 0 and CreditLimit is 0. A row
                // with a zero limit is saved and included.
                model.IsExcluded = false;
                return await this.SaveContactDetailsAsync(arequest, model);

            }
            else if (model.ContactDetailId != 0 && model.CreditLimit != null && model.CreditLimit != 0)
            {
                // With an existing row and a non-zero limit, the row is updated and marked as
                // included.
                model.IsExcluded = false;
                return await this.SaveContactDetailsAsync(arequest, model);
            }
            else if (model.ContactDetailId != 0 && model.CreditLimit == null)
            {
                // With an existing row and a null limit, the row is kept but marked excluded with
                // a null limit. For example, ContactDetailId 7 with no limit saves IsExcluded
                // true.
                model.IsExcluded = true;
                model.CreditLimit = null;
                return await this.SaveContactDetailsAsync(arequest, model);
            }
            else
            {
                // This case is reached only when there is an existing row and CreditLimit is 0.
                // The row is updated with a zero limit and stays included.
                model.IsExcluded = false;
                return await this.SaveContactDetailsAsync(arequest, model);
            }
        }


    }

}
