/*
 * Prepares a price code rule contact record for a form action but writes nothing to the database.
 * ExecuteAsync copies the incoming object into a new ExpandoObject with lower-cased keys and reads
 * the rule, price code, contact and lobid values from it. It then runs one query against the
 * contact default table to find the matching contactdefaultid. The resolved ids and fixed flag
 * values are written back into the same object, which is returned with the provider's default
 * primary key value in a success response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Dynamic;
using System.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Keys;
using Unibase.Dependency;
using Newtonsoft.Json.Linq;


namespace Galmelio.Transact.Automation.ActionProviders
{
    public class AddPriceCodeRuleContactActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Objects.Providers.ActionProviders.AddPriceCodeRuleContactActionProvider";

        public string FormActionName => "AddPriceCodeRuleContact";

        public string Description => "AddPriceCodeRuleContact ActionProvider";

        public UniqueKey UniqueId => Actions.AddPriceCodeRuleContact;

        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;


            SelectRequest srequest = SelectRequest.FromRequest(request);


            IDictionary<string, object> dictObj = obj;
            long ContactDefaultId = 0;
            long PriceCodeId = 0;
            long PriceCodeRuleId = 0;
            
            
            
            
            // Lower-casing the keys lets the lookups below ignore the caller's casing. Two
            // incoming keys that differ only by case collide here, and Add throws
            // ArgumentException.
            IDictionary<string, Object> targetObject = new ExpandoObject();
            var itm = dictObj;
            foreach (var propertyInfo in itm)
            {
                var Key = propertyInfo.Key;
                var Value = propertyInfo.Value;
                targetObject.Add(Key.ToLower(), Value);
            }
            dictObj = targetObject;                
            // The rule and price code ids are optional, so a missing key leaves 0.
            if (dictObj.ContainsKey("pricecoderuleid"))
            {
                PriceCodeRuleId = Convert.ToInt64(dictObj["pricecoderuleid"].ToString());
            }
          
            if (dictObj.ContainsKey("pricecodeid"))
            {
                PriceCodeId = Convert.ToInt64(dictObj["pricecodeid"].ToString());
            }
            // contactid and lobid are required: a missing key throws KeyNotFoundException before
            // any query runs.
            var ContactId = Convert.ToInt64(dictObj["contactid"].ToString());
       
            var LobId = Convert.ToInt64(dictObj["lobid"].ToString());
       






            #region ContactDefault

            Select select = new Select("galmeliotransact_contactdefault").AllColumns();

            // The request's own filter is combined with the contact, lobid and not-excluded
            // conditions, so all of them must match.
            Exp exp = srequest.Filter();

            exp &= Exp.Eq("contactid", ContactId);
            exp &= Exp.Eq("lobid", LobId);
            exp &= Exp.Eq("ispricecodeexcluded", false);

            var sql = select.Where(exp).ToString();
            var dbcon = DependencyConfig.Resolve<IDbContext>();
            var datatable1 = await dbcon.GetTableAsync(GetConnectionAsync(request), sql, InstructionType.Select_Dynamic, select.GetParameters(SqlDialect.Default()));


            // With no matching row, ContactDefaultId stays 0. The query has no ordering, so if
            // several rows match, whichever comes first is used.
            if (datatable1.Rows.Count > 0)
            {
                ContactDefaultId = Convert.ToInt64(datatable1.Rows[0]["contactdefaultid"]);

            }           
            #endregion
            
            // These assignments overwrite or add the normalized values in the lower-cased object,
            // so the returned record always carries every one of these keys.
            dictObj["contactdefaultid"] = ContactDefaultId;
            dictObj["pricecoderuleid"] = PriceCodeRuleId;              
            dictObj["pricecodeid"] = PriceCodeId;
            
            dictObj["ispricecodeexcluded"] = false;
            dictObj["lobid"] = LobId;
            dictObj["ispricecodemanualcontact"] = true;
            dictObj["ispricecodeautomated"] = 0;
            dictObj["contactid"] = ContactId;         
            
           


            FormActionResponse res = new FormActionResponse();
            // dictObj is the ExpandoObject built above, so the cast does not yield null.
            res.Obj = dictObj as ExpandoObject;
            res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", res);
        }

        #region IFormActionProvider Members

        /// <summary>
        /// This lists the same key that UniqueId returns.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>
                                              {
                                                  Actions.AddPriceCodeRuleContact
                                              };

        #endregion
    }
}
