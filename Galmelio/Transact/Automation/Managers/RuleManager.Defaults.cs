/*
 * Keeps the per-contact default rows of GalmelioTransact_ContactDefault, which tie a contact and a
 * line of business to a payment term, price code or order approval and to the rule that set it.
 * AddRuleAsync writes or clears the payment-term side of one row, and SaveContactDefaultAsync maps
 * a request onto a row and saves it. SaveOrderApprovalRuleDefaultContactAsync fans one request out
 * over contact and line-of-business pairs through SaveContactDefaultAsync. The methods that open a
 * transaction commit or roll back only when they started it themselves, so a caller's open
 * transaction takes in all their writes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.PriceLists.Entities;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using ContactDefault = Galmelio.Transact.PriceLists.Requests.ContactDefault;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
    {
        /// <summary>
        /// Returns price-code rules that match the caller's filter, sort and paging.
        /// </summary>
        public async Task<SelectResponse<List<PriceCodeRule>>> GetPriceCodeRulesAsync(SelectRequest srequest)
        {
            // The caller's request is passed through unchanged, so its own filter, sort and paging
            // decide which rules come back.
            return await GetListAsync<PriceCodeRule>(srequest);
        }

        /// <summary>
        /// The credit and automation details of one contact, by contact id.
        /// </summary>
        public async Task<SelectResponse<ContactDetail>> GetdetailsByIdAsync(SelectRequest request, long ContactId)
        {
            // A select request is built from the caller's and narrowed by an equality filter on
            // ContactId; GetSingleAsync then gives one row.
            var srequest = SelectRequest.FromRequest(request);
            srequest.Filter(Exp.Eq(ContactDetail.Property.ContactId.ToString(), ContactId));
            return await GetSingleAsync<ContactDetail>(srequest);
        }

        /// <summary>
        /// The payment-term counterpart of AddPriceCodeRuleAsync: writes a payment-term exclusion row
        /// for one contact, taking LobId and PaymentTermId from the rule. With IsDelete set, the
        /// row's payment-term columns are cleared instead.
        /// </summary>
        public async Task<ActionResponse<PriceLists.Infos.ContactDefault>> AddRuleAsync(ActionRequest request, long contactid, long? paymenttermruleid, bool IsDelete, long contactdefaultid)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                // Reads below are built on the request's transaction and identity, so they run
                // inside the transaction opened above.
                var selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
                // The delete path touches only the row with contactdefaultid: it zeroes the
                // payment term and its rule, sets automation back to 1 and clears the exclusion
                // flag. Price-code and order-approval columns are left as they are, and the rule
                // is never read.
                if (IsDelete)
                {
                    var update = new Unibase.Data.Sql.Update("GalmelioTransact_ContactDefault")
                        .Value("PaymentTermId", 0).Value("PaymentTermRuleId", 0).Value("IsPaymentTermAutomated", 1).Value("IsPaymentTermExcluded", false)
                        .Where(Exp.Eq("ContactDefaultId", contactdefaultid));
                    await _repository.ExecuteAsync(request, update);
                    // Commit happens only when this call opened the transaction; inside a caller's
                    // transaction the caller decides.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<PriceLists.Infos.ContactDefault>.CreateSuccessResponse("No New Rule Applied for Customer");
                }
                // A null paymenttermruleid goes through Convert.ToInt64 as 0, and the same
                // conversion is what gets stored as PaymentTermRuleId below.
                SelectResponse<PaymentTermRule> paymentTermRule = await GetPaymentTermRuleAsync(selectRequest, Convert.ToInt64(paymenttermruleid));
                // The row is inserted as new unless contactdefaultid is non-zero and that row is
                // found, in which case it is updated in place. A non-zero id with no row still
                // gives an insert with id 0.
                var entity = new ContactDefaultEntity { __IsNewEntity = true, __Id = 0 };
                if (contactdefaultid != 0)
                {
                    var contactdefaultInfo = await GetContactDefaultAsync(selectRequest, contactdefaultid);
                    if (contactdefaultInfo.Result != null)
                    {
                        entity.__IsNewEntity = false;
                        entity.__Id = contactdefaultid;
                    }
                }
                entity.ContactId = contactid;
                // LobId and PaymentTermId come from the rule, not from the caller, so the row
                // follows the rule's line of business.
                entity.LobId = Convert.ToInt64(paymentTermRule.Result.LobId);
                entity.PaymentTermRuleId = Convert.ToInt64(paymenttermruleid);
                entity.PaymentTermId = paymentTermRule.Result.PaymentTermId;
                entity.IsPaymentTermExcluded = true;
                entity.ManualPaymentTerm = false;
                entity.IsPaymentTermAutomated = 1;
                // Price-code columns are reset, so this row carries only the payment-term exclusion.
                entity.PaymentTermPortalId = "";
                entity.PriceCodePortalId = "";
                entity.PriceCodeRuleId = 0;
                entity.PriceCodeId = 0;
                var saved = await _repository.SaveAsync(request, entity);
                // A failed save rolls back only a transaction this call started, and passes the
                // repository's code and message on.
                if (saved.Status != ResponseStatus.Success)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<PriceLists.Infos.ContactDefault>.CreateErrorResponse(saved.Code, saved.Message);
                }
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<PriceLists.Infos.ContactDefault>.CreateSuccessResponse("No New Rule Applied for Customer");
            }
        }

        /// <summary>
        /// Saves one contact-default row from the request: a new row when ContactDefaultId is 0,
        /// else the row of that id. Returns the row as saved. UniqueId names the rule app the
        /// save comes from.
        /// </summary>
        public async Task<ActionResponse<PriceLists.Infos.ContactDefault>> SaveContactDefaultAsync(ActionRequest request, ContactDefault obj, string UniqueId)
        {
            var selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // A ContactDefaultId of 0 makes an insert; any other value updates that row. Null
            // portal ids are stored as empty strings, and every other field is copied from the
            // request as given.
            var entity = new ContactDefaultEntity
            {
                __IsNewEntity = obj.ContactDefaultId == 0,
                __Id = obj.ContactDefaultId,
                ContactId = obj.ContactId,
                LobId = obj.LobId,
                PaymentTermId = obj.PaymentTermId,
                PriceCodeId = obj.PriceCodeId,
                OrderApprovalId = obj.OrderApprovalId,
                PaymentTermPortalId = obj.PaymentTermPortalId ?? "",
                PriceCodePortalId = obj.PriceCodePortalId ?? "",
                PaymentTermRuleId = obj.PaymentTermRuleId,
                PriceCodeRuleId = obj.PriceCodeRuleId,
                OrderApprovalRuleId = obj.OrderApprovalRuleId,
                ManualPaymentTerm = obj.ManualPaymentTerm,
                ManualPriceCode = obj.ManualPriceCode,
                ManualOrderApproval = obj.ManualOrderApproval,
                IsOrderApprovalAutomated = obj.IsOrderApprovalAutomated,
                IsOrderApprovalExcluded = obj.IsOrderApprovalExcluded,
                IsPaymentTermAutomated = obj.IsPaymentTermAutomated,
                IsPaymentTermExcluded = obj.IsPaymentTermExcluded,
                IsPriceCodeAutomated = obj.IsPriceCodeAutomated,
                IsPriceCodeExcluded = obj.IsPriceCodeExcluded,
            };
            // No transaction is opened here, so the save and the read-back run in whatever
            // transaction the request carries; this lets SaveOrderApprovalRuleDefaultContactAsync
            // group many saves.
            var saved = await _repository.SaveAsync(request, entity);
            if (saved.Status != ResponseStatus.Success)
                return ActionResponse<PriceLists.Infos.ContactDefault>.CreateErrorResponse(saved.Code, saved.Message);
            // The row is read back by the entity's id, so the response holds what
            // GetContactDefaultAsync returns rather than the request object.
            var info = await GetContactDefaultAsync(selectRequest, entity.__Id);
            return ActionResponse<PriceLists.Infos.ContactDefault>.CreateSuccessResponse("Contact Default Saved Successfully", info.Result);
        }

        /// <summary>
        /// The order-approval counterpart of the payment-term and price-code saves: one row per
        /// contact (ContactIds, or the single ContactId) and line of business (LobIds, or LobId).
        /// </summary>
        public async Task<ActionResponse> SaveOrderApprovalRuleDefaultContactAsync(ActionRequest sre, ContactDefault model)
        {
            using (RequestTransaction requestTrans = await sre.BeginTransactionAsync())
            {
                // This app key is what each save below receives as UniqueId.
                var approvalid = "Galmelio_Extension_Transact_Automation_App_OrderApprovalRule";
                // ContactIds and LobIds are comma-separated id lists: "12,15" becomes [12, 15]. A
                // null list falls back to the single ContactId or LobId. Entries go through
                // Convert.ToInt64, so a blank or non-numeric entry throws.
                var contactIds = model.ContactIds != null ? Array.ConvertAll(model.ContactIds.Split(','), Convert.ToInt64) : new[] { model.ContactId };
                var lobIds = model.LobIds != null ? Array.ConvertAll(model.LobIds.Split(','), Convert.ToInt64) : new[] { model.LobId };
                foreach (var contactId in contactIds)
                {
                    // Every contact is paired with every line of business: 2 contacts and 3 lines
                    // give 6 saves, each request carrying only the order-approval fields of the
                    // model.
                    foreach (var lobId in lobIds)
                    {
                        var requestObject = new ContactDefault
                        {
                            ContactDefaultId = model.ContactDefaultId,
                            ContactId = contactId,
                            LobId = lobId,
                            OrderApprovalId = model.OrderApprovalId,
                            OrderApprovalRuleId = model.OrderApprovalRuleId,
                            ManualOrderApproval = model.ManualOrderApproval,
                            IsOrderApprovalAutomated = model.IsOrderApprovalAutomated,
                            IsOrderApprovalExcluded = model.IsOrderApprovalExcluded,
                        };
                        var result = await SaveContactDefaultAsync(sre, requestObject, approvalid);
                        // The first failed save stops both loops; a transaction this call started
                        // is rolled back, which undoes the pairs already saved.
                        if (result.Status == ResponseStatus.Failed)
                        {
                            if (requestTrans.StartedLocal) await sre.RollbackTransactionAsync();
                            return ActionResponse.CreateErrorResponse(result.Code, result.Message);
                        }
                    }
                }
                // A locally started transaction is committed only after every pair has been saved.
                if (requestTrans.StartedLocal) await sre.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Order Approval Rule Contact Saved Successfully");
            }
        }
    }
}
