/*
 * Saves the salary template's line items from a form action. ExecuteAsync takes the template id
 * from the salary-template document parameter and reads the Earnings, Deductions and
 * Reimbursements arrays from the request object, each held as JSON text. Each entry is checked
 * against galmeliopayroll_salarytemplateitems by its templateitemid and then saved through the
 * repository, as an update if a row exists or as an insert if not. Entries are saved one by one,
 * and the first failed save ends the call with an error. Execute is the synchronous entry and
 * returns the request object unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// Form action provider registered under the Actions.SalaryEarnings key. It inherits the
    /// repository and the GetDataTable query helper from BaseFormActionProvider.
    /// </summary>
    class SalaryEarningsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.SalaryEarningsActionProvider";

        public string FormActionName => "SalaryEarningsActionProvider";

        public string Description => "SalaryEarningsActionProvider";

        public UniqueKey UniqueId => Actions.SalaryEarnings;

        public int ActionType => 2;

        /// <summary>
        /// A new single-item list is built on each read, so callers cannot change what later reads
        /// return.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.SalaryEarnings };

        /// <summary>
        /// Synchronous entry point. It requires a DocParameters entry in the object and looks up
        /// the fiscal-year parameter, but writes nothing. It returns the same object in a success
        /// response.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            IDictionary<string, dynamic> dictObj = obj;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<DocParameter> docParameters = dictObj["DocParameters"];
            DocParameter docParameter = docParameters.Find(x => x.DocType == "galmeliotransact_fiscalyears");


            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Sucess", dictObj as ExpandoObject);
        }


        /// <summary>
        /// Asynchronous entry point that does the actual saving. It needs RequestObj and
        /// DocParameters in the provider's request object. Results are returned through
        /// ActionResponse codes rather than exceptions, except when input is missing or malformed.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            // DefaultPKValue is copied and echoed back as PkValue in the success response. Nothing
            // in this method changes it.
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, dynamic> dictObj = obj;
            // If RequestObj is missing or is not a string-to-object dictionary, requestObj is null
            // and the first ContainsKey call throws.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<DocParameter> docParameters = dictObj["DocParameters"];

            // Find returns null when no parameter has this DocType, so the Parameters read below
            // would throw. The template parameter is therefore required even when the request has
            // no item arrays.
            DocParameter salarytemplateinfo = docParameters.Find(x => x.DocType == "galmeliopayroll_salarytemplate");
            IDictionary<string, object> salarytemplateinfoData = salarytemplateinfo.Parameters;
            // Every item saved below, of any kind, is tied to this one template id.
            var TemplateId = Convert.ToInt64(salarytemplateinfoData["templateid"]);
            // Each of the three sections is optional. A request with none of the keys saves
            // nothing and still returns success.
            if (requestObj.ContainsKey("Earnings"))
            {
                var EarningEntriesObj = requestObj["Earnings"].ToString();
                // The value's ToString must give a JSON array of objects. When System.Text.Json
                // fills an ExpandoObject, member values are JsonElement, which is why each field
                // below is turned into text before Convert.
                List<ExpandoObject> deserializeJEntriesObj = JsonSerializer.Deserialize<List<ExpandoObject>>(EarningEntriesObj);

                for (int i = 0; i < deserializeJEntriesObj.Count; i++)
                {
                    dynamic data = deserializeJEntriesObj[i];
                    IDictionary<string, object> EarningsData = data;
                    // Every field read here must be present and parse in its numeric type, or a
                    // KeyNotFoundException or FormatException stops the whole call.
                    var TemplateItemId = Convert.ToInt64(EarningsData["TemplateItemId"].ToString());
                    var EarningTypeId = Convert.ToInt64(EarningsData["EarningTypeId"].ToString());
                    var SalaryComponentid = Convert.ToInt64(EarningsData["SalaryComponentid"].ToString());
                    var CalculationType = Convert.ToInt32(EarningsData["CalculationType"].ToString());
                    var CalculationAmount = Convert.ToDecimal(EarningsData["CalculationAmount"].ToString());
                    var AmountMonthly = Convert.ToDecimal(EarningsData["AmountMonthly"].ToString());
                    var AmountAnnually = Convert.ToDecimal(EarningsData["AmountAnnually"].ToString());

                    List<Parameter> param = new List<Parameter>();
                    // Looks up the existing row for this template item id. The parameter list
                    // carries the matching @templateitemid value for the query run by
                    // GetDataTable.
                    Select select = new Select().AllColumns().From("galmeliopayroll_salarytemplateitems")
                        .Where("templateitemid", TemplateItemId);

                    param = new List<Parameter>();
                    param.Add(new Parameter("@templateitemid", TemplateItemId));

                    var srnoDt = GetDataTable(srequest, select, param);

                    EntityOptions Earningoptions = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // Earning type 17 gets an extra sign check before anything is saved for this
                    // entry.
                    if (EarningTypeId == 17)
                    {
                        // The entry is rejected only when both amounts are negative. For example,
                        // monthly -10 with annual 120 passes, but monthly -10 with annual -120
                        // returns error 417.
                        if (AmountMonthly < 0 && AmountAnnually < 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Fixed Allowance amount should Not Be Negitive");
                        }
                    }
                    // A found row makes this an update keyed by its id. The same choice is stored
                    // both in EntityOptions and in the __IsNewEntity and __Id fields of the values
                    // dictionary.
                    if (srnoDt != null && srnoDt.Rows.Count > 0)
                    {
                        // The id is re-read from the row, which matches the requested id because
                        // the query filtered on it.
                        TemplateItemId = Convert.ToInt64(srnoDt.Rows[0]["templateitemid"].ToString());
                        Earningoptions.Id = TemplateItemId;
                        Earningoptions.IsNewEntity = false;
                        dict.Add("__IsNewEntity", false);
                        dict.Add("__Id", TemplateItemId);
                    }
                    else
                    {
                        // No row means an insert with Id 0. The templateitemid field below still
                        // carries the value the client sent.
                        Earningoptions.Id = 0;
                        Earningoptions.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                    }

                    // The options are the same for inserts and updates. The key column is
                    // templateitemid, and IsIdentity is set.
                    Earningoptions.IsIdentity = true;
                    Earningoptions.PkColumn = "templateitemid";
                    Earningoptions.TableName = "galmeliopayroll_salarytemplateitems";

                    // Every saved item gets status 1 and is linked to the template id read from
                    // the document parameter.
                    dict.Add("statusid", 1);
                    dict.Add("templateitemid", TemplateItemId);
                    dict.Add("templateid", TemplateId);

                    dict.Add("earningtypeid", EarningTypeId);
                    dict.Add("salarycomponentid", SalaryComponentid);
                    dict.Add("calculationtype", CalculationType);
                    dict.Add("calculationamount", CalculationAmount);
                    dict.Add("amountmonthly", AmountMonthly);
                    dict.Add("amountannually", AmountAnnually);

                    // Saves happen one at a time and are awaited in order. The loop's request and
                    // srequest objects are shared by all iterations.
                    var earningResult = await _repository.SaveAsync(request, Earningoptions, dict);

                    // The first failed save returns error 417 right away. This method does not
                    // undo saves made for earlier entries or sections.
                    if (earningResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to save salary template items");
                    }
                }
            }
            // Deductions follow the same lookup-then-save pattern as earnings. They have no
            // type-17 sign check and no earningtypeid column.
            if (requestObj.ContainsKey("Deductions"))
            {
                var DeductionEntriesObj = requestObj["Deductions"].ToString();
                List<ExpandoObject> deserializeJEntriesObj = JsonSerializer.Deserialize<List<ExpandoObject>>(DeductionEntriesObj);

                for (int i = 0; i < deserializeJEntriesObj.Count; i++)
                {
                    dynamic data = deserializeJEntriesObj[i];
                    IDictionary<string, object> DeductionsData = data;

                    var TemplateItemId = Convert.ToInt64(DeductionsData["TemplateItemId"].ToString());
                    var Salarycomponentid = Convert.ToInt64(DeductionsData["SalaryComponentid"].ToString());
                    // The deduction amount is read as text because it may carry a percent sign.
                    string CalculationAmount = DeductionsData["CalculationAmount"].ToString();
                    // Only the part before the first percent sign is kept. "12%" splits into "12"
                    // and an empty string, giving 12. "500" has no sign and stays "500".
                    string[] d =  CalculationAmount.Split("%");
                    string dd = d[0];

                    var CalculationType = Convert.ToInt32(DeductionsData["CalculationType"].ToString());
                    var AmountMonthly = Convert.ToDecimal(DeductionsData["AmountMonthly"].ToString());
                    var AmountAnnually = Convert.ToDecimal(DeductionsData["AmountAnnually"].ToString());

                    List<Parameter> param = new List<Parameter>();
                    Select select = new Select().AllColumns().From("galmeliopayroll_salarytemplateitems")
                        .Where("templateitemid", TemplateItemId);

                    param = new List<Parameter>();
                    param.Add(new Parameter("@templateitemid", TemplateItemId));

                    var srnoDt = GetDataTable(srequest, select, param);

                    EntityOptions Deductionoptions = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    if (srnoDt != null && srnoDt.Rows.Count > 0)
                    {
                        TemplateItemId = Convert.ToInt64(srnoDt.Rows[0]["templateitemid"].ToString());
                        Deductionoptions.Id = TemplateItemId;
                        Deductionoptions.IsNewEntity = false;
                        dict.Add("__IsNewEntity", false);
                        dict.Add("__Id", TemplateItemId);
                    }
                    else
                    {
                        Deductionoptions.Id = 0;
                        Deductionoptions.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                    }
                    Deductionoptions.IsIdentity = true;
                    Deductionoptions.PkColumn = "templateitemid";
                    Deductionoptions.TableName = "galmeliopayroll_salarytemplateitems";

                    dict.Add("statusid", 1);
                    dict.Add("templateitemid", TemplateItemId);
                    dict.Add("templateid", TemplateId);

                    dict.Add("calculationtype", CalculationType);
                    // The stripped text is converted here, so "12%" is stored as 12. Text such as
                    // "abc%" would throw a FormatException at this point.
                    dict.Add("calculationamount", Convert.ToDecimal(dd));
                    dict.Add("amountmonthly", AmountMonthly);
                    dict.Add("amountannually", AmountAnnually);
                    dict.Add("salarycomponentid", Salarycomponentid);

                    var deductionResult = await _repository.SaveAsync(request, Deductionoptions, dict);

                    if (deductionResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to save salary template items");
                    }
                }
            }
            // Reimbursements use the same pattern again. They add a reimbursementtypeid column and
            // do no sign check.
            if (requestObj.ContainsKey("Reimbursements"))
            {
                var ReimbursementEntriesObj = requestObj["Reimbursements"].ToString();
                List<ExpandoObject> deserializeJEntriesObj = JsonSerializer.Deserialize<List<ExpandoObject>>(ReimbursementEntriesObj);

                for (int i = 0; i < deserializeJEntriesObj.Count; i++)
                {
                    dynamic data = deserializeJEntriesObj[i];
                    IDictionary<string, object> ReimbursementsData = data;

                    var TemplateItemId = Convert.ToInt64(ReimbursementsData["TemplateItemId"].ToString());
                    var Salarycomponentid = Convert.ToInt64(ReimbursementsData["SalaryComponentid"].ToString());
                    var fixedtype = ReimbursementsData["CalculationType"].ToString();
                    // The calculation type is parsed from text to an int. The outer
                    // Convert.ToInt32 gets an int and returns it unchanged.
                    var CalculationType = Convert.ToInt32(Convert.ToInt32(fixedtype));
                    // ReimbursementType must be present and numeric for every entry, or parsing
                    // throws.
                    var ReimbursementType = Convert.ToInt64(ReimbursementsData["ReimbursementType"].ToString());
                    var CalculationAmount = Convert.ToDecimal(ReimbursementsData["CalculationAmount"].ToString());
                    var AmountMonthly = Convert.ToDecimal(ReimbursementsData["AmountMonthly"].ToString());
                    var AmountAnnually = Convert.ToDecimal(ReimbursementsData["AmountAnnually"].ToString());

                    List<Parameter> param = new List<Parameter>();
                    Select select = new Select().AllColumns().From("galmeliopayroll_salarytemplateitems")
                        .Where("templateitemid", TemplateItemId);

                    param = new List<Parameter>();
                    param.Add(new Parameter("@templateitemid", TemplateItemId));

                    var srnoDt = GetDataTable(srequest, select, param);

                    EntityOptions Reimbursementoptions = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    if (srnoDt != null && srnoDt.Rows.Count > 0)
                    {
                        TemplateItemId = Convert.ToInt64(srnoDt.Rows[0]["templateitemid"].ToString());
                        Reimbursementoptions.Id = TemplateItemId;
                        Reimbursementoptions.IsNewEntity = false;
                        dict.Add("__IsNewEntity", false);
                        dict.Add("__Id", TemplateItemId);
                    }
                    else
                    {
                        Reimbursementoptions.Id = 0;
                        Reimbursementoptions.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                    }
                    Reimbursementoptions.IsIdentity = true;
                    Reimbursementoptions.PkColumn = "templateitemid";
                    Reimbursementoptions.TableName = "galmeliopayroll_salarytemplateitems";

                    dict.Add("statusid", 1);
                    dict.Add("templateitemid", TemplateItemId);
                    dict.Add("templateid", TemplateId);

                    // Only reimbursement rows set reimbursementtypeid. Earning rows set
                    // earningtypeid instead, and deduction rows set neither.
                    dict.Add("reimbursementtypeid", ReimbursementType);
                    dict.Add("calculationtype", CalculationType);
                    dict.Add("calculationamount", CalculationAmount);
                    dict.Add("amountmonthly", AmountMonthly);
                    dict.Add("amountannually", AmountAnnually);
                    dict.Add("salarycomponentid", Salarycomponentid);

                    var reimbursementResult = await _repository.SaveAsync(request, Reimbursementoptions, dict);

                    // As with the other sections, a failure here returns 417, while items from
                    // earlier sections and entries have already been saved.
                    if (reimbursementResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to save salary template items");
                    }
                }
            }

            // Reached only when every entry in every present section saved without error. The
            // original request object is returned as Obj.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }

    }
}
