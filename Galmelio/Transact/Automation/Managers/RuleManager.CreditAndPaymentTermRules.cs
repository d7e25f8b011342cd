/*
 * Re-applies automated credit-limit and payment-term rules to contacts. For a credit rule, it
 * first clears the rule's current automated assignments in one bulk update. If the rule is active,
 * it then selects contacts by included tags or lob tag groups, drops those carrying excluded tags,
 * computes each contact's limit and saves the contact detail rows. The payment-term entry points
 * load rules sorted by PriorityId and feed each one to the per-rule refresh. They do this either
 * directly or through the reminder manager's task runner when the payment term rules app is
 * installed. A separate action updates or deletes one contact's payment-term default row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Core.Helpers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Reminders.Managers;

using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Entities;

using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.PriceLists.Requests;
using Galmelio.Transact.Automation.Requests;
using ContactDefault = Galmelio.Transact.PriceLists.Requests.ContactDefault;

namespace Galmelio.Transact.Automation.Managers
{
    partial class RuleManager : BaseManager, IRuleManager
    {
        /// <summary>
        /// Recomputes credit limits for a rule in two phases: a bulk reset of the rule's automated
        /// rows, then a per-contact save for matching contacts. A ContactId of 0 covers every
        /// contact; any other value narrows both phases to that contact.
        /// </summary>
        public async Task<ActionResponse> RefreshCreditLimitRulesAsync(ActionRequest request, CreditRule CrInfo, long ContactId)
        {
            var _contactDetailManager = DependencyConfig.Resolve<IContactDetailManager>();
            // A missing rule returns error code "1" before anything is written.
            if (CrInfo == null)
                return ActionResponse.CreateErrorResponse("1", "Credit Limit Rule not found");

            var srequest = SelectRequest.FromRequest(request);
            Exp exp = srequest.Filter();

            // Tag lists are stored pipe-delimited. For example "|12|15|" becomes "12,15" after the
            // replace and trim, and later splits into ids 12 and 15.
            string includedTags = CrInfo.IncludedTags;
            if (!string.IsNullOrEmpty(includedTags))
            {
                includedTags = includedTags.Replace('|', ',').Trim(',');
            }

            string excludedTags = CrInfo.ExcludedTags;
            if (!string.IsNullOrEmpty(excludedTags))
            {
                excludedTags = excludedTags.Replace('|', ',').Trim(',');
            }

            string TagLobs = CrInfo.TagLobIds;
            if (!string.IsNullOrEmpty(TagLobs))
            {
                TagLobs = TagLobs.Replace('|', ',').Trim(',');
            }
            

            // Null or a lone "0" is normalized to "" so the Split calls below get a string and
            // yield no ids. For example "|0|" trims to "0" and then becomes "".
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

            // Collects the contacts to assign; it stays empty when the rule has neither included
            // tags nor tag groups, so nothing is saved.
            SelectResponse<List<Infos.ContactDetail>> contactDetails = new SelectResponse<List<Infos.ContactDetail>>()
            { Result = new List<Infos.ContactDetail>() };
                        
            // The reset detaches each matched row from the rule and zeroes its limit.
            var _values = new System.Collections.Generic.Dictionary<string, object>()
            {
                {"CreditRuleId", 0},
                {"CreditLimit", 0}               
            };

            // Only rows still automated under this rule and neither excluded nor overridden are
            // reset, so manual overrides keep their values.
            var updateQry = new Update("galmeliotransact_contactdetails")
                   .Values(_values)
                   .Where(Exp.Eq("CreditRuleId", CrInfo.CreditRuleId, "CreditRuleId_1") &
                   Exp.Eq("IsExcluded", false) &
                   !Exp.Eq("IsOverrideCreditLimit", 1) &
                   Exp.Eq("IsAutomated", 1));

            // Same reset, narrowed to the single requested contact.
            if (ContactId != 0)
            {
                updateQry = new Update("galmeliotransact_contactdetails")
                   .Values(_values)
                   .Where(Exp.Eq("CreditRuleId", CrInfo.CreditRuleId, "CreditRuleId_1") &
                   Exp.Eq("ContactId", ContactId) &
                   Exp.Eq("IsExcluded", false) &
                   !Exp.Eq("IsOverrideCreditLimit", 1) &
                   Exp.Eq("IsAutomated", 1));
            }
                        
            // The reset runs before the status check, so an inactive rule leaves its former
            // contacts with no rule and a zero limit. The update result is not inspected.
            var updateResult = await _repository.ExecuteAsync(request, updateQry);
                       
            
            // Only StatusId 1 reassigns contacts; any other status stops after the reset.
            if (CrInfo.StatusId == 1)
            {
                string[] includedTags_Array = includedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                string[] excludedTags_Array = excludedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
                string[] TagsLobs_Array = TagLobs.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

                // With no included tags and no tag groups, no contact query runs at all.
                if (includedTags_Array.Length > 0 || (TagsLobs_Array.Length > 0 && TagLobs != "0"))
                {
                    // Links contacts through their tag items and tags to the lobs sharing the
                    // tag's group. Distinct applies to the contact/lob pair, so a contact tagged
                    // in two lobs yields two rows and is processed twice below.
                    Select qry = new Select()
                        .From("galmeliocrm_contacts c")
                        .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("c.contactid", "ti.refid"))
                        .InnerJoin("unibasecmn_tags t", Exp.EqColumns("t.tagid", "ti.tagid"))
                        .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "t.taggroupid"))
                        .Columns("c.contactid, l.lobid").Distinct();
                        
                    if (includedTags_Array.Length > 0)
                    {
                        if (includedTags_Array.Length > 0)
                        {
                            // long.Parse throws on any non-numeric entry, which aborts after the
                            // reset has already run.
                            long[] includedTags_Ids = Array.ConvertAll(includedTags_Array, s => long.Parse(s)); 
                            // Child tags of the included tags also match. A contact tagged with a
                            // child of tag 12 qualifies as if tagged 12.
                            Select qry1 = new Select()                            
                                .From("unibasecmn_tagparents")
                                .Where(Exp.In("parentid", includedTags_Ids))
                                .Columns("tagid");

                            qry = qry.Where(Exp.In("ti.tagid", qry1) | Exp.In("ti.tagid", includedTags_Ids));
                        }
                        
                        if (ContactId != 0)
                        {
                            qry = qry.Where(Exp.Eq("c.contactid", ContactId));
                        }
                    }
                    // When business-line tag groups are set, qry is replaced outright, so the
                    // included tag filter above is discarded; the excluded tags below apply to
                    // either query.
                    if (TagsLobs_Array.Length > 0 && TagLobs != "0")
                    {
                        long[] TagLob_Ids = Array.ConvertAll(TagsLobs_Array, s => long.Parse(s));
                        // Matches contacts by their group-wise tag rows, reaching the lob through
                        // the tag group rather than through individual tags.
                        qry = new Select()
                        .From("galmeliocrm_contacts c")
                        .InnerJoin("unibasecmn_groupwisetags gwt", Exp.EqColumns("c.contactid", "gwt.refid"))
                        .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "gwt.taggroupid"))
                        .Columns("c.contactid, l.lobid").Distinct();
                        if (ContactId != 0)
                        {
                            qry = qry.Where(Exp.Eq("gwt.refid", ContactId) & Exp.In("gwt.taggroupid", TagLob_Ids));
                        }
                        else
                        {
                            qry = qry.Where(Exp.In("gwt.taggroupid", TagLob_Ids));
                        }
                    }

                    if (excludedTags_Array.Length > 0)
                    {
                        long[] excludedTags_Ids = Array.ConvertAll(excludedTags_Array, s => long.Parse(s));

                        Select qry1 = new Select()                            
                        .From("unibasecmn_tagparents")
                        .Where(Exp.In("parentid", excludedTags_Ids))
                        .Columns("tagid");

                        // Every contact (refid) that carries an excluded tag or a child of one.
                        Select qry2 = new Select()                            
                            .From("unibasecmn_tagitems as internal_tagitems")
                            .Where(Exp.In("internal_tagitems.tagid", qry1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids))
                            .Columns("refid").Distinct();

                        Select qry3 = new Select()
                            .From("unibasecmn_tagitems as internal_tagitems")
                            .InnerJoin("unibasecmn_tags t1", Exp.EqColumns("t1.tagid", "internal_tagitems.tagid"))
                            .InnerJoin("galmeliocmn_lobs l1", Exp.EqColumns("t1.taggroupid", "l1.taggroupid"))
                            .Where(Exp.In("internal_tagitems.tagid", qry1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids))
                            .Columns("lobid").Distinct();

                        // Both possible queries alias contacts as c, so this exclusion applies to
                        // either. A contact with tags 12 and 20 drops out entirely when 20 is
                        // excluded.
                        qry = qry.Where(!Exp.In("c.contactid", qry2));
                    }

                    var ciq = srequest;
                    ciq.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("contactid") });

                    // Hands the raw SQL text and its parameters, rendered in the default dialect,
                    // to GetJsonAsync so it runs this query instead of a table lookup. DefaultSort
                    // matches the contactid sort set above.
                    SelectOptions options = new SelectOptions()
                    {
                        DefaultSort = "contactid",
                        Parameters = qry.GetParameters(Unibase.Data.Sql.SqlDialect.Default()),
                        Query = qry.ToString(),
                        __TableName = ""
                    };

                    var Contacts_Json = await this.GetJsonAsync(srequest, "", options);                                       
                                       

                    // An empty Data string is treated as no matching contacts.
                    if (Contacts_Json.Result != null && Contacts_Json.Result.Data != "")
                    {
                        List<Infos.ContactDetail> ContactsInfo = JsonHelper.DeserializeJson<List<Infos.ContactDetail>>(Contacts_Json.Result.Data);
                        // Rows carry only contactid and lobid from the query; they are marked not
                        // excluded before being queued.
                        ContactsInfo.ForEach(x => {
                                                    x.IsExcluded = false;
                                                    });                        
                        contactDetails.Result.AddRange(ContactsInfo);
                    }
                }

                
                int avgDuration = CrInfo.AvgDuration;
                if (contactDetails.Result != null && contactDetails.Result.Count > 0)
                {
                    foreach (var contactDetail in contactDetails.Result)
                    {
                        var Contact_Id = contactDetail.ContactId;

                        var conEntity =  new ContactDetailEntity();
                        // An existing detail row that is excluded, overridden or flagged as manual
                        // is skipped and keeps its current values.
                        var conDetail = await _contactDetailManager.GetContactDetailAsync(srequest, Contact_Id);
                        if(conDetail.Result != null)
                        {
                            var _isExcluded = conDetail.Result.IsExcluded;
                            var _isOverrideCredit = conDetail.Result.IsOverrideCreditLimit;
                            var _isManualContact = conDetail.Result.IsCreditLimitManualContact;

                            if (_isExcluded == true || _isOverrideCredit == 1 || _isManualContact==true)
                            {
                                continue;
                            }
                        }
                              

                        // A contact with no detail row gets a new entity, so the save below
                        // inserts rather than updates.
                        if (conDetail == null || conDetail.Result == null)
                        {
                            conEntity = new ContactDetailEntity() { __IsNewEntity = true };
                        }
                        else
                        {
                            // An existing row is reloaded as an entity so the save updates it in
                            // place.
                            conEntity = await _repository.GetAsync<ContactDetailEntity>(srequest, conDetail.Result.ContactDetailId);
                        }

                        // Each contact's limit comes from GetCreditLimitAsync for this rule and
                        // contact.
                        var _creditLimit = await GetCreditLimitAsync(srequest, CrInfo, Contact_Id);
                        // PanNo is carried over from the existing row and is null for new ones.
                        var _panNo = conDetail.Result != null ? conDetail.Result.PanNo : null;
                        conEntity.CreditLimit = _creditLimit;
                        conEntity.IsAutomated = 1;
                        conEntity.IsExcluded = false;
                        conEntity.CreditRuleId = CrInfo.CreditRuleId;
                        conEntity.PanNo = _panNo;
                        conEntity.ContactId = Contact_Id;
                        // Clearing the override and manual flags keeps the row eligible for the
                        // next refresh's reset.
                        conEntity.IsOverrideCreditLimit = 0;
                        conEntity.IsCreditLimitManualContact = false;

                        

                        // The save result is not checked; processing moves on to the next contact
                        // either way.
                        var result = await _repository.SaveAsync<ContactDetailEntity>(request, conEntity);
                                               

                        // Existing rows additionally pass through
                        // UpdateCreditLimitRuleContactAsync with the rule id and the automated
                        // flag.
                        if (!conEntity.__IsNewEntity)
                        {
                            Requests.ContactDetail cd_req = new Requests.ContactDetail()
                            {
                                ContactDetailId = conDetail.Result.ContactDetailId,
                                CreditRuleId = CrInfo.CreditRuleId,
                                IsAutomated = 1,
                                ContactId = Contact_Id,
                                IsExcluded = false
                            };

                            var res = await UpdateCreditLimitRuleContactAsync(request, cd_req);
                        }
                    }
                }
                
            }
            // Success is returned even when the rule was inactive or matched no contacts.
            return ActionResponse.CreateSuccessResponse("CreditLimit Rule ReConfigured Successfully");
        }

        /// <summary>
        /// Passes the caller's filter and sort straight through to the list query.
        /// </summary>
        public async Task<SelectResponse<List<PaymentTermRule>>> GetPaymentTermRulesAsync(SelectRequest srequest)
        {
            return await this.GetListAsync<PaymentTermRule>(srequest);
        }
        public async Task<SelectResponse<PaymentTermRule>> GetPaymentTermRuleAsync(SelectRequest request, long PaymentTermRuleId)
        {
            // The id is ANDed into the caller's filter and written back onto the request, so the
            // request object keeps this filter afterwards.
            Exp filter = request.Filter();
            filter &= Exp.Eq(PaymentTermRule.Property.PaymentTermRuleId.ToString(), PaymentTermRuleId);
            request.Filter(filter);

            return await this.GetSingleAsync<PaymentTermRule>(request);
        }

        /// <summary>
        /// Applies one contact default edit. An IsPaymentTermAutomated of 0 deletes the row, and
        /// any other value updates it with the model's payment term, rule, lob and exclusion.
        /// </summary>
        [ActionMethod(ApiName = "updatepaymenttermrulecontact", AppName = "transact", Description = "updatepaymenttermrulecontact", MethodName = "updatepaymenttermrulecontact", ModuleName = "automationrules", PackageName = "galmelio", UniqueName = "galmelio_transact_updatepaymenttermrulecontact")]
        public async Task<ActionResponse> UpdatePaymentTermRuleContactAsync(ActionRequest request, ContactDefault model)
        {
            var sreq = SelectRequest.FromRequest(request);
            Dictionary<string, object> _values = new Dictionary<string, object>();

            var dbcon = DependencyConfig.Resolve<IDbContext>();

            var ContactDefaultId = model.ContactDefaultId;
            var ContactId = Convert.ToInt64(model.ContactId);

            if (model.IsPaymentTermAutomated == 0)
            {
                // The delete result is not checked; success is returned either way.
                await _repository.DeleteAsync<ContactDefaultEntity>(request, ContactDefaultId);
            }
            else
            {

                // The row is marked non-manual and stamped with the caller's user id and the
                // current UTC time.
                _values = new Dictionary<string, object>()
                {
                    { "lastupdatedby", request.Identity.UserId },
                    { "lastupdateddate", DateTime.UtcNow },
                     { "ispaymenttermexcluded", model.IsPaymentTermExcluded},
                    { "manualpaymentterm", false},
                    { "ispaymenttermautomated", model.IsPaymentTermAutomated },
                    { "paymenttermid", model.PaymentTermId },
                    { "paymenttermruleid", model.PaymentTermRuleId },
                    { "lobid", model.LobId}
                };

                // The row id is ANDed with the request's own filter. If that filter excludes the
                // row, the update touches nothing and still reports success.
                var exp = sreq.Filter();
                exp &= Exp.Eq("ContactDefaultId", ContactDefaultId);

                var result = new Update("GalmelioTransact_ContactDefault")
                    .Values(_values)
                    .Where(exp);
                var res = await _repository.ExecuteAsync(request, result);

                // Only an update failure is reported; its message is passed through with code "1".
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("1", res.Message);
                }
            }
            return ActionResponse.CreateSuccessResponse("Payment Term Rule Contact Updated Successfully");
        }

        /// <summary>
        /// Refreshes every payment term rule, but only when the payment term rules app is
        /// installed. Otherwise nothing runs and success is still returned.
        /// </summary>
        [ActionMethod(ApiName = "refresh paymenttermrules", AppName = "transact", Description = "refresh paymenttermrules", MethodName = "refreshpaymenttermrules", ModuleName = "automationrules", PackageName = "galmelio", UniqueName = "galmelio_transact_refreshpaymenttermrules")]
        public async Task<ActionResponse> RefreshPaymentTermRulesAsync(ActionRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();
            var _appManager = DependencyConfig.Resolve<IAppManager>();

            var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_PaymentTermRules_App_PaymentTermRules");
            if (InstalledAppInfo.Result != null)
            {
                // The refresh is wrapped in a lambda so the reminder manager's task runner decides
                // when it executes, tagged with the installed app's id.
                await _reminderManager.RunUnibaseTaskAsync(request, "All Payment Term Rules ReConfigure", () => RefreshAllPaymentTermRulesAsync(request), true, InstalledAppInfo.Result.InstalledAppId);
            }

            return ActionResponse.CreateSuccessResponse("Payment Term Rules ReConfigured Successfully");
        }
        public async Task<ActionResponse> RefreshAllPaymentTermRulesAsync(ActionRequest request)
        {
            var srequest = SelectRequest.FromRequest(request);


            // Sorting by PriorityId makes the rules apply in priority order.
            srequest.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort(PaymentTermRule.Property.PriorityId.ToString()) });
            
            var rulesList = await this.GetPaymentTermRulesAsync(srequest);
            foreach (var rule in rulesList.Result)
            {
                // A contact id of 0 is passed so each rule covers all contacts, unlike the
                // per-contact action below.
                await RefreshPaymentTermRulesAsync(request, rule, 0);
            }

            return ActionResponse.CreateSuccessResponse("Payment Term Rules ReConfigured Successfully");
        }


        [ActionMethod(ApiName = "refresh paymenttermrule", AppName = "transact", Description = "refresh paymenttermrule", MethodName = "refreshpaymenttermrule", ModuleName = "automationrules", PackageName = "galmelio", UniqueName = "galmelio_transact_refreshpaymenttermrule", ParamName1 = "paymenttermruleid")]
        public async Task<ActionResponse> RefreshPaymentTermRuleAsync(ActionRequest request, long PaymentTermRuleId)
        {
            var srequest = SelectRequest.FromRequest(request);
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _reminderManager = DependencyConfig.Resolve<IReminderManager>();

            // An unknown rule id is silently ignored, and success is still returned.
            var ruleInfo = await this.GetPaymentTermRuleAsync(srequest, PaymentTermRuleId);
            if (ruleInfo.Result != null)
            {
                var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_PaymentTermRules_App_PaymentTermRules");
                if (InstalledAppInfo.Result != null)
                {
                    // The task title embeds the rule name, and the rule id is passed to the runner
                    // alongside the app id.
                    await _reminderManager.RunUnibaseTaskAsync(request, "Payment Term Rule '" + ruleInfo.Result.PaymentTermRuleName + "' ReConfigure", () => RefreshPaymentTermRulesAsync(request, ruleInfo.Result, 0), true, InstalledAppInfo.Result.InstalledAppId, PaymentTermRuleId);
                }
            }
            return ActionResponse.CreateSuccessResponse("Payment Term Rule ReConfigured Successfully");
        }

        [ActionMethod(ApiName = "refresh paymenttermrule by contact and lob", AppName = "transact", Description = "refresh paymenttermrule by contact and lob", MethodName = "refreshpaymenttermrulebycontactandlob", ModuleName = "automationrules", PackageName = "galmelio", UniqueName = "galmelio_transact_refreshpaymenttermrulebycontactandlob", ParamName1 = "contactid", ParamName2 = "lobid")]
        public async Task<ActionResponse> RefreshPaymentTermRuleByContactAndLobAsync(ActionRequest request, long ContactId, long LobId)
        {
            var srequest = SelectRequest.FromRequest(request);
              
            // A LobId of 0 applies no lob filter, so every rule is refreshed for the contact.
            if (LobId != 0)
            {
                Exp exp = Exp.Like("lobid", LobId.ToString());
                // This sets the request's filter outright rather than ANDing it, so any filter
                // already on the request is replaced. It uses a Like match on lobid rather than
                // equality.
                srequest.Filter(exp);
            }
            

            // Rules are applied in PriorityId order, matching the all-rules refresh.
            srequest.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort(PaymentTermRule.Property.PriorityId.ToString()) });

            var rulesInfo = await this.GetPaymentTermRulesAsync(srequest);
            if (rulesInfo.Result != null)
            {
                foreach (var rule in rulesInfo.Result)
                {
                    // Each rule is applied to this one contact only.
                    await RefreshPaymentTermRulesAsync(request, rule, ContactId);
                }
            }
            return ActionResponse.CreateSuccessResponse("Payment Term Rule ReConfigured Successfully");
        }
    }
}
