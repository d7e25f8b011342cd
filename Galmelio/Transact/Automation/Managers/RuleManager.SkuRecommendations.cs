/*
 * Rebuilds which SKU recommendation rule and collection each contact default row points at, per
 * contact and business line. A refresh first detaches every contact default that points at the
 * given rule, optionally only for one contact. For an active rule it then runs a SQL query that
 * matches contacts through their tags to business lines, and creates or updates one contact
 * default per matched contact and business line. The contact-scoped entry point repeats this for
 * every rule returned by GetSkuRecommendationAsync, in the order returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Entities;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using ActionRequest = Unibase.Platform.Data.ActionRequest;
using ActionResponse = Unibase.Platform.Data.ActionResponse;
using SelectResponse = Unibase.Platform.Data.SelectResponse;
using Transaction = Unibase.Platform.Data.RequestTransaction;
using Unibase.Data.Sql;
using Galmelio.Transact.PriceLists.Managers;

namespace Galmelio.Transact.Automation.Managers
{
    partial class RuleManager : BaseManager, IRuleManager
    {
        /// <summary>
        /// Only a ContactId other than zero limits both the reset and the matching to that contact;
        /// zero covers all contacts. The per-rule reset, match and save results are not checked, so
        /// any path past the null check ends in a success response.
        /// </summary>
        public async Task<ActionResponse> RefreshSkuRecommendationAsync(ActionRequest request, SkuRecommendation skInfo, long ContactId)
        {
            IOrganizationManager _organizationManager = DependencyConfig.Resolve<IOrganizationManager>();
            ILobManager _LobManager = DependencyConfig.Resolve<ILobManager>();
            IContactDetailManager _contactDetailManager = DependencyConfig.Resolve<IContactDetailManager>();

            // A null rule is the only case that returns an error response, and it returns before
            // anything is written.
            if (skInfo == null)
            {
                return ActionResponse.CreateErrorResponse("1", "Sku Recommendation not found");
            }

            string includedTags = skInfo.IncludedTags;
            if (!string.IsNullOrEmpty(includedTags))
            {
                // Tag lists arrive pipe-separated, so "|12|15|" becomes "12,15" once pipes are
                // turned into commas and edge commas are trimmed.
                includedTags = includedTags.Replace('|', ',').Trim(',');
            }

            string excludedTags = skInfo.ExcludedTags;
            if (!string.IsNullOrEmpty(excludedTags))
            {
                excludedTags = excludedTags.Replace('|', ',').Trim(',');
            }

            // A lone "0" counts as no tags, so "0|" (trimmed to "0") also ends up empty.
            if (includedTags == "0" || string.IsNullOrEmpty(includedTags))
            {
                includedTags = "";
            }

            if (excludedTags == "0" || string.IsNullOrEmpty(excludedTags))
            {
                excludedTags = "";
            }



            SelectResponse<List<ContactDefault>> contactDefaults = new SelectResponse<List<ContactDefault>>() { Result = new List<ContactDefault>() };
            SelectRequest srequest = SelectRequest.FromRequest(request);

            Unibase.Data.Expressions.Exp exp = srequest.Filter();
            long SkuRecommendationId = skInfo.SkuRecommendationId;
            var collectionid = skInfo.CollectionId;
            var _values = new Dictionary<string, object>()
            {
                { "SkuRecommendationId", 0 },
                { "CollectionId", 0 }
            };

            // Every default row still pointing at this rule gets its rule and collection reset to
            // zero before matching, so contacts that no longer qualify lose the assignment.
            var updateQry = new Update("GalmelioTransact_ContactDefault").Values(_values).Where(Exp.Eq("SkuRecommendationId", SkuRecommendationId, "SkuRecommendationId_1"));
            if (ContactId != 0)
            {
                // For a single contact, the condition adds the contact id to the rule match, so
                // other contacts' rows keep their assignment.
                updateQry = updateQry.Where(Exp.Eq("SkuRecommendationId", SkuRecommendationId, "SkuRecommendationId_1")
                    & Exp.Eq("ContactId", ContactId));
            }

            ActionResponse updateResult = await _repository.ExecuteAsync(request, updateQry);

            // An inactive rule stops here, after the reset, so the rule stays detached from every
            // matched row.
            if (skInfo.StatusId != 1)
            {
                return ActionResponse.CreateSuccessResponse("Sku Recommendation  ReConfigured Successfully");
            }

            // Splitting "" yields one empty entry, which the filter drops, so no tags gives an
            // empty array and skips matching entirely.
            string[] includedTags_Array = includedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
            string[] excludedTags_Array = excludedTags.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();

            // Without included tags nothing is matched, even if excluded tags are set, and the
            // save loop below does nothing.
            if ((includedTags_Array.Length > 0))
            {

                //Select query 
                Select select = new Select()
                    .From("galmeliocrm_contacts c")
                    .InnerJoin("unibasecmn_tagitems ti", Exp.EqColumns("c.contactid", "ti.refid"))
                    .InnerJoin("unibasecmn_tags t", Exp.EqColumns("t.tagid", "ti.tagid"))
                    .InnerJoin("galmeliocmn_lobs l", Exp.EqColumns("t.taggroupid", "l.taggroupid"))
                    .InnerJoin("unibasecmn_taggroups tg", Exp.EqColumns("tg.taggroupid", "t.taggroupid"))
                    .InnerJoin("unibasecmn_tagcollection tc", Exp.EqColumns("tc.taggroupid", "tg.taggroupid"))
                    .Columns("c.contactid, tg.taggroupid").Distinct();

                if ((includedTags_Array.Length > 0))
                {
                    // Each tag id must parse as a whole number; a non-numeric entry makes
                    // Int64.Parse throw a FormatException here, after the reset has already run.
                    long[] includedTags_Ids = Array.ConvertAll(includedTags_Array, s => Int64.Parse(s));

                    Select q1 = new Select()
                    .From("unibasecmn_tagparents")
                    .Where(Exp.In("parentid", includedTags_Ids))
                    .Columns("tagid");

                    // A tag item qualifies when its tag is one of the included ids or is listed
                    // under one of them as a parent in the tag parents table.
                    select = select.Where(Exp.In("ti.tagid", q1) | Exp.In("ti.tagid", includedTags_Ids));
                }
                if ((excludedTags_Array.Length > 0))
                {
                    long[] excludedTags_Ids = Array.ConvertAll(excludedTags_Array, s => Int64.Parse(s));

                    Select q1 = new Select()
                    .From("unibasecmn_tagparents")
                    .Where(Exp.In("parentid", excludedTags_Ids))
                    .Columns("tagid");
                    // q2 collects contacts tagged with an excluded tag or a child of one, and q3
                    // collects the business lines whose tag group (linked to a tag collection)
                    // holds such a tag.
                    Select q2 = new Select()
                    .From("unibasecmn_tagitems as internal_tagitems")
                    .Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("refid").Distinct();

                    Select q3 = new Select()
                    .From("unibasecmn_tagitems as internal_tagitems")
                    .InnerJoin("unibasecmn_tags t1", Exp.EqColumns("t1.tagid", "internal_tagitems.tagid"))
                    .InnerJoin("galmeliocmn_lobs l1", Exp.EqColumns("t1.taggroupid", "l1.taggroupid"))
                    .InnerJoin("unibasecmn_tagcollection tc", Exp.EqColumns("tc.taggroupid", "t1.taggroupid"))
                    .Where(Exp.In("internal_tagitems.tagid", q1) | Exp.In("internal_tagitems.tagid", excludedTags_Ids)).Columns("lobid").Distinct();

                    // A row survives when its contact is outside q2 or its business line is
                    // outside q3, so both must hit for the row to drop out.
                    select = select.Where(!Exp.In("c.contactid", q2) | !Exp.In("lobid", q3));
                }

                if (ContactId != 0)
                {
                    // For a single contact, matching is narrowed to that contact id, mirroring the
                    // reset above.
                    select = select.Where(Exp.Eq("c.contactid", ContactId));
                }

                SortList sortList = new SortList();
                sortList.Add(new Sort("contactid", SortOrder.Ascending));
                // Rows are requested in ascending contact id, and the contact id is also the
                // default sort in the options below.
                srequest.SortBy(sortList);

                // The built SQL and its parameters are passed as a raw query, so no table name is
                // given.
                SelectOptions options = new SelectOptions
                {
                    Query = select.ToString(),
                    Parameters = select.GetParameters(SqlDialect.Default()),
                    DefaultSort = "contactid",
                    __TableName = ""
                };
                SelectResponse<Json> Contacts_Json = await GetJsonAsync(srequest, "", options);

                // A null result or an empty data string means no contact matched, and nothing is
                // saved.
                if (Contacts_Json.Result != null && Contacts_Json.Result.Data != "")
                {
                    List<ContactDefault> ContactsInfo = JsonHelper.DeserializeJson<List<ContactDefault>>(Contacts_Json.Result.Data);

                    contactDefaults.Result.AddRange(ContactsInfo);

                }


            }
            if (contactDefaults.Result != null && contactDefaults.Result.Count > 0)
            {
                foreach (ContactDefault contactDefault in contactDefaults.Result)
                {
                    long Contact_Id = contactDefault.ContactId;
                    long TagGroupid = contactDefault.TagGroupId;
                    // Each matched row carries a tag group, and its business line is looked up
                    // from that group to key the contact default.
                    SelectResponse<Lob> LobInfo = await _LobManager.GetLobTagGroupsAsync(srequest, TagGroupid);

                    long lobid = LobInfo.Result.LobId;

                    ContactDefaultEntity conEntity = new ContactDefaultEntity();
                    // An existing default for the contact and business line is looked for first,
                    // so each refresh updates that row in place rather than adding one.
                    var conDefault = await _contactDetailManager.GetContactDefaultAsync(srequest, Contact_Id, lobid, 0);
                    if (conDefault == null || conDefault.Result == null)
                    {
                        conEntity = new ContactDefaultEntity() { __IsNewEntity = true };
                    }
                    else
                    {
                        // The full entity is loaded by its id so the save below updates that
                        // stored row.
                        conEntity = await _repository.GetAsync<ContactDefaultEntity>(srequest, conDefault.Result.ContactDefaultId);
                    }


                    // The contact, its business line, the rule and the collection are written, so
                    // the next refresh finds this default again by contact and business line.
                    conEntity.ContactId = Contact_Id;
                    conEntity.LobId = lobid;
                    conEntity.SkuRecommendationId = skInfo.SkuRecommendationId;
                    conEntity.CollectionId = skInfo.CollectionId;
                    // Because the rule id is overwritten, a later rule matching the same contact
                    // and business line replaces an earlier one's assignment.
                    var result = await _repository.SaveAsync(request, conEntity);


                }
            }

            return ActionResponse.CreateSuccessResponse("Sku Recommendation ReConfigured Successfully");
        }

        /// <summary>
        /// Exposes the contact-scoped refresh as an action whose single parameter is the contact
        /// id.
        /// </summary>
        [ActionMethod(
         AppName = "transact",
         PackageName = "galmelio",
      ApiName = "refresh skurecommendation by contact ",
      ModuleName = "automationrules",
      MethodName = "refreshskurecommendationrulebycontact",
      Description = "refresh skurecommendationrule by contact ",
      UniqueName = "galmelio_transact_refreshskurecommendationrulebycontact",
      ParamName1 = "contactid"
        )]

        public async Task<ActionResponse> RefreshSKURecommendationRuleByContactAsync(ActionRequest request, long ContactId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // The rule list is read with the incoming request's select settings, so its filtering
            // applies to which rules are refreshed.
            SelectResponse<List<SkuRecommendation>> rulesInfo = await GetSkuRecommendationAsync(srequest);
            if (rulesInfo.Result != null)
            {
                foreach (SkuRecommendation rule in rulesInfo.Result)
                {
                    // Rules run one after another and each refresh clears then reassigns, so when
                    // several rules match the same contact and business line, the one processed
                    // last keeps it.
                    await RefreshSkuRecommendationAsync(request, rule, ContactId);
                }
            }

            // Individual refresh responses, including a null-rule error, are not inspected, so
            // this call reports success whenever the loop finishes.
            return ActionResponse.CreateSuccessResponse("Sku Recommendation Rule ReConfigured Successfully");
        }
    }
}
