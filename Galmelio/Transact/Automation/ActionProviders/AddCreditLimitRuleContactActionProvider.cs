/*
 * Validates a request to add a contact to a credit limit rule and, if it passes, builds the record
 * to save. ExecuteAsync copies the request fields under lowercase keys and reads the contact and
 * rule ids. It then queries the contact details table for rows with that contact and rule, and
 * rejects the request if any exist. Otherwise it asks the rule manager for the rule and this
 * contact's limit, takes a contact detail id from the detail manager, and returns the filled
 * object with that id as PkValue.
 */
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Sorting;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Automation.ActionProviders
{
    public class AddCreditLimitRuleContactActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.AddCreditLimitRuleContactActionProvider";
        public string FormActionName => "AddCreditLimitRuleContact";
        public string Description => "AddCreditLimitRuleContact ActionProvider";
        public UniqueKey UniqueId => Actions.AddCreditLimitRuleContact;
        public int ActionType => 1;
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            ExpandoObject reqObj = providerObject.RequestObject;
            long defaultPkValue = providerObject.DefaultPKValue;
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            IContactDetailManager detailManager = DependencyConfig.Resolve<IContactDetailManager>();
            IRuleManager ruleManager = DependencyConfig.Resolve<IRuleManager>();
            var obj = reqObj as IDictionary<string, object>;
            IDictionary<string, object> expando = new ExpandoObject();
            var dict = obj as IDictionary<string, object>;
            // Copying keys in lower case lets the lookups below match whatever casing the request
            // used; two request keys that differ only by case would make Add throw.
            foreach (var pair in dict)
            {
                expando.Add(pair.Key.ToLower(), pair.Value);
            }

            obj = expando as IDictionary<string, object>;

            long contactDetailId = 0;
            decimal creditLimit = 0;
            // A missing key throws KeyNotFoundException, a null value fails on ToString, and
            // non-numeric text throws FormatException, so both ids must be present and numeric.
            var creditRuleId = Convert.ToInt64(obj["creditruleid"].ToString());
            var contactId = Convert.ToInt64(obj["contactid"].ToString());
            SelectResponse<List<ContactDetail>> csresponse = new SelectResponse<List<ContactDetail>>();
            csresponse.Result = new List<ContactDetail>();

            var query = new Unibase.Data.Sql.Select()
            .From("galmeliotransact_contactdetails cd").Where("contactid", contactId).Where("creditruleid", creditRuleId).Columns("ContactDetailId, IsExcluded, ContactId");

            selectRequest.SortBy(new SortList() { new Sort("contactid", SortOrder.Asc) });

            SelectOptions option = new SelectOptions
            {
                DefaultSort = "contactid",
                Parameters = query.GetParameters(Unibase.Data.Sql.SqlDialect.Default()),
                Query = query.ToString()
            };
            option.__TableName = "";
            var response = await GetJsonAsync(selectRequest, "", option);
            // An empty Data string means no matching rows, which leaves the list empty so both
            // duplicate checks below pass.
            if (response.Result.Data != "")
            {
                var data = JsonHelper.DeserializeJson<List<ContactDetail>>(response.Result.Data);
                csresponse.Result.AddRange(data);
            }

            if (csresponse.Result != null)
            {
                // Included rows are checked first, so a contact with both included and excluded
                // rows for this rule gets the included message; any existing row blocks the add.
                ContactDetail activeItem = csresponse.Result.Find(x => !x.IsExcluded);
                if (activeItem != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Name Already Exist In Included Contact");
                }
                ContactDetail deactiveItem = csresponse.Result.Find(x => x.IsExcluded);
                if (deactiveItem != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Name Already Exist In Excluded Contact");
                }
                activeItem = null;
                deactiveItem = null;
            }
            var creditLimitDataRequest = await ruleManager.GetCreditRuleAsync(selectRequest, Convert.ToInt64(creditRuleId));
            // If the rule is not found, creditLimit stays 0 in the returned object.
            if (creditLimitDataRequest.Result != null)
            {
                creditLimit = await ruleManager.GetCreditLimitAsync(selectRequest, creditLimitDataRequest.Result, contactId);
            }
            var MaxContactDetailId = await detailManager.GetContactDetailAsync(selectRequest, contactId);
            // With no detail returned, contactDetailId stays 0, and that 0 is also used as the
            // response's PkValue.
            if (MaxContactDetailId.Result != null)
            {
                contactDetailId = MaxContactDetailId.Result.ContactDetailId;
            }

            // These assignments overwrite any request values under the same keys; isexcluded false
            // marks the new contact as included, and the flags record it as a manual,
            // non-automated entry.
            obj["contactdetailid"] = contactDetailId;
            obj["creditruleid"] = creditRuleId;
            obj["isexcluded"] = false;
            obj["creditlimit"] = creditLimit;
            obj["isautomated"] = 0;
            obj["isoverridecreditlimit"] = 0;
            obj["iscreditlimitmanualcontact"] = true;
            obj["contactid"] = contactId;
            var formActionResponse = new FormActionResponse();
            // obj is the lowercased copy, so the returned object carries lowercase keys rather
            // than the request's original casing.
            formActionResponse.Obj = obj as ExpandoObject;
            formActionResponse.PkValue = contactDetailId;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
        }

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.AddCreditLimitRuleContact };

    }
}
