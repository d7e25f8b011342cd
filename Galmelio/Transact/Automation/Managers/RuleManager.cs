/*
 * Keeps automated price code and credit limit settings in step with their rules. The price code
 * refresh first resets contact defaults that this rule set automatically. For an active rule it
 * then finds contacts through included tags and their child tags, drops those hit by excluded
 * tags, and writes the rule's price code into each contact's default for a LobId, leaving manual
 * or excluded defaults alone. Credit limits are derived from a contact's invoice totals over the
 * rule's averaging window, scaled by a multiple and floored at a risk amount. The credit action
 * methods load rules and hand each to a per-rule refresh, directly or as a background task tied to
 * the installed credit limit rule app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Common;

// Import Infos
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.PriceLists.Infos;
using SelectOptions = Unibase.Platform.Data.SelectOptions;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes; //Accessing Attributes
using Unibase.Platform.Data; //Accessing Request
using Galmelio.Transact.Automation.Requests; //Accessing Galmelio.Transact.Automation Request
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Helpers;
using Unibase.Data.Sorting;
using ContactDetail = Galmelio.Transact.Automation.Requests.ContactDetail;
//Accessing Objects and Collections
using Dictionary = System.Collections.Generic.Dictionary<string, object>;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager : BaseManager, IRuleManager
	{
        /// <summary>
        /// Reapplies one price code rule. A ContactId of 0 covers every matching contact; any other
        /// value narrows both the reset and the reassignment to that contact. An error response
        /// comes back only when the rule is null; otherwise the result is success, whether or not
        /// the rule is active.
        /// </summary>
        public async Task<ActionResponse> RefreshPriceCodeRulesAsync(ActionRequest request, PriceCodeRule PrInfo, long ContactId)
        {
            var _organizationManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            // Managers are resolved from the dependency container on each call rather than
            // injected.
            var _contactDetailManager = Unibase.Dependency.DependencyConfig.Resolve<IContactDetailManager>();

            if (PrInfo == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Price Code Rule not found");
            }
            string includedTags = PrInfo.IncludedTags;
            if (!string.IsNullOrEmpty(includedTags))
            {
                // Tag lists are stored pipe-delimited; for example "|12|15|" becomes "12,15",
                // which the split below can use.
                includedTags = includedTags.Replace('|', ',').Trim(',');
            }
            string excludedTags = PrInfo.ExcludedTags;
            if (!string.IsNullOrEmpty(excludedTags))
            {
                excludedTags = excludedTags.Replace('|', ',').Trim(',');
            }
            // A lone "0" or an empty value means no tag filter, so both lists are normalised to
            // the empty string and later checks only test for emptiness.
            if (includedTags == "0" || string.IsNullOrEmpty(includedTags)) { includedTags = ""; }
            if (excludedTags == "0" || string.IsNullOrEmpty(excludedTags)) { excludedTags = ""; }

            SelectResponse<List<ContactDefault>> contactDefaults = new SelectResponse<List<ContactDefault>>() {  Result = new List<ContactDefault>() };
            SelectRequest srequest = SelectRequest.FromRequest(request);
            Exp _Exp = srequest.Filter();

            var PriceCodeRuleId = PrInfo.PriceCodeRuleId;
            var PriceCodeRuleName = PrInfo.PriceCodeRuleName;

            // With a currency set and no tags at all, the rule targets the tag whose remoteid
            // equals that currency's versionguid, and that tag id becomes the only included tag.
            if (PrInfo.CurrencyId != 0 && string.IsNullOrEmpty(includedTags) && string.IsNullOrEmpty(excludedTags))
            {
                var TagIdQry = new Select()
                    .From("unibasecmn_tags t")
                    .InnerJoin("unibase_currency c", Exp.EqColumns("c.versionguid", "t.remoteid"))
                    .Where("c.currencyid", PrInfo.CurrencyId)
                    .Columns("tagid");
                // The scalar tag id replaces includedTags, so an active currency rule then goes
                // through the same tag path as a tagged rule.
                long TagId = await _dbContext.ExecuteScalarAsync<long>(GetConnection(srequest), TagIdQry.ToString(), InstructionType.Sql, TagIdQry.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));
                includedTags = TagId.ToString();
            }

            // Zeroing both columns detaches contacts from this rule before any reassignment takes
            // place.
            Dictionary _values = new Dictionary()
            {
                { "PriceCodeRuleId", 0 },
                { "PriceCodeId", 0 },
            };

            // Only rows this rule set automatically (IsPriceCodeAutomated = 1) and that are
            // neither excluded nor manually priced are reset, so manual choices survive the
            // refresh.
            var updateQry = new Update("GalmelioTransact_ContactDefault").Values(_values)
                        .Where(Exp.Eq("PriceCodeRuleId", PriceCodeRuleId, "PriceCodeRuleId_1") & Exp.Eq("IsPriceCodeExcluded", false) & Exp.Eq("ManualPriceCode", false) & Exp.Eq("IsPriceCodeAutomated", 1));

            if (ContactId != 0)
            {
                // For a single contact, the reset is further limited to that contact's rows.
                updateQry = updateQry.Where(Exp.Eq("PriceCodeRuleId", PriceCodeRuleId, "PriceCodeRuleId_1") & Exp.Eq("ContactId", ContactId) & Exp.Eq("IsPriceCodeExcluded", false) & Exp.Eq("ManualPriceCode", false) & Exp.Eq("IsPriceCodeAutomated", 1));
            }
            var updateResult = await _repository.ExecuteAsync(request, updateQry);
            // Any StatusId other than 1 counts as inactive: the rule's automated rows have just
            // been cleared and nothing is reassigned.
            if (PrInfo.StatusId != 1)
            {
                return ActionResponse.CreateSuccessResponse("Price Code Rules ReConfigured Successfully");
            }
            else
            {
                //When Active
                var includedTags_Array = includedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                // Empty entries are dropped, so an empty tag string yields an empty array.
                var excludedTags_Array = excludedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

                // Without included tags no contacts are selected, so an active rule with only
                // excluded tags assigns nothing.
                if (includedTags_Array.Length > 0)
                {
                    // Returns distinct contact/lob pairs: one row per lob whose tag group holds a
                    // matching tag of the contact, and lobid 0 where the tag's group has no lob.
                    var selQry = new Select()
                        .From("galmeliocrm_contacts c")
                        .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("c.contactid", "ti.refid"))
                        .InnerJoin("unibasecmn_tags t", Exp.EqColumns("t.tagid", "ti.tagid"))
                        .LeftOuterJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "t.taggroupid"))
                        .Columns("c.contactid, coalesce(l.lobid, 0) as lobid").Distinct();

                    if (includedTags_Array.Length > 0)
                    {
                        // long.Parse throws on any non-numeric entry, so stored tags must be
                        // numeric ids.
                        var includedTags_Ids = Array.ConvertAll(includedTags_Array, s => long.Parse(s));
                        var mainIncludedTagsInternalQry = new Select().From("unibasecmn_tagparents")
                            .Where(Exp.In("parentid", includedTags_Ids)).Columns("tagid");
                        // A contact matches when tagged with an included tag or with any child of
                        // one; including 10 also picks up contacts tagged 11 when tagparents holds
                        // tagid 11 with parentid 10.
                        selQry = selQry.Where(Exp.In("ti.tagid", mainIncludedTagsInternalQry) | Exp.In("ti.tagid", includedTags_Ids));
                    }
                    if (excludedTags_Array.Length > 0)
                    {
                        var excludedTags_Ids = Array.ConvertAll(excludedTags_Array, s => long.Parse(s));
                        var mainExcludedTagsInternalQry = new Select().From("unibasecmn_tagparents")
                            .Where(Exp.In("parentid", excludedTags_Ids)).Columns("tagid");

                        // Contacts that carry an excluded tag or a child of an excluded tag.
                        var excludedTags_ContactIds_Qry = new Select()
                            .From("unibasecmn_tagitems as internal_tagitems")
                            .Where(Exp.In("internal_tagitems.tagid", mainExcludedTagsInternalQry) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("refid").Distinct();

                        // Lobs whose tag group owns an excluded tag or one of its children.
                        var excludedTags_LobIds_Qry = new Select()
                            .From("unibasecmn_tagitems as internal_tagitems")
                            .InnerJoin("unibasecmn_tags t1", Exp.EqColumns("t1.tagid", "internal_tagitems.tagid"))
                            .InnerJoin("galmeliocmn_lobs l1", Exp.EqColumns("t1.taggroupid", "l1.taggroupid"))
                            .Where(Exp.In("internal_tagitems.tagid", mainExcludedTagsInternalQry) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("lobid").Distinct();

                        // The two negations are joined by OR, so a row is dropped only when its
                        // contact is in the excluded contact set and its lobid is also in the
                        // excluded lob set.
                        selQry = selQry.Where(!Exp.In("c.contactid", excludedTags_ContactIds_Qry) | !Exp.In("lobid", excludedTags_LobIds_Qry));
                    }
                    if (ContactId != 0)
                    {
                        selQry = selQry.Where(Exp.Eq("c.contactid", ContactId));
                    }
                    // Rows are sorted by contactid and run through GetJsonAsync as a raw query
                    // with its parameters, which returns them as a JSON string.
                    srequest.SortBy(new SortList() { new Sort("contactid", SortOrder.Asc) });
                    var option = new SelectOptions() { DefaultSort = "contactid", Parameters = selQry.GetParameters(Unibase.Data.Sql.SqlDialect.Default()), Query = selQry.ToString(), __TableName = "" }; 

                    var Contacts_Json = await GetJsonAsync(srequest, "", option);
                    // Empty Data means no contact matched, so nothing is collected and no defaults
                    // are written.
                    if (Contacts_Json != null && Contacts_Json.Result != null && Contacts_Json.Result.Data != "")  //If IncludedTag contains any contacts , Insert into PriceCodeDefaults 
                    {
                        var ContactsInfo = JsonHelper.DeserializeJson<List<ContactDefault>>(Contacts_Json.Result.Data);
                        ContactsInfo.ForEach(x => x.IsPaymentTermExcluded = false);
                        contactDefaults.Result.AddRange(ContactsInfo);
                    }
                }

                if (contactDefaults.Result != null && contactDefaults.Result.Count > 0)
                {
                    foreach (var contactDefault in contactDefaults.Result)
                    {
                        long Contact_Id = contactDefault.ContactId;
                        var conEntity = new ContactDefaultEntity();

                        // A lobid of 0 falls back to the rule's own LobId, so the lookup below and
                        // the save use the same lob.
                        if (contactDefault.LobId == 0)
                        {
                            contactDefault.LobId = PrInfo.LobId;
                        }
                        // Fetches the contact's existing default for this lob, if any.
                        var conDefault = await _contactDetailManager.GetContactDefaultAsync(srequest, Contact_Id, contactDefault.LobId);

                        if(conDefault != null && conDefault.Result != null)
                        {
                            bool _isExcluded = conDefault.Result.IsPriceCodeExcluded;
                            bool _isManualContact = conDefault.Result.IsPriceCodeManualContact;
                            bool _isManualAdded = conDefault.Result.ManualPriceCode;

                            // Defaults flagged excluded, manual price code or manual contact are
                            // skipped entirely, so a refresh never overrides them.
                            if (_isExcluded || _isManualAdded || _isManualContact)
                                continue;
                        }

                        // With no existing default a new entity is created; otherwise the stored
                        // entity is loaded by ContactDefaultId and its fields are overwritten.
                        if (conDefault == null || conDefault.Result == null)
                        {
                            conEntity = new ContactDefaultEntity()
                            {
                                __IsNewEntity = true
                            };
                        }
                        else
                        {
                            conEntity = await _repository.GetAsync<ContactDefaultEntity>(srequest, conDefault.Result.ContactDefaultId);
                        }
                        conEntity.ContactId = Contact_Id;
                        conEntity.PriceCodeRuleId = PriceCodeRuleId;
                        if (contactDefault.LobId == 0)
                        {
                            conEntity.LobId = PrInfo.LobId;
                        }
                        else
                        {
                            conEntity.LobId = contactDefault.LobId;
                        }
                        conEntity.PriceCodeId = PrInfo.PriceCodeId;
                        // The rule's Branches value is stored as the default's PriceCodePortalId.
                        conEntity.PriceCodePortalId = PrInfo.Branches;
                        conEntity.IsPriceCodeExcluded = contactDefault.IsPriceCodeExcluded;
                        // Marking the row as automated (1) is what lets the reset query find and
                        // clear it on the next refresh.
                        conEntity.IsPriceCodeAutomated = 1; //Rule
                        conEntity.IsPriceCodeManualContact = false;
                        // Each default is saved on its own, one repository call per contact/lob
                        // pair.
                        var result = await _repository.SaveAsync<ContactDefaultEntity>(request, conEntity);
                    }
                }
            }
            return ActionResponse.CreateSuccessResponse("Price Code Rules ReConfigured Successfully");
        }

        /// <summary>
        /// Suggests a credit limit from a contact's invoice history. Example: AvgDuration 3,
        /// invoice total 9000 in the window and Multiple 2 give 9000 / 3 * 2 = 6000; with a
        /// RiskAmount of 8000 the limit becomes 8000, which is then rounded away from zero.
        /// </summary>
        public async Task<decimal> GetCreditLimitAsync(SelectRequest srequest, CreditRule CrInfo, long ContactId)
        {
            var avgDuration = CrInfo.AvgDuration;
            // The window runs from today's UTC date back AvgDuration months to today's UTC date.
            var fromDate = DateTime.UtcNow.Date.AddMonths(-avgDuration);
            var toDate = DateTime.UtcNow.Date;

            // Only invoices whose refstatusid is 3, 4 or 5 (created, approved, closed) count
            // toward the total.
            List<int> li = new List<int>();
            li.Add(3);//Created
            li.Add(4);//Approved
            li.Add(5);//Closed

            // Only invoice type 1 is summed, with organizationid matched against the contact id.
            Exp ex = Exp.Eq("inv.invoicetypeid", 1);
            ex &= Exp.In("refstatusid", li);
            ex &= Exp.Eq("inv.organizationid", ContactId);
            ex &= Exp.Between("jr.journaldate", fromDate, toDate);

            // Each invoice is joined to its journal for the journal date and to its stage and
            // stage status; SelectSum totals totalamount over the matching rows.
            var invQuery = new Select()
            .From("galmeliotransact_invoices inv")
            .InnerJoin("galmeliotransact_journals jr", Exp.EqColumns("inv.invoiceid", "jr.journalid"))
            .InnerJoin("unibase_stages stg", Exp.EqColumns("inv.stageid", "stg.stageid"))
            .InnerJoin("unibase_stagestatus stgsts", Exp.EqColumns("stgsts.stagestatusid", "stg.stagestatusid"))
            .Where(ex)
            .SelectSum("totalamount");

            var totalamount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(srequest), invQuery.ToString(), InstructionType.Sql, invQuery.GetParameters(Unibase.Data.Sql.SqlDialect.Default()));

            var monthsCount = avgDuration;
            // A zero duration is divided by 1 instead, avoiding division by zero; the window then
            // spans only today.
            if (monthsCount == 0) monthsCount = 1;
            var avg = totalamount / monthsCount;
            decimal creditLimit = System.Convert.ToDecimal(avg * CrInfo.Multiple);
            // RiskAmount acts as a floor, so the limit never falls below it.
            if (creditLimit < CrInfo.RiskAmount)
            {
                creditLimit = System.Convert.ToDecimal(CrInfo.RiskAmount);
            }
            return RoundHelper.AwayFromZero(srequest, creditLimit);
        }

        /// <summary>
        /// Loads the credit rules matching srequest through the base manager's generic list query.
        /// </summary>
        public async Task<SelectResponse<List<CreditRule>>> GetCreditLimitRulesAsync(SelectRequest srequest)
        {
            return await GetListAsync<CreditRule>(srequest);
        }

        /// <summary>
        /// Writes a computed credit limit onto a contact only when its CreditLimit is empty, so an
        /// existing limit is not overwritten here. A missing CreditRuleId is treated as 0; when no
        /// rule is found nothing is saved, and success is returned in every case.
        /// </summary>
        [ActionMethod(ApiName = "updatecreditlimitrulecontact", AppName = "transact", Description = "updatecreditlimitrulecontact", UniqueName = "galmelio_transact_updatecreditlimitrulecontact", MethodName = "updatecreditlimitrulecontact", ModuleName = "automationrules", PackageName = "galmelio")]
        public async Task<ActionResponse> UpdateCreditLimitRuleContactAsync(ActionRequest request, ContactDetail model)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            SelectResponse<CreditRule> CL_Rule = await GetCreditRuleAsync(srequest, model.CreditRuleId ?? 0);
            if (CL_Rule.Result != null)
            {
                var CRule = CL_Rule.Result;
                var CreditLimit = await GetCreditLimitAsync(srequest, CRule, Convert.ToInt64(model.ContactId));
                var contactConn = await _repository.GetAsync<CRM.Contacts.Entities.ContactEntity>(srequest, model.ContactId);
                if (string.IsNullOrEmpty(contactConn.CreditLimit))
                {
                    // The decimal limit is converted to double and stored as text, since
                    // CreditLimit is a string field.
                    double _creditlimit = Convert.ToDouble(CreditLimit);
                    contactConn.__OriginalJson = string.Concat("{\"OuterLevel\":{\"CreditLimit\":", null, "}}");
                    contactConn.CreditLimit = _creditlimit.ToString();
                    var result = await _repository.SaveAsync<CRM.Contacts.Entities.ContactEntity>(request, contactConn);
                }
            }
            return ActionResponse.CreateSuccessResponse();
        }

        /// <summary>
        /// Refreshes every credit rule in turn for all contacts (contact id 0), awaiting each rule
        /// before starting the next.
        /// </summary>
        [ActionMethod(ApiName = "refresh creditlimitrules", AppName = "transact", Description = "refresh creditlimitrules", UniqueName = "galmelio_transact_creditlimitrules", MethodName = "refreshcreditlimitrules", ModuleName = "automationrules", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshCreditLimitRulesAsync(ActionRequest request)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var rulesList = await GetCreditLimitRulesAsync(srequest);
            foreach (CreditRule rule in rulesList.Result)
            {
                await RefreshCreditLimitRulesAsync(request, rule, 0);
            }
            return ActionResponse.CreateSuccessResponse("Credit Rules ReConfigured Successfully");
        }

        /// <summary>
        /// RulId 0 queues a refresh of all rules; any other id queues just that rule. The work runs
        /// as a task registered under the installed credit limit app, so the success response can
        /// come back before it finishes. An error is returned only when the app isn't installed,
        /// and an unknown rule id queues nothing yet still reports success.
        /// </summary>
        [ActionMethod(ApiName = "refresh creditlimitrule", AppName = "transact", Description = "refresh creditlimitrule", UniqueName = "galmelio_transact_refreshcreditlimitrule", MethodName = "refreshcreditlimitrule", ParamName1 = "ruleid", ModuleName = "automationrules", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshCreditLimitRuleAsync(ActionRequest request, long RulId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var remManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            var appManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_CreditLimitRule_App_CreditLimitRule");
            if (InstalledAppInfo.Result == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Credit Limit Rule App not found");
            }

            if (RulId == 0)
            {
                // The lambda defers the refresh so the reminder manager's task runner executes it
                // under the app's InstalledAppId.
                await remManager.RunUnibaseTaskAsync(request, "All Credit Rules ReConfigure ",
                    () => RefreshCreditLimitRulesAsync(request), true, InstalledAppInfo.Result.InstalledAppId); //Run As Task
            }
            else
            {
                // The rule is looked up first so its name can go into the task title and the
                // loaded rule can be passed to the refresh.
                var ruleInfo = await GetCreditRuleAsync(srequest, RulId);
                if (ruleInfo.Result != null)
                {
                    remManager.RunUnibaseTaskAsync(request, "Credit Rule '" + ruleInfo.Result.RuleName + "' Reconfigure ",
                   () => RefreshCreditLimitRulesAsync(request, ruleInfo.Result, 0), true, InstalledAppInfo.Result.InstalledAppId, RulId); //Run As Task
                }
            }
            return ActionResponse.CreateSuccessResponse("Credit Rule ReConfigured Successfully");
        }
        /// <summary>
        /// Applies every credit rule to one contact, one after another; a null rule list means
        /// nothing runs and success is still returned.
        /// </summary>
        [ActionMethod(ApiName = "refresh creditlimitrule by contactid", AppName = "transact", Description = "refresh creditlimitrule by contactid", UniqueName = "galmelio_transact_refreshcreditlimitrulebycontactid", MethodName = "refreshcreditlimitrulebycontactid", ParamName1 = "contactid", ModuleName = "automationrules", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshCreditLimitRuleByContactIdAsync(ActionRequest request, long ContactId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var rulesInfo = await GetCreditLimitRulesAsync(srequest);
            if (rulesInfo.Result != null)
            {
                foreach (var rule in rulesInfo.Result)
                {
                    await RefreshCreditLimitRulesAsync(request, rule, ContactId);
                }
            }
            return ActionResponse.CreateSuccessResponse("CreditLimit Rule ReConfigured Successfully");
        }
    }
}
