/*
 * Handles a form action that adds a contact to an order approval rule for one line of business.
 * ExecuteAsync copies the posted fields under lower-cased keys, then reads the rule, contact, line
 * of business and optional approval ids. It rejects the request if any contact default row already
 * links that contact, line of business and rule. Otherwise it looks up an existing included
 * contact default row for the contact and line of business. It then returns the normalized fields,
 * with that row's id as the primary key.
 */
using System;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Collections;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Platform.Managers;
using System.Collections.Generic;
using Unibase.Data.Sorting;
using Unibase.Data.Enums;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Automation.ActionProviders
{
    public class AddOrderApprovalRuleContactActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.AddOrderApprovalRuleContactActionProvider";

        public string FormActionName => "AddOrderApprovalRuleContact";

        public string Description => "AddOrderApprovalRuleContact ActionProvider";

        public UniqueKey UniqueId => Actions.AddOrderApprovalRuleContact;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            object IdValue = providerObject.IdValue;
            var obj = (ExpandoObject)providerObject.RequestObject;
            var pkValue = providerObject.DefaultPKValue;
            Unibase.Platform.Data.SelectRequest srequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);

            var dictObj = obj as IDictionary<string, object>;
            var dictObjs = new ExpandoObject() as IDictionary<string, object>;
            // Keys are lower-cased so later lookups ignore the caller's casing. Two keys that
            // differ only by case make Add throw on the second one.
            foreach (var propertyInfo in dictObj)
            {
                var key = propertyInfo.Key;
                var value = propertyInfo.Value;
                dictObjs.Add(key.ToLower(), value);
            }
            dictObj = dictObjs;
            long ContactDefaultId = 0;
            long OrderApprovalId = 0;
            // The rule id, contact id and line of business id are required: indexing a missing key
            // throws. The approval id is optional and stays 0 when absent.
            var OrderApprovalRuleId = Convert.ToInt64(Convert.ToString(dictObj["orderapprovalruleid"]));
            if (dictObj.ContainsKey("orderapprovalid"))
            {
                OrderApprovalId = Convert.ToInt64(Convert.ToString(dictObj["orderapprovalid"]));
            }
            var ContactId = Convert.ToInt64(Convert.ToString(dictObj["contactid"]));
            var LobId = Convert.ToInt64(Convert.ToString(dictObj["lobid"]));
            SelectResponse<List<ContactDefault>> contactDefaultInfo = new SelectResponse<List<ContactDefault>>()
            { Result = new List<ContactDefault>() };

            // Matches rows on all three ids, whether they are included or excluded, so either kind
            // blocks a duplicate.
            var select1 = new Unibase.Data.Sql.Select()
                                   .From("galmeliotransact_contactdefault cd")
                                   .Where("contactid", ContactId)
                                   .Where("lobid", LobId)
                                   .Where("orderapprovalruleid", OrderApprovalRuleId).AllColumns();

            // This is the same object as srequest, not a copy, so the sort set here also applies
            // to the GetJsonAsync call below.
            SelectRequest request1 = srequest;
            SortList sortList = new SortList();
            sortList.Add(new Sort("contactid", SortOrder.Ascending));
            request1.SortBy(sortList);
            SelectOptions s = new SelectOptions();
            s.DefaultSort = "contactid";
            s.Parameters = (List<Parameter>)select1.GetParameters(SqlDialect.Default());
            s.Query = select1.ToString();
            s.__TableName = "";
            SelectOptions options = s;
            var ItemsList_Json = await base.GetJsonAsync(srequest, "", options);
            // An empty data string stands for no matching rows, and the list stays empty.
            if (ItemsList_Json.Result.Data != "")
            {
                var infoList1 = ((List<ContactDefault>)JsonHelper.DeserializeJson<List<ContactDefault>>((ItemsList_Json.Result.Data)));
                contactDefaultInfo.Result.AddRange(infoList1);
            }

            if (contactDefaultInfo.Result != null)
            {
                // Included rows are checked first, so a contact with both kinds of row gets the
                // included message.
                var included = contactDefaultInfo.Result.Find(x => x.IsOrderApprovalExcluded == false);
                if (included != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Name Already Exist In Included Contact");
                }

                var excluded = contactDefaultInfo.Result.Find(x => x.IsOrderApprovalExcluded == true);
                if (excluded != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Name Already Exist In Excluded Contact");
                }
            }
            // Starts from the request's own filter and narrows it to included rows for this
            // contact and line of business, across every rule. The scalar result becomes the
            // primary key of the returned object.
            var exp = srequest.Filter();
            exp &= Exp.Eq("contactid", ContactId);
            exp &= Exp.Eq("lobid", LobId);
            exp &= Exp.Eq("isorderapprovalexcluded", false);
            Select select = new Unibase.Data.Sql.Select("galmeliotransact_contactdefault")
                .Columns("coalesce(contactdefaultid, 0) as contactdefaultid")
                .Where(exp);
            ContactDefaultId = await BaseManager._dbContext.ExecuteScalarAsync<long>(base.GetConnectionAsync(srequest), select.ToString(), InstructionType.Parameterized, select.GetParameters(SqlDialect.Default()));
            // These values overwrite the posted ones, so the response holds the parsed ids and
            // marks the contact as manually added and not excluded.
            dictObj["contactdefaultid"] = ContactDefaultId;
            dictObj["orderapprovalruleid"] = OrderApprovalRuleId;
            dictObj["orderapprovalid"] = OrderApprovalId;
            dictObj["isorderapprovalexcluded"] = false;
            dictObj["lobid"] = LobId;
            dictObj["isorderapprovalautomated"] = 0;
            dictObj["isorderapprovalmanualcontact"] = true;
            dictObj["contactid"] = ContactId;
            FormActionResponse res = new FormActionResponse();
            // The cast succeeds because dictObj was replaced by a dictionary created from an
            // ExpandoObject.
            res.Obj = dictObj as ExpandoObject;
            res.PkValue = ContactDefaultId;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", res);
        }

        /// <summary>
        /// Each read builds a new one-item list holding this action's key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.AddOrderApprovalRuleContact };
            }
        }
    }
}
