/*
 * Saves contact default rows for the payment-term and price-code automation rules, with each
 * public entry point running inside a request transaction. When the model's ContactIds holds a
 * comma-separated list, each contact goes through one of three branches. An automated,
 * non-excluded rule deletes the contact's exclusion row and updates its matching rows with raw
 * SQL. An excluded rule writes an exclusion row and then calls the price-list manager's
 * ConfigureAsync. Any other rule saves through SaveContactDefaultAsync. Without ContactIds, a
 * single row is saved for model.ContactId. GetPriceCodeRuleAsync supplies the PriceCodeId and
 * LobId that the price-code paths copy onto rows.
 */
using System;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Security;
using Unibase.Security.Principal;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Expressions;
using Galmelio.Transact.PriceLists.Requests;
using System.Linq;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.CRM;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Entities;
using ContactDefault = Galmelio.Transact.PriceLists.Requests.ContactDefault;

namespace Galmelio.Transact.Automation.Managers{
	internal partial class RuleManager : BaseManager, IRuleManager{
		/// <summary>
		/// Exposed as an action API for payment-term rules; it stops at the first failed save,
		/// rolls back and returns that failure.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "save paymenttermruledefaultcontact", AppName = "transact", Description = "save paymenttermruledefaultcontact", UniqueName = "unibase_transact_savpaymenttermruledefaultcontact", MethodName = "savepaymenttermruledefaultcontact", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> SavePaymentTermRuleDefaultContactAsync(ActionRequest req, ContactDefault model){
		// If the caller already holds a transaction, StartedLocal is false and the commit or
		// rollback is left to that caller.
		using(RequestTransaction requestTrans = await req.BeginTransactionAsync()){
        	try{
				// The raw delete and update statements below go through this context, not the
				// repository.
				var dbcon = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
				var manager = DependencyConfig.Resolve<IPriceListManager>();
				// Only the save and rule branches reassign result; the automated SQL branch leaves
				// the value from the previous contact in place for the failure checks.
				var result = new ActionResponse<PriceLists.Infos.ContactDefault>();
				var requestObject = new ContactDefault();
				// Built on req.Transaction so that the lookups and raw SQL run in the same
				// transaction as the saves.
				var selectRequest = new SelectRequest(req.Transaction) {
					Identity = req.Identity,
				};
				// A null ContactIds falls through to the single-contact path, which uses
				// model.ContactId and model.LobId.
				if(model.ContactIds != null)
                {
					// Each piece goes through Convert.ToInt64, so "12,15" processes contacts 12
					// and 15; a non-numeric or empty piece throws, and the catch rolls back.
					var contactids = model.ContactIds.Split(',');
					foreach (string contact in contactids)
					{
						// A fresh object per contact copies the shared model fields; LobId is not
						// set here and is filled per LOB in the last branch.
						requestObject = new ContactDefault()
						{
							ContactDefaultId = model.ContactDefaultId,
							PaymentTermRuleId = model.PaymentTermRuleId,
							ContactId = Convert.ToInt64(contact),
							PaymentTermId = model.PaymentTermId,
							PaymentTermPortalId = model.PaymentTermPortalId,
							PriceCodeId = model.PriceCodeId,
							ManualPaymentTerm = model.ManualPaymentTerm,
							IsPaymentTermAutomated = model.IsPaymentTermAutomated,
							IsPaymentTermExcluded = model.IsPaymentTermExcluded,
						};
						var paymentid = "Galmelio_Extension_Transact_Automation_App_PaymentTermRule";
						if (model.IsPaymentTermAutomated == 1 && model.IsPaymentTermExcluded != true)
						{
							// The update below reads PaymentTermId and LobId from this row, so
							// ContactDefaultId must name an existing row.
							var tt = await GetContactDefaultAsync(selectRequest, requestObject.ContactDefaultId);
							// The contact's payment-term exclusion row with this ContactDefaultId
							// is removed before its remaining rows are updated.
							var sql = "delete from GalmelioTransact_ContactDefault where ContactId= " + requestObject.ContactId.ToString() + " and IsPaymentTermExcluded=true and ContactDefaultId=" + requestObject.ContactDefaultId.ToString();
							await dbcon.ExecuteAsync(GetConnectionAsync(selectRequest), sql, Unibase.Data.Enums.InstructionType.Text);
							// Only rows for the same contact and LOB that are excluded from
							// neither payment term nor price code receive the rule's ids.
							var sql1 = "update GalmelioTransact_ContactDefault set IsPaymentTermExcluded=false,PaymentTermRuleId=" + Convert.ToInt64(requestObject.PaymentTermRuleId).ToString() + ",PaymentTermId=" + tt.Result.PaymentTermId.ToString() + ",LobId=" + tt.Result.LobId.ToString() + " where ContactId=" + requestObject.ContactId.ToString() + " and LobId=" + tt.Result.LobId.ToString()+" and IsPaymentTermExcluded=false and IsPriceCodeExcluded=false and IsPaymentTermExcluded=false";
							await dbcon.ExecuteAsync(GetConnectionAsync(selectRequest), sql1, Unibase.Data.Enums.InstructionType.Text);
						}

						else if (model.IsPaymentTermExcluded)
						{
							// ConfigureAsync receives the whole ContactIds list, so it runs once
							// per contact, each time with every contact.
							result = await AddRuleAsync(req, Convert.ToInt64(contact), model.PaymentTermRuleId, false, model.ContactDefaultId);
							var UniqueId = "Galmelio_Extension_Transact_Automation_RuleProvider_PaymentTermRule";
							await manager.ConfigureAsync(selectRequest, model.ContactIds, "PaymentTerm Rule");
						}
						else
						{
							// One row is saved per LOB; for LobIds "3,4" the same object is saved
							// twice with LobId 3 and then 4. A null LobIds saves nothing for this
							// contact.
							if (model.LobIds != null)
							{								
								var LobIds = model.LobIds.Split(',');
								foreach (var LobId in LobIds)
								{
									requestObject.LobId = Convert.ToInt64(LobId);
									result = await SaveContactDefaultAsync(req, requestObject, paymentid);
									// Leaves the LOB loop at the first failure so that the outer
									// check sees it.
									if (result.Status == ResponseStatus.Failed) break;
								}
							}
						}
						// Also leaves the contact loop, so later contacts are not processed after
						// a failure.
						if (result.Status == ResponseStatus.Failed) break;
					}
				}
                else
                {
					var paymentid = "Galmelio_Extension_Transact_Automation_App_PaymentTermRule";
					// Unlike the list path, this object carries OrderApprovalRuleId and
					// model.LobId directly.
					requestObject = new ContactDefault()
					{
						PaymentTermRuleId = model.PaymentTermRuleId,
						ContactId = model.ContactId,
						LobId = model.LobId,
						PaymentTermId = model.PaymentTermId,
						PaymentTermPortalId = model.PaymentTermPortalId,
						PriceCodeId = model.PriceCodeId,
						OrderApprovalRuleId = model.OrderApprovalRuleId,
						ManualPaymentTerm = model.ManualPaymentTerm,
						IsPaymentTermAutomated = model.IsPaymentTermAutomated,
						IsPaymentTermExcluded = model.IsPaymentTermExcluded,
					};
					result = await SaveContactDefaultAsync(req, requestObject, paymentid);
				}
                // The loop stops at the first failed save, so the check sees that failure.
                if (result.Status == ResponseStatus.Failed)
                {
					if (requestTrans.StartedLocal) await req.RollbackTransactionAsync();   
					// The caller gets the failed response.
					return result;
				}
				// Commits only when the transaction began here; success returns an empty response
				// rather than the save result.
				if (requestTrans.StartedLocal) await req.CommitTransactionAsync();            
				return new ActionResponse();
			}
            catch(Exception ex){
				// Any exception, including a bad contact or LOB id, undoes the deletes, updates
				// and saves made so far.
				if (requestTrans.StartedLocal) await req.RollbackTransactionAsync();       
				throw ex;
			}
}
		}
		/// <summary>
		/// Loads one price code rule by id. The id condition is AND-combined with the request's
		/// existing filter and stored back on that request, so it stays in force for later queries
		/// made with the same request.
		/// </summary>
		public async Task<SelectResponse<PriceCodeRule>> GetPriceCodeRuleAsync(SelectRequest request, long Id)
        {
			var filter = request.Filter();
			filter &= Exp.Eq(PriceCodeRule.Property.PriceCodeRuleId.ToString(), Id);
			request.Filter(filter);
			var info = await GetSingleAsync<PriceCodeRule>(request);
			return info;
        }
        /// <summary>
        /// Writes a price-code exclusion row for one contact, using the rule's LOB and price code.
        /// With IsDelete set, it commits and returns success without loading the rule.
        /// </summary>
        public async Task<ActionResponse<PriceLists.Infos.ContactDefault>> AddPriceCodeRuleAsync(ActionRequest request, long contactid, long? pricecoderuleid,bool IsDelete,long contactdefaultid)
        {
            try
            {
				using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
				{
					var selectRequest = new SelectRequest(request.Transaction)
					{
						Identity = request.Identity,
					};
					if (IsDelete)
					{
						var sql = "update GalmelioTransact_ContactDefault set PriceCodeId=0,PriceCodeRuleId=0,IsPriceCodeAutomated=1,IsPriceCodeExcluded=0 where ContactDefaultId=" + contactdefaultid.ToString();
						if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
						return ActionResponse<PriceLists.Infos.ContactDefault>.CreateSuccessResponse("No New Rule Applied for Customer");
					}
					var result = new ActionResponse<PriceLists.Infos.ContactDefault>();
					var ruleName = "";
					// The rule's LobId and PriceCodeId are copied onto the saved row below.
					SelectResponse<PriceCodeRule> picedcode = await GetPriceCodeRuleAsync(selectRequest, Convert.ToInt64(pricecoderuleid));
					var priceid = "Galmelio_Extension_Transact_Automation_App_PriceCodeRule";
					var entity = new ContactDefaultEntity();
					// A nonzero id that matches an existing row turns the save into an update of
					// that row; a nonzero id with no row leaves the entity as constructed.
					if (contactdefaultid != 0)
					{
						var contactdefaultInfo = await GetContactDefaultAsync(selectRequest, contactdefaultid);
						if (contactdefaultInfo.Result != null)
						{
							entity.__IsNewEntity = false;
							entity.__Id = contactdefaultid;
						}
					}
					else
					{
						entity.__IsNewEntity = true;
						entity.__Id = 0;
					}
					{
						// IsPriceCodeExcluded true marks this as an exclusion row, the kind the
						// automated branch of SavePriceCodeRuleDefaultContactAsync deletes.
						var contactDefaultRequest = new ContactDefault()
						{
							ContactId = contactid,
							LobId = Convert.ToInt64(picedcode.Result.LobId),
							PriceCodeRuleId = Convert.ToInt64(pricecoderuleid),
							PriceCodeId = picedcode.Result.PriceCodeId,
							IsPriceCodeExcluded = true,
							ManualPriceCode=false,
							IsPriceCodeAutomated=1,
						};
						entity.ContactId = contactDefaultRequest.ContactId;
						entity.LobId = contactDefaultRequest.LobId;
						entity.PriceCodeRuleId = contactDefaultRequest.PriceCodeRuleId;
						entity.PriceCodeId = contactDefaultRequest.PriceCodeId;
						entity.IsPriceCodeExcluded = contactDefaultRequest.IsPriceCodeExcluded;
						entity.ManualPriceCode = contactDefaultRequest.ManualPriceCode;
						entity.IsPriceCodeAutomated = contactDefaultRequest.IsPriceCodeAutomated;						
						// Payment-term fields are cleared, so the row carries only the price-code
						// rule.
						entity.PaymentTermPortalId = "";
						entity.PriceCodePortalId = "";
						entity.PaymentTermRuleId = 0;
						entity.PaymentTermId = 0;
						var contactdefault = await _repository.SaveAsync(request, entity);
					}
					if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
					return ActionResponse<PriceLists.Infos.ContactDefault>.CreateSuccessResponse("No New Rule Applied for Customer");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Exposed as an action API for price-code rules. Unlike the payment-term entry point, it
		/// commits and returns an empty response whatever the per-contact saves return; only an
		/// exception rolls back.
		/// </summary>
		[Unibase.Platform.DataSources.Attributes.ActionMethod(ApiName = "save pricecoderuledefaultcontact", AppName = "transact", Description = "save pricecoderuledefaultcontact", UniqueName = "unibase_transact_savepricecoderuledefaultcontact", MethodName = "savepricecoderuledefaultcontact", ModuleName = "automationrules", PackageName = "galmelio")]
		public async Task<ActionResponse> SavePriceCodeRuleDefaultContactAsync(ActionRequest request, ContactDefault model){
        using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
        {
			try
			{
				var dbcon = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Data.IDbContext>();
				var identity = request.Identity;
				var manager = DependencyConfig.Resolve<IPriceListManager>();
				var result = new ActionResponse<PriceLists.Infos.ContactDefault>();
				var requestObject = new ContactDefault();
				var selectRequest = new SelectRequest(request.Transaction)
				{
					Identity = request.Identity,
				};
				if (model.ContactIds != null)
				{
					var contactids = model.ContactIds.Split(',');
					foreach (string contact in contactids)
					{
						// LobId comes from the model here, so each contact gets one save rather
						// than one per LOB.
						requestObject = new ContactDefault()
						{
							ContactDefaultId = model.ContactDefaultId,
							PriceCodeRuleId = model.PriceCodeRuleId,
							ContactId = Convert.ToInt64(contact),
							LobId = model.LobId,
							PriceCodePortalId = model.PriceCodePortalId,
							PriceCodeId = model.PriceCodeId,
							OrderApprovalRuleId = model.OrderApprovalRuleId,
							ManualPriceCode = model.ManualPriceCode,
							IsPriceCodeAutomated = model.IsPriceCodeAutomated,
							IsPriceCodeExcluded = model.IsPriceCodeExcluded,
						};
						var priceid = "Galmelio_Extension_Transact_Automation_App_PriceCodeRule";
						if (model.IsPriceCodeAutomated == 1 && model.IsPriceCodeExcluded != true)
						{
							// Price-code exclusion rows for this contact and ContactDefaultId are
							// deleted first.
							var sql = "delete from GalmelioTransact_ContactDefault where ContactId= " + Convert.ToInt64(contact).ToString() + " and IsPriceCodeExcluded=true and contactdefaultid=" + model.ContactDefaultId.ToString();
							await dbcon.ExecuteAsync(GetConnectionAsync(selectRequest), sql, Unibase.Data.Enums.InstructionType.Text);
							// Supplies the PriceCodeId and LobId written by the update below.
							var priccoderuledata = await GetPriceCodeRuleAsync(selectRequest, Convert.ToInt64(model.PriceCodeRuleId));
							// Only the contact's rows for the rule's LOB that are excluded from
							// neither price code nor payment term receive the rule.
							var sql2 = "update GalmelioTransact_ContactDefault set IsPriceCodeExcluded = false, PriceCodeRuleId = " + Convert.ToInt64(model.PriceCodeRuleId).ToString() + ", PriceCodeId = " + priccoderuledata.Result.PriceCodeId.ToString() + ", LobId = " + priccoderuledata.Result.LobId.ToString() + " where ContactId = " + Convert.ToInt64(contact).ToString() + " and LobId = " + priccoderuledata.Result.LobId.ToString()+ " and IsPriceCodeExcluded != true  and IsPaymentTermExcluded!= true";
							await dbcon.ExecuteAsync(GetConnectionAsync(selectRequest), sql2, Unibase.Data.Enums.InstructionType.Text);
						}
						else if (model.IsPriceCodeExcluded)
						{
							// Passes IsDelete false, so an exclusion row is written for this
							// contact.
							result = await AddPriceCodeRuleAsync(request, Convert.ToInt64(contact), model.PriceCodeRuleId, false, model.ContactDefaultId);
							var UniqueId = "Galmelio_Extension_Transact_Automation_RuleProvider_PriceCodeRule";
							await manager.ConfigureAsync(selectRequest, model.ContactIds, "PriceCode Rule");
						}
						else
						{
							// The last branch's save result is not checked before the next contact
							// is processed.
							result = await SaveContactDefaultAsync(request, requestObject, priceid);
						}
					}
				}
				else
				{
					var pricecode = "Galmelio_Extension_Transact_Automation_App_PriceCodeRule";
					// The single-contact path uses model.ContactId with the model's own LobId and
					// price-code fields.
					requestObject = new ContactDefault()
					{
						PriceCodeRuleId = model.PriceCodeRuleId,
						ContactId = model.ContactId,
						LobId = model.LobId,
						PriceCodePortalId = model.PriceCodePortalId,
						PriceCodeId = model.PriceCodeId,
						OrderApprovalRuleId = model.OrderApprovalRuleId,
						ManualPriceCode = model.ManualPriceCode,
						IsPriceCodeAutomated = model.IsPriceCodeAutomated,
						IsPriceCodeExcluded = model.IsPriceCodeExcluded,
					};
					result = await SaveContactDefaultAsync(request, requestObject, pricecode);
				}

				// Commits only when the transaction began here.
				if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
				return new ActionResponse();
			}
			catch (Exception ex)
			{
				// Undoes the SQL statements and saves from every contact processed so far, then
				// rethrows.
				if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
				throw ex;
			}
    }
		}
	}
}
