/*
 * Links a contact to a pricing, order-approval or payment-term rule through a form action.
 * ExecuteAsync checks the request object for a rule-id key, in a fixed order, and handles only the
 * first one it finds. For that key it asks the rule manager whether the contact is already linked
 * to the rule. If so, it stops with an error. Otherwise it looks up the rule's form by name and
 * saves the object through the form manager. Every path that gets past these checks returns
 * success carrying the request object and the provider's default primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Taxes.ActionProviders
{
    class AddContactPreAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.AddContactPreActionProvider";

        public string FormActionName => "AddContact";

        public string Description => "AddContact Pre ActionProvider";

        public UniqueKey UniqueId => Actions.AddContact;

        public int ActionType => 1;

        /// <summary>
        /// Returns an error response only when the contact is already in the rule. An object with
        /// none of the three rule keys saves nothing and still returns success.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParams = providerObject.DocParametersList;
            var pk = providerObject.DefaultPKValue;
            var ruleManager = DependencyConfig.Resolve<IRuleManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            IDictionary<string, object> formObj = obj;
            // Built once from the incoming request and reused for every rule lookup and form
            // lookup below.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            dynamic newcrmObj = formObj;
            var paramList = new List<Parameter>();
            // The branches are exclusive, so an object holding both pricecoderuleid and
            // PaymentTermRuleId is handled only as a price-code rule.
            if (((IDictionary<string, object>)obj).ContainsKey("pricecoderuleid"))
            {               
                // Each id must be present and its text must parse as a long; for example "42"
                // becomes 42. A missing key or text such as "4a" throws instead of returning an
                // error response.
                long contactid = Convert.ToInt64(((IDictionary<string, object>)obj)["contactid"].ToString());
                long priceCodeRuleId = Convert.ToInt64(((IDictionary<string, object>)obj)["pricecoderuleid"].ToString());
                long lobId = Convert.ToInt64(((IDictionary<string, object>)obj)["lobid"].ToString());
                var contact = await ruleManager.GetContactDefaultByPriceCodeIdAsync(selectRequest, contactid, lobId, priceCodeRuleId);
                // A non-null lookup result means the contact already belongs to this rule, so the
                // method returns error code "1" before anything is saved.
                if (contact.Result != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Already Exist In This Rule");
                }
                // The form id is resolved from the form's name on each call. The whole request
                // object, rule key included, is then saved through that form.
                var formId = (await formManager.GetFormAsync(selectRequest, "Galmelio_Transact_PriceCodeRules_CreatePriceCodeRules")).Result.FormId;
                object priceCodeAss = await formManager.SaveDynFormAsync(request,formId,newcrmObj);
            }
           
            else if (((IDictionary<string, object>)obj).ContainsKey("OrderApprovalRuleId"))
            {               
                long contactid = Convert.ToInt64(((IDictionary<string, object>)obj)["contactid"].ToString());
                long orderApprovalId = Convert.ToInt64(((IDictionary<string, object>)obj)["OrderApprovalRuleId"].ToString());
                // Unlike the price-code and payment-term branches, this lookup takes no
                // line-of-business id.
                var contact = await ruleManager.GetContactDefaultByOrderApprovalRuleIdAsync(selectRequest, contactid, orderApprovalId);
                if (contact.Result != null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Already Exist In This Rule");
                }
                var formId = (await formManager.GetFormAsync(selectRequest, "Galmelio_Transct_OrderApprovalruleConatct")).Result.FormId;
                object ruleConatact = await formManager.SaveDynFormAsync(request,formId,newcrmObj);
            }
            else if (((IDictionary<string, object>)obj).ContainsKey("PaymentTermRuleId"))
            {
               // This branch reads Pascal-case keys (ContactId, LobId), while the price-code
               // branch reads lowercase contactid and lobid.
               long contactId = Convert.ToInt64(((IDictionary<string, object>)obj)["ContactId"].ToString());
               long paymentTermRuleId = Convert.ToInt64(((IDictionary<string, object>)obj)["PaymentTermRuleId"].ToString());
               long lobId = Convert.ToInt64(((IDictionary<string, object>)obj)["LobId"].ToString());
               var contact = await ruleManager.GetContactDefaultAsync(selectRequest, contactId, lobId, paymentTermRuleId);
                if (contact.Result != null)
                {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Customer Already Exist In This Rule");
                }
                var formId = (await formManager.GetFormAsync(selectRequest, "Galmelio_Transact_automation_paymenttermrule_includedContacts")).Result.FormId;              
                object paymentTermAss = await formManager.SaveDynFormAsync(request, formId, newcrmObj);
            }
           

            // The response carries the original request object and the provider's default key, not
            // anything returned by the save.
            FormActionResponse formAction = new FormActionResponse();
            formAction.Obj = ((IDictionary<string, object>)obj) as ExpandoObject;
            formAction.PkValue = pk;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Customer Added Successfully", formAction);
        }

        /// <summary>
        /// Lists the same action key that UniqueId exposes.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.AddContact };
    }
}
