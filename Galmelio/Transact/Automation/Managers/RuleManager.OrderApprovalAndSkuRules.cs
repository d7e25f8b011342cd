/*
 * Recomputes which contacts and lines of business an order approval rule applies to, and provides
 * SKU recommendation lookups plus a refresh action. The order approval refresh first clears rule
 * assignments that automation made earlier. For an active rule it then builds one SQL query of
 * distinct contact and lob pairs from the tag settings, runs it through GetJsonAsync, and writes a
 * ContactDefault row for each pair not marked excluded or manual. The SKU refresh loads its rule
 * through the single-item lookup and hands the work to the reminder manager's task runner when the
 * related app is installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Unibase;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Data.Sql;

using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;

using Unibase.Platform.DataSources;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Reminders.Managers;
using Unibase.Platform.Apps.Managers;

using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Automation.Entities;
using Galmelio.Transact.Automation.Infos;
using Galmelio.CRM.Contacts.Managers;
using System.Data.Common;
using Galmelio.CRM;
using Newtonsoft.Json.Linq;
using Unibase.Core.Helpers;
using Invoice = Galmelio.Transact.Invoices.Infos.Invoice;

namespace Galmelio.Transact.Automation.Managers
{
    internal partial class RuleManager: BaseManager, IRuleManager
    {
        public async Task<ActionResponse> RefreshOrderApprovalRulesAsync(ActionRequest request, OrderApprovalRule OarInfo, long ContactId)
        {

            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            IContactDetailManager _contactDetailManager = DependencyConfig.Resolve<IContactDetailManager>();

            // A null rule returns before any update, so no contact defaults are reset.
            if (OarInfo == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Order Approval Rule not found");
            }

            // Tag and lob settings are stored pipe-delimited; for example "|12|15|" becomes
            // "12,15" here and later splits into the ids 12 and 15.
            string includedTags = OarInfo.IncludedTags;
            if (!string.IsNullOrEmpty(includedTags))
            {
               includedTags =  includedTags.Replace('|', ',' ).Trim(',');
            }
            string excludedTags =OarInfo.ExcludedTags;
            if (!string.IsNullOrEmpty(excludedTags))
            {
                excludedTags =  excludedTags.Replace('|', ',').Trim(',');
            }

            string TagLobs = OarInfo.TagLobIds;
            if (!string.IsNullOrEmpty(TagLobs))
            {
                TagLobs = TagLobs.Replace('|', ',').Trim(',');
            }

            // A value of "0" means no selection, so it becomes empty and yields an empty array
            // below, which keeps that setting out of the query.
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

            // Collects the contact and lob pairs the rule should apply to; it stays empty when no
            // tag setting is present, so the save loop does nothing.
            var contactDefaults = new SelectResponse<List<Galmelio.Transact.PriceLists.Infos.ContactDefault>>()
            {
                Result = new List<Galmelio.Transact.PriceLists.Infos.ContactDefault>() 
            };

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var filter = srequest.Filter();

            //Reset All Contacts To Default.
            var OrderApprovalRuleId = OarInfo.OrderApprovalRuleId;
            
            var _values = new Dictionary<string, object>{
                { nameof(Transact.PriceLists.Infos.ContactDefault.OrderApprovalRuleId), 0},
                { nameof(Transact.PriceLists.Infos.ContactDefault.OrderApprovalId), 0}
            };
         
            // Reset step: only rows this rule assigned automatically and not excluded or set
            // manually go back to rule 0 and approval 0, so manual choices survive a refresh.
            var updateQry = new Update("GalmelioTransact_ContactDefault").Values(_values)
                        .Where(Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.OrderApprovalRuleId), OrderApprovalRuleId, "OrderApprovalRuleId_1")
                         & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.IsOrderApprovalExcluded), false)
                         & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.ManualOrderApproval), false)
                         & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.IsOrderApprovalAutomated), 1)
                        );

            if (ContactId != 0) 
            {
                // For a single contact the condition adds ContactId, which limits the reset to
                // that contact's rows.
                updateQry = updateQry.Where(
                    Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.OrderApprovalRuleId), OrderApprovalRuleId, "OrderApprovalRuleId_1")
                    & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.ContactId), ContactId)
                    & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.IsOrderApprovalExcluded), false)
                    & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.IsOrderApprovalExcluded), false)
                    & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.ManualOrderApproval), false)
                    & Exp.Eq(nameof(Transact.PriceLists.Infos.ContactDefault.IsOrderApprovalAutomated), 1)
                );

            }

            
            var updateResult = await _repository.ExecuteAsync(request, updateQry);



            // An inactive rule stops after the reset, leaving its former contacts unassigned.
            if (OarInfo.StatusId != (int)Status.Active)
            {
                return ActionResponse.CreateSuccessResponse("Order Approval Rules ReConfigured Successfully");
            }

            var includedTags_Array = includedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var excludedTags_Array = excludedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var TagsLobs_Array = TagLobs.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            if (includedTags_Array.Length > 0 || excludedTags_Array.Length > 0 || (TagsLobs_Array.Length > 0 && TagLobs != "0"))
            {
                // The base query pairs each contact with every lob whose tag group matches the
                // group of a tag on that contact.
                var select = new Select()
                    .From("galmeliocrm_contacts c")                    

                    .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("c.contactid", "ti.refid")) 
                    .InnerJoin("unibasecmn_tags t", Exp.EqColumns("t.tagid", "ti.tagid"))
                    
                    .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "t.taggroupid"))

                    .Columns("c.contactid, l.lobid").Distinct();

                if (includedTags_Array.Length > 0 || excludedTags_Array.Length > 0)
                {
                    if (includedTags_Array.Length > 0)
                    {
                        // long.Parse throws on any non-numeric entry, so stored ids must be plain
                        // numbers.
                        long[] includedTags_Ids = Array.ConvertAll(includedTags_Array, s => long.Parse(s));

                        var q1 = new Select().From("unibasecmn_tagparents").Where(Exp.In("parentid", includedTags_Ids)).Columns("tagid");

                        // An included tag matches either directly or through any tag listed under
                        // it as parent in unibasecmn_tagparents.
                        select = select.Where(Exp.In("ti.tagid", q1) | Exp.In("ti.tagid", includedTags_Ids));

                    }

                    if (excludedTags_Array.Length > 0)
                    {

                        long[] excludedTags_Ids = Array.ConvertAll(excludedTags_Array, s => long.Parse(s));

                        var q1 = new Select().From("unibasecmn_tagparents").Where(Exp.In("parentid", excludedTags_Ids)).Columns("tagid");

                        var q2 = new Select().From("unibasecmn_tagitems as internal_tagitems").Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("refid").Distinct();

                        var q3 = new Select().From("unibasecmn_tagitems as internal_tagitems").InnerJoin("unibasecmn_tags t1", Exp.EqColumns("t1.tagid", "internal_tagitems.tagid"))
                            .InnerJoin("galmeliocmn_lobs l1", Exp.EqColumns("t1.taggroupid", "l1.taggroupid"))
                            .Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("lobid").Distinct();


                        // A pair is dropped only when its contact carries an excluded tag (or one
                        // of its children) and its lob belongs to the tag group of an excluded
                        // tag. If either condition fails, the pair is kept.
                        select = select.Where(!Exp.In("c.contactid", q2) | !Exp.In("lobid", q3));
                    }

                    if (ContactId != 0)
                    {
                        select = select.Where(Exp.Eq("c.contactid", ContactId));
                    }
                }

                if (TagsLobs_Array.Length > 0 && TagLobs != "0")
                {
                    long[] TagLob_Ids = Array.ConvertAll(TagsLobs_Array, s => long.Parse(s));
                    // When lob tag groups are set, this query replaces the tag-based one entirely,
                    // so included and excluded tags no longer shape the result.
                    select = new Select()
                    .From("galmeliocrm_contacts c")
                    .InnerJoin("unibasecmn_groupwisetags gwt", Exp.EqColumns("c.contactid", "gwt.refid"))
                    .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("l.taggroupid", "gwt.taggroupid"))                   
                    .Columns("c.contactid, l.lobid").Distinct();
                    // When a contact is given, rows are filtered by that contact alone; otherwise
                    // they are filtered by the configured tag group ids.
                    if (ContactId != 0)
                    {
                        select = select.Where(Exp.Eq("gwt.refid", ContactId));
                    }
                    else
                    {
                        select = select.Where(Exp.In("gwt.taggroupid", TagLob_Ids));
                    }
                }

                // Sorting by contactid matches DefaultSort below, so rows come back ordered by
                // contact.
                srequest.SortBy(new SortList { new Sort("contactid") });

                SelectOptions options = new SelectOptions()
                {
                    DefaultSort = "contactid",
                    Parameters = select.GetParameters(Unibase.Data.Sql.SqlDialect.Default()),
                    Query = select.ToString(),
                    __TableName = ""
                };

                // The built SQL and its parameters travel in options, and the rows come back as a
                // JSON string in Result.Data.
                var Contacts_Json = await GetJsonAsync(srequest, "", options);

                if (Contacts_Json.Result != null && Contacts_Json.Result.Data != "")
                {
                    var ContactsInfo = JsonHelper.DeserializeJson<List<PriceLists.Infos.ContactDefault>>(Contacts_Json.Result.Data);

                    // The query rows hold only contactid and lobid, so the exclusion flag is set
                    // to false explicitly before the pairs are saved.
                    ContactsInfo.ForEach(x =>
                    {
                        x.IsOrderApprovalExcluded = false; 
                    });

                    contactDefaults.Result.AddRange(ContactsInfo);
                }
            }

            if (contactDefaults.Result != null && contactDefaults.Result.Count > 0)
            {
                foreach (var contactDefault in contactDefaults.Result)
                {
                    long Contact_Id = contactDefault.ContactId;

                    var conEntity = new ContactDefaultEntity();

                    // Each pair is checked against its existing ContactDefault row for that lob.
                    // Rows flagged excluded, manual, or manual contact are left untouched.
                    var conDefault = await _contactDetailManager.GetContactDefaultAsync(srequest, Contact_Id, contactDefault.LobId);
                    if (conDefault != null && conDefault.Result != null)
                    {
                        var _isExcluded = conDefault.Result.IsOrderApprovalExcluded;
                        var _isManualContact = conDefault.Result.IsOrderApprovalManualContact;
                        var _isManualAdded = conDefault.Result.ManualOrderApproval;
                        if (_isExcluded || _isManualAdded || _isManualContact)
                        {
                            continue;
                        }

                    }

                    // Without an existing row a new entity is created; otherwise the stored entity
                    // is loaded by its id so the save works on that record.
                    if (conDefault == null || conDefault.Result == null)
                    {
                        conEntity = new ContactDefaultEntity() { __IsNewEntity = true };

                    }
                    else
                    {
                        conEntity = await _repository.GetAsync<ContactDefaultEntity>(srequest, conDefault.Result.ContactDefaultId);
                    }

                    conEntity.ContactId = Contact_Id;
                    conEntity.OrderApprovalRuleId = OarInfo.OrderApprovalRuleId;
                    conEntity.LobId = contactDefault.LobId;
                    // The approval id is cleared and the row is marked automated, which is what
                    // the reset step matches on the next refresh.
                    conEntity.OrderApprovalId = 0;
                    conEntity.IsOrderApprovalExcluded = contactDefault.IsOrderApprovalExcluded;                  
                    conEntity.IsOrderApprovalAutomated = 1;
                    conEntity.IsOrderApprovalManualContact = false;

                    var result = await _repository.SaveAsync<ContactDefaultEntity>(request, conEntity);
                }
            }


            return ActionResponse.CreateSuccessResponse("Order Approval Rules ReConfigured Successfully");
        }


        /// <summary>
        /// Passes the request's filter straight to the generic list read for SKU recommendations.
        /// </summary>
        public async Task<SelectResponse<List<SkuRecommendation>>> GetSkuRecommendationAsync(SelectRequest srequest)
        {
            return await GetListAsync<SkuRecommendation>(srequest);
        }

        public async Task<SelectResponse<SkuRecommendation>> GetSkuRecommendationAsync(SelectRequest request, long SkuRecommendationId)
        {
            // The id condition is ANDed onto the caller's existing filter and written back into
            // the same request, so the request keeps this narrowed filter after the call.
            Exp filter = request.Filter();

            filter &= Exp.Eq(SkuRecommendation.Property.SkuRecommendationId.ToString(), SkuRecommendationId);
            request.Filter(filter);

            return await this.GetSingleAsync<SkuRecommendation>(request);
        }





        [ActionMethod(UniqueName = "galmelio_transact_refreshskurecommendation", AppName = "transact", ModuleName = "automationrules", PackageName = "galmelio", MethodName = "refreshskurecommendation", ApiName = "refresh skurecommendation", Description = "refresh skurecommendation", ParamName1 = "skurecommendationid")]
        public async Task<ActionResponse> RefreshSkuRecommendationAsync(ActionRequest request, long SkuRecommendationId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();
            IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();


            // Uses the single-item overload, which also narrows the filter on srequest to this id.
            var ruleInfo = await this.GetSkuRecommendationAsync(srequest, SkuRecommendationId);
            if (ruleInfo.Result != null)
            {
                // The refresh runs only when this app is installed, and its installed app id is
                // passed along with the task.
                var InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_SkuRecommendationRule_App_SkuRecommendationRule");
                if (InstalledAppInfo.Result != null)
                {
                // The refresh is handed to the reminder manager's task runner rather than run
                // inline here. It calls the overload that takes the loaded rule and a contact id
                // of 0.
                await _reminderManager.RunUnibaseTaskAsync<Task<ActionResponse>>(request, "SKu Recommendation '" + ruleInfo.Result.RuleName + "' ReConfigure", () => RefreshSkuRecommendationAsync(request, ruleInfo.Result, 0), true, InstalledAppInfo.Result.InstalledAppId, SkuRecommendationId);
            }
            }

            // The same success response is returned whether or not a task was started.
            return ActionResponse.CreateSuccessResponse(" Sku Recommendation ReConfigured Successfully");
        }


       
    }
}
