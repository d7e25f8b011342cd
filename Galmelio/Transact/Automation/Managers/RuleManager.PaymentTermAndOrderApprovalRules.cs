/*
 * Reapplies automation rules to contact defaults, the per-contact, per-lob rows in
 * GalmelioTransact_ContactDefault. A payment term rule is applied in two steps: first the
 * automated assignments it made are cleared, then, if the rule is active, the contacts matched by
 * its tags or tag groups get its payment term written onto each contact-lob row that is not marked
 * excluded or manual. Order approval rules can be listed or fetched by id. They can also be
 * refreshed one after another, or queued as background tasks through the reminder manager when
 * their extension app is installed. A separate action edits or deletes a single contact default's
 * order-approval flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;
using Unibase.Security;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Infos;

using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.PriceLists.Infos;
using Newtonsoft.Json;
using Unibase.Platform.Reminders.Managers;
using Unibase.Core.Helpers;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.CRM.Contacts.Managers;

namespace Galmelio.Transact.Automation.Managers
{
	internal partial class RuleManager : BaseManager, IRuleManager
	{
         /// <summary>
         /// Refreshes one payment term rule by clearing and then reassigning. A ContactId of 0
         /// processes every matching contact, while a non-zero ContactId limits both steps to that
         /// contact. The success response does not depend on the results of the clearing update or
         /// of the saves.
         /// </summary>
         public async Task<ActionResponse> RefreshPaymentTermRulesAsync(ActionRequest request,PaymentTermRule PtrInfo,long ContactId)
		{
			IOrganizationManager _organizationManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
			// Used below to read a contact's existing default row for a given lob.
			IContactDetailManager _contactDetailManager = Unibase.Dependency.DependencyConfig.Resolve<IContactDetailManager>();
			if (PtrInfo == null)
			{
				return ActionResponse.CreateErrorResponse("1", "Payment Term Rule not found");
			}
			// Tag lists are stored pipe-delimited, so converting them and trimming the outer
			// commas turns "|12|15|" into "12,15" for the Split below.
			string includedTags = PtrInfo.IncludedTags;
			if (!string.IsNullOrEmpty(includedTags))
			{
				includedTags = includedTags.Replace('|', ',').Trim(',');
			}
			string excludedTags = PtrInfo.ExcludedTags;
			if (!string.IsNullOrEmpty(excludedTags))
			{
				excludedTags = excludedTags.Replace('|', ',').Trim(',');
			}
			string TagLobs = PtrInfo.TagLobIds;
			if(!string.IsNullOrEmpty(TagLobs))
            {
				TagLobs= TagLobs.Replace('|', ',').Trim(',');
            }
			// A single "0" is treated like no value, so an unset list ends as "" and contributes
			// no ids.
			if (includedTags == "0" || string.IsNullOrEmpty(includedTags))
			{
				includedTags = "";
			}
			if (excludedTags == "0" || string.IsNullOrEmpty(excludedTags))
			{
				excludedTags = "";
			}
			if (TagLobs == "0" || string.IsNullOrEmpty(TagLobs))
			{
				TagLobs = "";
			}
			// Collects the contact-lob pairs found by the matching query. It stays empty when the
			// rule is inactive or has no tags, and then only the clearing step has any effect.
			var contactDefaults = new SelectResponse<List<ContactDefault>>()
			{
				Result = new List<ContactDefault>()
			};

			SelectRequest srequest = SelectRequest.FromRequest(request);
			Exp exp = srequest.Filter();

			#region To Remove Automated PaymentTerm  if not inside the Filters

			// The clearing step zeroes PaymentTermRuleId and PaymentTermId on rows this rule set
			// automatically, leaving excluded, manually set or non-automated rows untouched. It
			// runs for inactive rules too, which therefore just lose their assignments.
			long PaymentTermRuleId = PtrInfo.PaymentTermRuleId;
			var _values = new Dictionary<string, object>
			{
				{ "PaymentTermRuleId",0 },
				{ "PaymentTermId",0 }
			};

			var updateQry = new Update("GalmelioTransact_ContactDefault")
				.Values(_values).Where(Exp.Eq("PaymentTermRuleId",PaymentTermRuleId, "PaymentTermRuleId_1") & Exp.Eq("IsPaymentTermExcluded",false) & Exp.Eq("ManualPaymentTerm",false) & Exp.Eq("IsPaymentTermAutomated", 1));

			// Reissues the Where with the same rule conditions plus the ContactId match.
			if (ContactId != 0)
			{
				updateQry = updateQry.Where(Exp.Eq("PaymentTermRuleId", PaymentTermRuleId, "PaymentTermRuleId_1") & Exp.Eq("ContactId",ContactId) & Exp.Eq("IsPaymentTermExcluded", false) & Exp.Eq("ManualPaymentTerm", false) & Exp.Eq("IsPaymentTermAutomated", 1));
			}
			var updateResult = await _repository.ExecuteAsync(
							request,
							updateQry);

			#endregion

			#region To Update and Insert contacts into Required Lob after Based on Rule

			// Only a rule with StatusId 1 reassigns. Dropping empty entries matters because
			// splitting "" yields one empty string.
			if (PtrInfo.StatusId == 1)
			{
				string[] includedTags_Array = includedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
				string[] excludedTags_Array = excludedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
				string[] TagsLobs_Array = TagLobs.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
				// Matching runs if the rule has included tags or tag-group ids; excluded tags
				// alone never trigger it.
				if (includedTags_Array.Length > 0 ||(TagsLobs_Array.Length>0 && TagLobs != "0"))
				{
					// The base query returns distinct contact-lob pairs where a contact's tag
					// belongs to a tag group tied to a lob, so one contact can yield several lobs.
					Select qryContacts = new Select()
					   .From("galmeliocrm_contacts c")
					   .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("c.contactid", "ti.refid"))
					   .InnerJoin("unibasecmn_tags t", Exp.EqColumns("t.tagid", "ti.tagid"))
					   .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "t.taggroupid"))
					   .Columns("c.contactid, l.lobid").Distinct();

					if (includedTags_Array.Length > 0)
					{
						if (includedTags_Array.Length > 0)
						{
							// long.Parse throws on any entry that is not an integer, ending the
							// method after the clearing update has already run.
							long[] includedTags_Ids = Array.ConvertAll(includedTags_Array, s => long.Parse(s));
							// Matches a listed tag or any tag whose parent is listed, so included
							// "12" also matches the children of tag 12 recorded in
							// unibasecmn_tagparents.
							Select q1 = new Select().From(new[] { "unibasecmn_tagparents" }).Where(Exp.In("parentid", includedTags_Ids)).Columns("tagid");
							qryContacts = qryContacts.Where(Exp.In("ti.tagid", q1) | Exp.In("ti.tagid", includedTags_Ids));
						}
						// Excluded tags are applied only inside the included-tags branch.
						if (excludedTags_Array.Length > 0)
						{
							long[] excludedTags_Ids = Array.ConvertAll(excludedTags_Array, s => long.Parse(s));
							Select q1 = new Select().From(new[] { "unibasecmn_tagparents" }).Where(Exp.In("parentid", excludedTags_Ids)).Columns("tagid");
							// q2 gives the contacts carrying an excluded tag or a child of one,
							// and q3 gives the lobs whose tag group holds such a tag.
							Select q2 = new Select().From(new[] { "unibasecmn_tagitems as internal_tagitems" }).Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("refid").Distinct();

							Select q3 = new Select().From(new[] { "unibasecmn_tagitems as internal_tagitems" }).InnerJoin("unibasecmn_tags t1", Exp.EqColumns("t1.tagid", "internal_tagitems.tagid")).InnerJoin("galmeliocmn_lobs l1", Exp.EqColumns("t1.taggroupid", "l1.taggroupid")).Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("lobid").Distinct();

							// A row is dropped only when both hold: its contact carries an
							// excluded tag and its lob is one of the excluded tags' lobs.
							qryContacts = qryContacts.Where(!Exp.In("c.contactid", q2) | !Exp.In("lobid",q3));
						}
						if (ContactId != 0)
						{
							qryContacts = qryContacts.Where(Exp.Eq("c.contactid",ContactId));
						}
					}
					// When tag-group ids are set, a new query is assigned over qryContacts, so the
					// included and excluded tag filtering above is not part of the query that
					// runs.
					if (TagsLobs_Array.Length > 0 && TagLobs != "0")
					{
						long[] TagLob_Ids = Array.ConvertAll(TagsLobs_Array, s => long.Parse(s));
						// Here a contact matches through unibasecmn_groupwisetags: each listed tag
						// group linked to the contact yields the lobs tied to that group.
						qryContacts = new Select()
						   .From("galmeliocrm_contacts c")
						   .InnerJoin("unibasecmn_groupwisetags gwt", Exp.EqColumns("c.contactid", "gwt.refid"))
						   .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "gwt.taggroupid"))
						   .Columns("c.contactid, l.lobid").Distinct();
						if (ContactId != 0)
						{
							qryContacts = qryContacts.Where(Exp.Eq("gwt.refid", ContactId) & Exp.In("gwt.taggroupid", TagLob_Ids));
						}
                        else
                        {
							qryContacts = qryContacts.Where(Exp.In("gwt.taggroupid", TagLob_Ids));
						}
					}

					// The built SQL and its parameters are passed to GetJsonAsync as a raw query,
					// ordered by contactid.
					srequest.SortBy(new SortList { new Sort("contactid", SortOrder.Asc)});
					SelectOptions options = new SelectOptions()
					{
						DefaultSort = "contactid",
						Parameters = qryContacts.GetParameters(SqlDialect.Default()),
						Query = qryContacts.ToString(),
						__TableName = ""
					};
					var Contacts_Json = await GetJsonAsync(srequest, "", options);
                    if (Contacts_Json.Result != null)
                    {
						// An empty Data string means no matches and leaves contactDefaults empty.
						// Each pair that is read is marked not excluded, and that flag is later
						// copied onto the saved entity.
						if (Contacts_Json.Result.Data != "")
						{
							var ContactsInfo = JsonHelper.DeserializeJson<List<ContactDefault>>(Contacts_Json.Result.Data);

							ContactsInfo.ForEach(x => { x.IsPaymentTermExcluded = false; });
							contactDefaults.Result.AddRange(ContactsInfo);
						}
					}
				}

			}
			

			if (contactDefaults.Result != null)
			{
				if (contactDefaults.Result.Count > 0)
				{
					foreach (var contactDefault in contactDefaults.Result)
					{
						long Contact_Id = contactDefault.ContactId;

						ContactDefaultEntity conEntity = new ContactDefaultEntity();
						// Looks up the contact's existing default row for this lob.
						var conDefault = await _contactDetailManager.GetContactDefaultAsync(srequest, Contact_Id, contactDefault.LobId, 0);
						if (conDefault.Result != null)
						{
							var _isExcluded = conDefault.Result.IsPaymentTermExcluded;
							var _isManualContact = conDefault.Result.IsPaymentTermManualContact;
							var _isManualAdded = conDefault.Result.ManualPaymentTerm;
							// Rows that a user excluded or set manually keep their values and are
							// not overwritten by the rule.
							if (_isExcluded || _isManualAdded || _isManualContact)
							{
								continue;
							}
						}
						// Without an existing row a new entity is created; otherwise the stored
						// entity is loaded, so the save updates it in place.
						if (conDefault == null || conDefault.Result == null)
						{
							conEntity = new ContactDefaultEntity { __IsNewEntity = true };

						}
						else
						{
							conEntity = await _repository.GetAsync<ContactDefaultEntity>(srequest, conDefault.Result.ContactDefaultId);
						}
						conEntity.ContactId = Contact_Id;
						conEntity.PaymentTermRuleId = PtrInfo.PaymentTermRuleId;
						conEntity.LobId = contactDefault.LobId;
						conEntity.PaymentTermId = PtrInfo.PaymentTermId;
						// The rule's Branches value is stored as the payment term portal id.
						conEntity.PaymentTermPortalId = PtrInfo.Branches;
						conEntity.IsPaymentTermExcluded = contactDefault.IsPaymentTermExcluded;
						// Marking the row automated and not manual-contact is what lets a later
						// refresh's clearing step reset it.
						conEntity.IsPaymentTermAutomated = 1;
						conEntity.IsPaymentTermManualContact = false;
						ActionResponse<ContactDefaultEntity> result = await _repository.SaveAsync<ContactDefaultEntity>(request, conEntity);
					}
				}
			}
			#endregion

			return ActionResponse.CreateSuccessResponse("Payment Term Rules ReConfigured Successfully");
		}
		#region OrderApprovalRules

		/// <summary>
		/// Lists order approval rules through the base manager, using whatever filter the request
		/// carries.
		/// </summary>
		public async Task<SelectResponse<List<OrderApprovalRule>>> GetOrderApprovalRulesAsync(SelectRequest srequest)
		{
			return await base.GetListAsync<OrderApprovalRule>(srequest);
		}

		public async Task<SelectResponse<OrderApprovalRule>> GetOrderApprovalRuleAsync(SelectRequest request, long Id)
		{
			// Adds the id match to the existing filter and writes it back, so the passed request
			// stays filtered to this rule after the call.
			Exp exp = request.Filter();
			exp &= Exp.Eq(OrderApprovalRule.Property.OrderApprovalRuleId.ToString(), Id);
			request.Filter(exp);
			return await base.GetSingleAsync<OrderApprovalRule>(request);
		}

		/// <summary>
		/// Action for one contact default row. An IsOrderApprovalAutomated of 0 deletes the whole
		/// row by ContactDefaultId, with all its other fields; any other value updates only its
		/// order-approval flags and audit columns.
		/// </summary>
		[ActionMethod("updateorderapprovalrulecontact", "transact", "updateorderapprovalrulecontact", "automationrules", "galmelio", MethodName = "updateorderapprovalrulecontact",
			UniqueName = "galmelio_transact_updateorderapprovalrulecontact")]
		public async Task<ActionResponse> UpdateOrderApprovalRuleContactAsync(ActionRequest request, Galmelio.Transact.PriceLists.Requests.ContactDefault model)
		{
			
			SelectRequest sreq = SelectRequest.FromRequest(request);
			var _values = new Dictionary<string, object>();
			IDbContext dbcon = Unibase.Dependency.DependencyConfig.Resolve<IDbContext>();
			long ContactDefaultId = model.ContactDefaultId;
			long ContactId = Convert.ToInt64(model.ContactId);
			if (model.IsOrderApprovalAutomated == 0)
			{
				// The delete's outcome is not inspected, and success is still returned.
				var DeleteResult = await _repository.DeleteAsync<ContactDefaultEntity>(request, ContactDefaultId);
			}
			else
			{
				_values = new Dictionary<string, object>
				{
					{ "lastupdatedby",request.Identity.UserId },
					{ "lastupdateddate",DateTime.UtcNow },
					{ "isorderapprovalexcluded",model.IsOrderApprovalExcluded},
					{ "isorderapprovalautomated",model.IsOrderApprovalAutomated},
				};

				// The row id match is ANDed with any filter the request carries, so the update
				// touches nothing when that filter excludes the row.
				Exp exp = sreq.Filter();
				exp &= Exp.Eq("ContactDefaultId", ContactDefaultId);


				var Result = new Update("GalmelioTransact_ContactDefault")
					.Values(_values).Where(exp);

				var res = await _repository.ExecuteAsync(
					request,
					Result);
				// Only a failed update produces an error response.
				if (res.Status == ResponseStatus.Failed)
				{
					return ActionResponse.CreateErrorResponse("1", res.Message);
				}


			}
			return ActionResponse.CreateSuccessResponse("Order Approval Rule Contact Updated Successfully");
		}
		

		/// <summary>
		/// Action that queues a refresh of all order approval rules as a background task. It does
		/// nothing when the named extension app is not installed, yet returns success either way.
		/// </summary>
		[ActionMethod("refresh orderapprovalrules", "transact", "refresh orderapprovalrules", "automationrules", "galmelio", MethodName = "refreshorderapprovalrules",
			UniqueName = "galmelio_transact_refreshorderapprovalrules")]
		public async Task<ActionResponse> RefreshOrderApprovalRulesAsync(ActionRequest request)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request);
			var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();
			var _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
			var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_OrderApprovalRules_App_OrderApprovalRules");
			if (InstalledAppInfo.Result != null)
			{
				// The lambda defers the work to the task runner; the true flag and the
				// installed-app id are passed on as given.
				await _reminderManager.RunUnibaseTaskAsync(request, "All Order Approval Rules ReConfigure",
				 () => RefreshAllOrderApprovalRulesAsync(request),
				 true, InstalledAppInfo.Result.InstalledAppId);
			}
			return ActionResponse.CreateSuccessResponse("Order Approval Rules ReConfigured Successfully");
		}

		/// <summary>
		/// Refreshes every order approval rule in sequence, awaiting each before the next, passing
		/// contact id 0 to the per-rule overload.
		/// </summary>
		public async Task<ActionResponse> RefreshAllOrderApprovalRulesAsync(ActionRequest request)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request);
			SelectResponse<List<OrderApprovalRule>> rulesList = await GetOrderApprovalRulesAsync(srequest);
			foreach (OrderApprovalRule rule in rulesList.Result)
			{
				await RefreshOrderApprovalRulesAsync(request, rule, 0);
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rules ReConfigured Successfully");
		}
		/// <summary>
		/// Action for a single rule: it loads the rule by id and, if the rule exists and the app is
		/// installed, queues its refresh as a task named after the rule and tagged with the rule
		/// id.
		/// </summary>
		[ActionMethod("refresh orderapprovalrule", "transact", "refresh orderapprovalrule", "automationrules", "galmelio", MethodName = "refreshorderapprovalrule",
			UniqueName = "galmelio_transact_refreshorderapprovalrule", ParamName1 = "orderapprovalruleid")]
		public async Task<ActionResponse> RefreshOrderApprovalRuleAsync(ActionRequest request, long OrderApprovalRuleId)
		{

			SelectRequest srequest = SelectRequest.FromRequest(request);
			var _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
			var _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<IReminderManager>();

			var ruleInfo = await GetOrderApprovalRuleAsync(srequest, OrderApprovalRuleId);
			if (ruleInfo.Result != null)
			{
				var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_OrderApprovalRules_App_OrderApprovalRules");
				if (InstalledAppInfo.Result != null)
				{
					await _reminderManager.RunUnibaseTaskAsync(request, "Order Approval Rule '" + ruleInfo.Result.RuleName + "' ReConfigure",
					 () => RefreshOrderApprovalRulesAsync(request, ruleInfo.Result, 0),
					 true, InstalledAppInfo.Result.InstalledAppId, OrderApprovalRuleId);
				}
			}
			return ActionResponse.CreateSuccessResponse("Order Approval Rule ReConfigured Successfully");
		}

		/// <summary>
		/// Runs in the foreground rather than as a task, applying every rule to the given contact,
		/// or only rules for the given lob when LobId is non-zero.
		/// </summary>
		[ActionMethod("refresh orderapprovalrule by contact and lob", "transact", "refresh orderapprovalrule by contact and lob", "automationrules", "galmelio", MethodName = "refreshorderapprovalrulebycontactandlob",
			UniqueName = "galmelio_transact_refreshorderapprovalrulebycontactandlob", ParamName1 = "contactid", ParamName2 = "lobid")]
		public async Task<ActionResponse> RefreshOrderApprovalRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId)
		{
			SelectRequest srequest = SelectRequest.FromRequest(request);
			if (LobId != 0)
			{
				Exp exp = Exp.Eq("lobid", LobId);
				// Sets the request filter to the lob match before the rules are listed.
				srequest.Filter(exp);
			}
			var rulesInfo = await GetOrderApprovalRulesAsync(srequest);
			if (rulesInfo.Result != null)
			{
				foreach (var rule in rulesInfo.Result)
				{
					await RefreshOrderApprovalRulesAsync(request, rule, ContactId);
				}
			}
			return ActionResponse.CreateSuccessResponse("Price Code Rule ReConfigured Successfully");
		}
		#endregion
	}
}
