/*
 * Prepares the form object for adding a contact to a payment term rule. It copies the request
 * object with lowercased keys and looks up the contact's existing default row for the given
 * contact and lobid, limited to rows not excluded from payment terms. It then returns the object
 * with that row's id and fixed manual-contact flags set. Nothing is written to the database here;
 * the caller receives the prepared object together with the default primary key value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;


namespace Galmelio.Transact.Automation.ActionProviders
{
    public class AddPaymentTermRuleContactActionProvider : BaseFormActionProvider, IFormActionProvider

    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.AddPaymentTermRuleContactActionProvider";

        public string FormActionName => "AddPaymentTermRuleContact";

        public string Description => "AddPaymentTermRuleContact ActionProvider";

        public UniqueKey UniqueId => Actions.AddPaymentTermRuleContact;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var DefaultPKValue = providerObject.DefaultPKValue;
            var Id = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            SelectRequest srequest = SelectRequest.FromRequest(request);

            IDictionary<string, object> dictObj = obj;
            IDictionary<string, object> tmp = new ExpandoObject();
            // Keys are copied in lowercase so the lookups below match whatever casing the client
            // sent; two keys differing only in case would make Add throw.
            foreach (var prop in dictObj)
            {
                tmp.Add(prop.Key.ToLower(), prop.Value);
            }
            dictObj = tmp;

            long ContactDefaultId = 0;
            // paymenttermruleid, contactid and lobid must be present, or the indexer throws; a
            // value such as "42" becomes 42, and a non-numeric value makes Convert.ToInt64 throw.
            object PaymentTermRuleId = Convert.ToInt64(Convert.ToString(dictObj["paymenttermruleid"]));
            // paymenttermid is optional and becomes 0 when the key is absent.
            long PaymentTermId = (dictObj.ContainsKey("paymenttermid")) ? Convert.ToInt64(Convert.ToString(dictObj["paymenttermid"])) : 0;
            object ContactId = Convert.ToInt64(Convert.ToString(dictObj["contactid"]));
            object LobId = Convert.ToInt64(Convert.ToString(dictObj["lobid"]));

            Select select = new Select("galmeliotransact_contactdefault").AllColumns();
            // The request's own filter is narrowed with AND, so only rows that pass both it and
            // the contact, lobid and not-excluded conditions are returned.
            Exp filter = srequest.Filter();
            filter &= Exp.Eq("contactid", ContactId);
            filter &= Exp.Eq("lobid", LobId);
            filter &= Exp.Eq("ispaymenttermexcluded", false);
            string sql = select.Where(filter).ToString();
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var parameters = select.GetParameters(SqlDialect.Default());
            var datatable = await dbcon.GetTableAsync(GetConnectionAsync(request), sql, InstructionType.Select, parameters);
            // Only the first matching row is used; with no match the id is 0.
            if (datatable.Rows.Count > 0)
            {
                ContactDefaultId = Convert.ToInt64(datatable.Rows[0]["contactdefaultid"]);
            }
            else
            {
                ContactDefaultId = 0;
            }

            // Parsed longs replace the raw request values, and the flags mark the entry as manual
            // and not excluded; ispaymenttermautomated is stored as integer 0 while the other
            // flags are booleans.
            dictObj["contactdefaultid"] = ContactDefaultId;
            dictObj["paymenttermruleid"] = PaymentTermRuleId;
            dictObj["paymenttermid"] = PaymentTermId;
            dictObj["ispaymenttermexcluded"] = false;
            dictObj["ispaymenttermautomated"] = 0;
            dictObj["ispaymenttermmanualcontact"] = true;
            dictObj["contactid"] = ContactId;
            dictObj["lobid"] = LobId;
            FormActionResponse res = new FormActionResponse
            {
                Obj = dictObj as System.Dynamic.ExpandoObject,
                PkValue = DefaultPKValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }


        public List<UniqueKey> AppliedApps => new List<UniqueKey>()
        {
            Actions.AddPaymentTermRuleContact
        };
    }

}
