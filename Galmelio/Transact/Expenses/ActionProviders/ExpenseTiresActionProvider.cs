/*
 * Saves per-tire expense limits submitted from a form and returns the form's own data as the
 * response. ExecuteAsync reads a JSON array from the request's "RequestObj" → "Tires" entry and
 * turns it into a list of Tires items. For each item it looks up any existing designation limit by
 * tire, designation and expense category. It then writes a row to
 * galmelioexpense_designationexplimit, updating the match if one was found and inserting
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Core.Helpers;
using Galmelio.Transact.Expenses.Managers.Interfaces;

using Unibase.Dependency;
using System.Dynamic;
using Galmelio.Transact.Expenses.Requests;
using Galmelio.Transact.Expenses.Infos;
using Tires = Galmelio.Transact.Expenses.Requests.Tires;

namespace Galmelio.Transact.Expenses.ActionProviders
{
    /// <summary>
    /// Form action provider bound to the ExpenseTire action key.
    /// </summary>
    class ExpenseTiresActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass { get { return "Galmelio.Transact.Expenses.ActionProviders.ExpenseTiresActionProvider"; } }

        public string FormActionName { get { return "ExpenseTire"; } }

        public string Description { get { return "ExpenseTire ActionProvider"; } }

        public UniqueKey UniqueId { get { return Actions.ExpenseTire; } }

        public int ActionType { get { return 2; } }

        /// <summary>
        /// Lists only the provider's own ExpenseTire key, matching UniqueId.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.ExpenseTire };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var id = providerObject.IdValue;
            var reqObj = providerObject.RequestObject;
            var docParamers = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;
            var req = SelectRequest.FromRequest(request);
            // Reads the request object as a dictionary; "RequestObj" must hold a dictionary with a
            // "Tires" entry whose string form is the JSON array.
            IDictionary<string, object> expandoObj = reqObj;
            var reqobj = expandoObj["RequestObj"] as IDictionary<string, object>;
            var _ExpenseTires = reqobj["Tires"].ToString();
          
            List<Tires> expenseTires = JsonHelper.DeserializeJson<List<Tires>>(_ExpenseTires);
            var _expenManager = DependencyConfig.Resolve<IExpenseManager>();

            var expcatId = expenseTires[0].ExpenseCategoryId;

            foreach (var expenseti in expenseTires)
            {

                // Each value is converted to the numeric type stored in its column before lookup
                // and save.
                long tireid = Convert.ToInt64(expenseti.TireId);
                long designationid = Convert.ToInt64(expenseti.DesignationId);
                long expensecategoryid = Convert.ToInt64(expenseti.ExpenseCategoryId);
                decimal explimit = Convert.ToDecimal(expenseti.ExpLimit);
                decimal proofLimitCheck = Convert.ToDecimal(expenseti.ProofLimit);

                // The tire, designation and category together identify an existing limit row,
                // which decides between update and insert.
                SelectResponse<ExpDesignationLimit> Designlimit = await _expenManager.GetDesignationExpLimit(req, tireid, designationid, expensecategoryid);
                                
                bool isNewEntity = true;
                long recordId = 0;
                // Example: a match with ExpDesignId 17 saves as an update of record 17; no match
                // saves as a new row with Id 0 and lets the identity column assign the key.
                if (Designlimit.Result != null)
                {
                    isNewEntity = false;
                    recordId = Designlimit.Result.ExpDesignId;
                }
                var entityOptions = new EntityOptions
                {
                    Id = recordId,
                    IsIdentity = true,
                    IsNewEntity = isNewEntity,
                    TableName = "galmelioexpense_designationexplimit",
                    PkColumn = "expdesignid",
                    IsExcludeFromAudit = false
                };
                // Keys must match the column names of galmelioexpense_designationexplimit, since
                // the dictionary is written as the row.
                dynamic data = new Dictionary<string, object>();
                
                data.Add("tireid", tireid);
                data.Add("designationid", designationid);
                data.Add("expensecategoryid", expensecategoryid);
                data.Add("explimit", explimit);
                data.Add("ProofLimit", proofLimitCheck);
                // Passes the same id and new-entity flag as entityOptions inside the row data.
                data.Add("__Id", recordId);
                data.Add("__IsNewEntity", isNewEntity);
                data.Add("statusid", 0);

                await _repository.SaveAsync(request, entityOptions, data);
            }

            // Returns the incoming expando object and the default PK value unchanged, not the ids
            // of the saved limit rows.
            var data1 = new FormActionResponse();
            data1.Obj = expandoObj as ExpandoObject;
            data1.PkValue = pkValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", data1);
        }
    }
}
