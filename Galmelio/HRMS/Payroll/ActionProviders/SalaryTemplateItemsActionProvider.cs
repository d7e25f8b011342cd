/*
 * Saves the salary components of one salary template when its form is posted. ExecuteAsync reads
 * the template id from the document parameters and the annual CTC and "salarytemplate" JSON from
 * the request object, then takes one of two paths. If the JSON text lacks "IsPortabilityProvider",
 * it deletes the template's stored items and saves each posted row as given. Otherwise it maps
 * each named amount to a salary component looked up through IPayRollManager, runs the CTC, EPF and
 * professional-tax calculations, fills the fixed allowance up to the CTC, and inserts every
 * calculated component. Both paths write through the inherited repository and data helpers, and
 * end by returning the posted object unchanged.
 */
using Galmelio.Hrms.Payroll.Enums;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;
using Galmelio.Hrms.Payroll.Requests;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using Payroll.Enums;
using SalaryComponents = Galmelio.Hrms.Payroll.Infos.SalaryComponents;
using EarningType = Galmelio.Hrms.Payroll.Enums.EarningType;

namespace Galmelio.Hrms.Payroll.ActionProviders
{

    // It determines the type of Actions CUSTOM in this form type and the Class name which has action logic execute function
    [FormActionProvider]

    internal class SalaryTemplateItemsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionPRovider Implementation
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.SalaryEarningsActionProvider";

        public string FormActionName => "SalaryEarningsActionProvider";

        public string Description => "SalaryEarningsActionProvider";

        // it should return same FormActionProvider Explicit Value 
        public UniqueKey UniqueId => Actions.SalaryEarnings;

        //Action Type (DEFAULT | CUSTOM | DATABINDING)
        public int ActionType => (int)ActionTypes.Custom;

        // The form Actions (Keys) must applied on which Applications (Keys) 
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.SalaryEarnings };
        #endregion

        /// <summary>
        /// POST Method -> Start executing here 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="IdValue"></param>
        /// <param name="obj"></param>
        /// <param name="docParametersList"></param>
        /// <param name="defaultPKValue"></param>
        /// <returns></returns>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            // ExpandoObject implements IDictionary<string, object>, so this view lets the posted
            // fields be read by name; a missing key throws KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            // Retrieve DocType and Parameters from DocParameters
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // Find returns null when no parameter has this DocType.
            DocParameter FiscalYearInfo = docParameters.Find(x => x.DocType == "galmeliotransact_fiscalyears");
            // Synchronous entry point: it changes nothing and echoes the posted object back as a
            // success.
            return ActionResponse<ExpandoObject>.CreateSuccessResponse("Sucess", dictObj as ExpandoObject);
        }

        /// <summary>
        /// Asynchronous entry point that does the real save; it returns an error response at the
        /// first invalid or failed row and otherwise a success carrying the posted object.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {

            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            // Not changed below; it is returned unchanged as PkValue at the end.
            var defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, dynamic> dictObj = obj;
            // The "as" cast yields null if RequestObj is not a dictionary, and the reads of
            // annualctc and salarytemplate below would then throw.
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var srequest = SelectRequest.FromRequest(request);
            var payRollManager = DependencyConfig.Resolve<IPayRollManager>();

            // Retrieve DocType and Parameters from DocParameters
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // If no parameter has this DocType, Find returns null and the templateid read on the
            // next line throws.
            DocParameter salarytemplateinfo = docParameters.Find(x => x.DocType == "galmeliopayroll_salarytemplate");
            long TemplateId = Convert.ToInt64(((IDictionary<string, object>)salarytemplateinfo.Parameters)["templateid"]);
            // ChangeType to object returns the same string, so this is a plain string-to-decimal
            // conversion in the current culture, e.g. "600000" becomes 600000m.
            decimal CTC = Convert.ToDecimal(Convert.ChangeType(requestObj["annualctc"].ToString(), typeof(object)).ToString());
            string EarningEntriesObj = requestObj["salarytemplate"].ToString();
            // The path is chosen by a substring test on the raw JSON text, so the marker counts
            // wherever it appears, in a key or in a value.
            if (!EarningEntriesObj.Contains("IsPortabilityProvider"))
            {
                // Every stored item of this template is removed first, so rows dropped from the
                // form do not survive; the posted rows are then written again.
                string delete_salaryTemplateItemsData = "delete from galmeliopayroll_salarytemplateitems where templateid=" + TemplateId.ToString();
                int deleteSalaryTemplateItemsData = await ExecuteAsync(srequest, delete_salaryTemplateItemsData);

            
                var deserializeJEntriesObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(EarningEntriesObj);
                for (int i = 0; i < deserializeJEntriesObj.Count; i++)
                {
                    var data = deserializeJEntriesObj[i];
                    var EarningsData = (IDictionary<string, object>)data;
                    // Each of these reads throws if the posted row lacks the key or holds text
                    // that is not a number.
                    long TemplateItemId = Convert.ToInt64(Convert.ChangeType(EarningsData["templateitemid"].ToString(), typeof(object)).ToString());
                    long SalaryComponentid = Convert.ToInt64(Convert.ChangeType(EarningsData["salarycomponentid"].ToString(), typeof(object)).ToString());
                    int CalculationTypeId = Convert.ToInt32(Convert.ChangeType(EarningsData["calculationtypeid"].ToString(), typeof(object)).ToString());
                    decimal CalculationAmount = Convert.ToDecimal(Convert.ChangeType(EarningsData["amount"].ToString(), typeof(object)).ToString());
                    decimal AmountMonthly = Convert.ToDecimal(Convert.ChangeType(EarningsData["monthlyamount"].ToString(), typeof(object)).ToString());
                    decimal AmountAnnually = Convert.ToDecimal(Convert.ChangeType(EarningsData["annualamount"].ToString(), typeof(object)).ToString());

                    decimal RowId = Convert.ToDecimal(Convert.ChangeType(EarningsData["rowid"].ToString(), typeof(object)).ToString());
                    var param = new List<Parameter>();

                    // The lookup filters on templateitemid alone, not on templateid; a match
                    // switches the save below from insert to update.
                    var select = new Select().AllColumns().From("galmeliopayroll_salarytemplateitems").Where("templateitemid", TemplateItemId);
                    param = new List<Parameter>();
                    param.Add(new Parameter("@templateitemid", TemplateItemId));
                    var srnoDt = await GetDataTableAsync(srequest, select, param);

                    EntityOptions Earningoptions = new EntityOptions();
                    Dictionary<string, object> dict = new Dictionary<string, object>();

                    // A row is rejected only when both amounts are negative; monthly -100 with
                    // annual 1200 passes. The first rejected row ends the method, so later rows
                    // are not saved.
                    if (AmountMonthly < 0 && AmountAnnually < 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Fixed Allowance amount should Not Be Negitive");
                    }

                    // An existing row is updated under its stored id; otherwise the save inserts
                    // with id 0 and the identity column assigns the key.
                    if (srnoDt != null && srnoDt.Rows.Count > 0)
                    {
                        TemplateItemId = Convert.ToInt64(srnoDt.Rows[0]["templateitemid"].ToString());
                        Earningoptions.Id = TemplateItemId;
                        Earningoptions.IsNewEntity = false;
                        dict.Add("__IsNewEntity", false);
                        dict.Add("__Id", TemplateItemId);
                    }
                    else
                    {
                        Earningoptions.Id = 0;
                        Earningoptions.IsNewEntity = true;
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                        
                    }
                    
                    Earningoptions.IsIdentity = true;
                    Earningoptions.PkColumn = "templateitemid";
                    Earningoptions.TableName = "galmeliopayroll_salarytemplateitems";

                    // Each saved item is given status 1.
                    dict.Add("statusid", 1);
                    dict.Add("templateitemid", TemplateItemId);
                    dict.Add("templateid", TemplateId);
                    dict.Add("salarycomponentid", SalaryComponentid);
                    dict.Add("calculationtypeid", CalculationTypeId);
                    dict.Add("amount", CalculationAmount);
                    dict.Add("amountmonthly", AmountMonthly);
                    dict.Add("amountannually", AmountAnnually);
                    dict.Add("rowid", RowId);

                    var earningResult = await _repository.SaveAsync(request, Earningoptions, dict);

                    // The first failed save ends the method with an error, and the remaining rows
                    // are skipped.
                    if (earningResult.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Failed to save salary template items");
                    }
                }
            }
            else if (EarningEntriesObj.Contains("IsPortabilityProvider"))
            {
                // Each EarningTypes entry is a set of named amounts, one property per component,
                // and each entry runs the whole lookup, calculation and insert sequence below.
                var deserializeJEntriesObj = JsonHelper.DeserializeJson<List<EarningTypes>>(EarningEntriesObj);
                for (int i = 0; i < deserializeJEntriesObj.Count; i++)
                {
                    var data = deserializeJEntriesObj[i];
                    string? componentname="";

                    // Serializing and reading back as a dictionary turns each property into a
                    // name/value pair, so the loop can handle components by property name.
                    var serializedModel = JsonSerializer.Serialize(data);
                    var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
                    var EarningsData = JsonHelper.DeserializeJson<Dictionary<string, object>>(serializedModel);
                    var _salarycomponents = new List<SalaryComponents>();
                    // Counts components that matched a stored salary component, including zero
                    // amounts; its final value is written as rowid on every inserted row.
                    var rowid = 0;
                    int settingtypeid = 0;
                    // Amount carries over between properties and is reset only after a lookup, at
                    // the end of the settingtypeid block.
                    decimal Amount = default;
                    for (int index = 0; index < EarningsData.Count; index++)
                    {
                        // Any exception while handling one property is swallowed by the empty
                        // catch below, so that property is skipped and the loop continues.
                        try
                        {
                            KeyValuePair<string, object> item = EarningsData.ElementAt(index);

                            string name = item.Key;
                            var itemValue = Convert.ToString(item.Value);
                            componentname = name;
                            var exp = srequest.Filter();
                            if (!string.IsNullOrEmpty(itemValue))
                            {
                                // A value that is not a decimal in the current culture ends the
                                // whole method with error "1" naming the property.
                                bool isdec=decimal.TryParse(itemValue, out Amount);
                                if (!isdec)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Enter Valid Amount for "+componentname); 
                                }
                                try
                                {
                                    // Enum.Parse throws when the name is not an EarningType
                                    // member, and control moves to the catch below; a zero amount
                                    // adds no component-type condition.
                                    settingtypeid = (int)Enum.Parse(typeof(EarningType), componentname);
                                    if (Amount != 0)
                                        exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Earnings);
                                }
                                catch (Exception ex)
                                {
                                    // Names containing "Income" are parsed as Taxes and filtered
                                    // to tax components; other unknown names leave settingtypeid
                                    // at 0 and are not looked up.
                                    if (componentname.Contains("Income"))
                                    {
                                        settingtypeid = (int)Enum.Parse(typeof(Taxes), componentname);
                                        exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Tax);
                                    }
                                }
                            }
                            else
                            {
                                // An empty value resolves a setting type only for "Income" names,
                                // which are still looked up.
                                if (componentname.Contains("Income"))
                                {
                                    settingtypeid = (int)Enum.Parse(typeof(Taxes), componentname);
                                    exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Tax);
                                }
                            }
                            // These checks run after the ones above and overwrite settingtypeid,
                            // so EPF and ProfessionalTax names map to StatutoryType deductions and
                            // "Fixed" names to EarningType earnings.
                            if (componentname.Contains("EPF") || componentname.Contains("ProfessionalTax"))
                            {
                                settingtypeid = (int)Enum.Parse(typeof(StatutoryType), componentname);
                                exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Deductions);
                            }
                            if (componentname.Contains("Fixed"))
                            {
                                settingtypeid = (int)Enum.Parse(typeof(EarningType), componentname);
                                exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), (int)ComponentType.Earnings); 
                            }
                            // A salary component is looked up only when a setting type was
                            // resolved; the filter ANDs the component-type condition with the
                            // setting type.
                            if (settingtypeid != 0)
                            {
                                exp &= Exp.Eq(SalaryComponents.Property.SettingTypeId.ToString(), settingtypeid);
                                srequest.Filter(exp);
                                var earningSalaryComponentsData = await payrollManager.GetSalaryComponentsAsync(srequest);
                                if (earningSalaryComponentsData.Result != null && earningSalaryComponentsData.Result.Count > 0)
                                {
                                    rowid++;
                                    // Only non-zero amounts are kept, each copying the ids,
                                    // calculation type and payslip name from the first matching
                                    // component.
                                    if (Amount != 0)
                                    {
                                        _salarycomponents.Add(new SalaryComponents
                                        {
                                            Amount = Amount,
                                            CalculationTypeId = earningSalaryComponentsData.Result.FirstOrDefault().CalculationTypeId,
                                            PaySlipName = earningSalaryComponentsData.Result.FirstOrDefault().PaySlipName,
                                            SalaryComponentId = earningSalaryComponentsData.Result.FirstOrDefault().SalaryComponentId,
                                            ComponentTypeId = earningSalaryComponentsData.Result.FirstOrDefault().ComponentTypeId,
                                            SettingTypeId = earningSalaryComponentsData.Result.FirstOrDefault().SettingTypeId
                                        });
                                    }
                                }
                                // Both values are reset so the next property cannot reuse this
                                // setting type or amount.
                                settingtypeid = 0;
                                Amount = default;
                            }
                        }
                        catch(Exception ex) { }
                        }
                    // The first CTC calculation is used only to find the monthly basic amount that
                    // drives the EPF calculation.
                    var salaryobj = await payrollManager.GetCtcCalculateAsync(srequest, CTC, _salarycomponents);
                    var basicobj = salaryobj.Result.Find(x => x.SettingTypeId == (int)EarningType.Basic && x.ComponentTypeId == (int)ComponentType.Earnings);
                    // Without a basic earning component, no EPF calculation is requested and
                    // epfComponent stays null.
                    var epfComponent = basicobj != null ? await payrollManager.GetEPFCalculationAsync(srequest, basicobj.AmountMonthly) : null;
                    if (epfComponent?.Result != null)
                    {
                        // The EPF total share replaces the amount of the collected deduction whose
                        // setting type value equals EarningType.Basic.
                        var epfobj = _salarycomponents.Find(x => x.SettingTypeId == (int)EarningType.Basic && x.ComponentTypeId == (int)ComponentType.Deductions);
                        if (epfobj != null)
                            epfobj.Amount = epfComponent.Result.TotalShare;
                    }
                    // Professional tax is computed from the annual CTC; a result of zero leaves
                    // the collected amount unchanged.
                    var ptComponent = await payrollManager.GetPTCalculationAsync(srequest, CTC);
                    if (ptComponent.Result != 0)
                    {
                        var ptobj = _salarycomponents.Find(x => x.SettingTypeId == (int)StatutoryType.ProfessionalTax && x.ComponentTypeId == (int)ComponentType.Deductions);
                        if (ptobj != null)
                            ptobj.Amount = ptComponent.Result;
                    }
                    // Recalculated with the EPF and professional-tax amounts; this second result
                    // is what gets inserted below.
                    salaryobj = await payrollManager.GetCtcCalculateAsync(srequest, CTC, _salarycomponents);
                    var objfixed = _salarycomponents.Find(x => x.SettingTypeId == (int)EarningType.FixedAllowance && x.ComponentTypeId == (int)ComponentType.Earnings);
                    // Sums the monthly amounts of collected components that are neither
                    // deductions, tax nor the fixed allowance.
                    var fixedamount = _salarycomponents.Where(x =>x.ComponentTypeId != (int)ComponentType.Deductions && x.ComponentTypeId != (int)ComponentType.Tax && x.SettingTypeId != (int)EarningType.FixedAllowance).Sum(x => x.AmountMonthly);
                    if (objfixed != null)
                    { objfixed.Amount = CTC / 12 - fixedamount;
                        objfixed.AmountMonthly = CTC / 12 - fixedamount;
                    }
                    // Same exclusions as the monthly sum, using the annual amounts.
                    var AmountAnnually = _salarycomponents.Where(x => x.ComponentTypeId != (int)ComponentType.Deductions && x.ComponentTypeId != (int)ComponentType.Tax && x.SettingTypeId != (int)EarningType.FixedAllowance).Sum(x => x.AmountAnnually);
                    if (objfixed != null)
                    {
                        // Annual counterpart of the monthly fill: CTC 600000 less 360000 of other
                        // earnings gives 240000.
                        objfixed.AmountAnnually = CTC - AmountAnnually;
                    }
                    // Each calculated component is inserted as a new row with id 0; this path
                    // deletes no existing items first.
                    foreach (var component in salaryobj.Result)
                    {
                        EntityOptions Earningoptions = new EntityOptions();
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        Earningoptions.Id = 0;
                        Earningoptions.IsNewEntity = true;
                        Earningoptions.IsIdentity = true;
                        Earningoptions.PkColumn = "templateitemid";
                        Earningoptions.TableName = "galmeliopayroll_salarytemplateitems";
                        dict.Add("__IsNewEntity", true);
                        dict.Add("__Id", 0);
                        dict.Add("statusid", 1);
                        dict.Add("templateitemid", 0);
                        dict.Add("templateid", TemplateId);
                        dict.Add("salarycomponentid", component.SalaryComponentId);
                        dict.Add("calculationtypeid", component.CalculationTypeId);
                        dict.Add("amount", component.Amount);
                        dict.Add("amountmonthly", component.AmountMonthly);
                        dict.Add("amountannually", component.AmountAnnually);
                        dict.Add("rowid", rowid);
                        var componentResult = await _repository.SaveAsync(request, Earningoptions, dict);
                       
                    }
                }
            }
            // The response carries the posted object and the incoming default primary key, not ids
            // produced by the saves.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }

    }
}
