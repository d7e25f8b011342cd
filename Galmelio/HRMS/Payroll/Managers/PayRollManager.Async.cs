/*
 * Extends the payroll manager with operations for termination pay and for copying salary
 * templates. The termination select methods add conditions to the caller's filter and hand off to
 * shared select helpers. The netpay methods walk component amounts, subtracting component type 1
 * (the type the earnings query selects) and adding every other type, then write the total to the
 * pay-run employee row. Deleting a pay-run employee removes its component rows before the employee
 * row. Duplicating a template saves a new header through a dynamic form, then inserts copies of
 * the source items under the new id, all inside one request transaction.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using System.ComponentModel;

using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Helpers;
using Unibase.Platform;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Objects;
using Galmelio.Hrms.Payroll.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;


namespace Galmelio.Hrms.Payroll.Managers
{
    partial class PayRollManager
    {
        #region GetTerminationEarnings Related
        [SelectMethod(ApiName = "getterminationearnings", AppName = "hrms", Description = "getterminationearnings", UniqueName = "galmelio_hrm_payroll_getterminationearnings", MethodName = "getterminationearnings", ModuleName = "payroll", PackageName = "galmelio")]
        public async Task<SelectResponse<List<SalaryComponents>>> GetTerminationEarningsAsync(SelectRequest srequest)
        {
            // The existing filter is read and ANDed with new conditions, so any conditions the
            // caller already set still apply.
            Exp exp = srequest.Filter();
            int[] earningTypeids = new int[] { 5, 6, 29, 35 };
            exp &= Exp.In(EarningType.Property.EarningTypeId.ToString(), earningTypeids);
            exp &= Exp.Eq(SalaryComponents.Property.ComponentTypeId.ToString(), 1);
            srequest.Filter(exp);
            var data = await GetSalaryComponentsAsync(srequest);
            // Whatever the helper returns is passed back unchanged, including null.
            if (data is not null) return data;

            return null;
        }

        [SelectMethod(ApiName = "getemployeeterminatesalarycomponents", AppName = "hrms", Description = "getemployeeterminatesalarycomponents", UniqueName = "galmelio_hrm_payroll_getemployeeterminatesalarycomponents", MethodName = "getemployeeterminatesalarycomponents", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "payrunemployeeid")]
        public async Task<SelectResponse<List<PayRunEmployeeSalaryComponents>>> GetEmployeeTerminateSalaryComponentsAsync(SelectRequest srequest, long payrunemployeeid)
        {
            Exp exp = srequest.Filter();
            // Limits the pay-run employee's components to those flagged IsTerminate.
            exp &= Exp.Eq(PayRunEmployeeSalaryComponents.Property.IsTerminate.ToString(), true);
            srequest.Filter(exp);
            var payrunTerminatesalarycomponents = await GetPayRunEmployeeSalaryComponentsAsync(srequest, payrunemployeeid);
            if (payrunTerminatesalarycomponents is not null)
                return payrunTerminatesalarycomponents;

            return null;
        }

        /// <summary>
        /// Each entry supplies SalaryComponentId and amount. The component's type decides whether
        /// the amount is subtracted (type 1) or added (any other type). Example: netpay 1000 with
        /// entries of type 1 and amount 200, then type 2 and amount 50, gives 1000 - 200 = 800,
        /// then 800 + 50 = 850, and 850 is returned.
        /// </summary>
        public async Task<ActionResponse> DeleteComponentForTerminateEmployeeAsync(ActionRequest request, long payrunEmployeeId, decimal netpay, List<ExpandoObject> EntriesObj)
        {
            // The select request is created once before the loop, and each pass reads its current
            // filter and writes it back with another condition.
            var sRequest = SelectRequest.FromRequest(request);
            for (int i = 0; i < EntriesObj.Count; i++)
            {
                var data = EntriesObj[i];
                // ExpandoObject keys are case-sensitive when used as a dictionary, so entries must
                // carry exactly "SalaryComponentId" and "amount". A missing key throws
                // KeyNotFoundException.
                var EarningsData = (IDictionary<string, object>)data;
                var salaryComponentid = Convert.ToInt64(Convert.ToString(EarningsData["SalaryComponentId"]));
                var amount = Convert.ToDecimal(Convert.ToString(EarningsData["amount"]));
                var exp = sRequest.Filter();
                exp &= Exp.Eq(SalaryComponents.Property.SalaryComponentId.ToString(), salaryComponentid);
                sRequest.Filter(exp);
                var salarycompinfo = await GetSalaryComponentsAsync(sRequest);
                // Only the first returned component's type is used. If no result comes back,
                // netpay is left as it is, but the update below still runs.
                if (salarycompinfo.Result is not null)
                {
                    var componenttypeid = salarycompinfo.Result[0].ComponentTypeId;
                    if (componenttypeid == 1)
                    {
                        netpay = netpay - amount;
                    }
                    else
                    {
                        netpay = netpay + amount;
                    }
                }

                var empdict = new Dictionary<string, object>() { { "netpay", netpay }, };
                // The update runs inside the loop, so the row holds the running total after each
                // entry, and after the last pass it equals the returned netpay.
                var updatesql = new Unibase.Data.Sql.Update("public.galmeliopayroll_payrunemployees").Values(empdict).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                var res1 = await _repository.ExecuteAsync(request, updatesql);
            }
            // The adjusted netpay is returned as the response data, so the caller gets it without
            // rereading the row.
            return ActionResponse.CreateSuccessResponse("PayrunEmployee Delete Sucessfully", netpay);
        }

        public async Task<SelectResponse<StatutoryComponents>> GetStatutoryTypeNameAsync(SelectRequest srequest, long SettingId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(StatutoryComponents.Property.SettingId.ToString(), SettingId);
            srequest.Filter(exp);
            // Returns the single statutory component that matches SettingId together with any
            // filter already on the request.
            return await GetSingleAsync<Galmelio.Hrms.Payroll.Infos.StatutoryComponents>(srequest);
        }

        public async Task<ActionResponse> DeletePayRunEmployeeByIDAsync(ActionRequest request, long payRunId, long employeeId)
        {
            var sRequest = SelectRequest.FromRequest(request);
            // Unlike the other methods, this sets the filter outright rather than ANDing onto the
            // existing one.
            sRequest.Filter(Exp.Eq(PayRunEmployee.Property.EmployeeId.ToString(), employeeId));
            var payrunempinfo = await GetPayrunEmployeeByPayrunIdAsync(sRequest, payRunId);
            // If no pay-run employee matches, nothing is deleted and a success response is still
            // returned.
            if (payrunempinfo.Result is not null)
            {
                var payrunemployeeid = payrunempinfo.Result.PayRunEmployeeId;
                // Component rows are removed first, using the payrunemployeeid taken from the
                // looked-up row. The employee row is then removed by pay run id and employee id.
                var delete_empSalarycompdata = $"delete from galmeliopayroll_payrunemployeesalarycomponents where payrunemployeeid=" + payrunemployeeid;
                var empSalarycomp = await ExecuteAsync(sRequest, delete_empSalarycompdata);
                var delete_empdate = $"delete From galmeliopayroll_payrunemployees where payrunid=" + payRunId + " and employeeid=" + employeeId;
                var empdata = await ExecuteAsync(sRequest, delete_empdate);
            }

            return ActionResponse.CreateSuccessResponse("PayrunEmployee Delete Sucessfully", null);
        }

        /// <summary>
        /// Starts from the supplied netpay and applies every component flagged IsTerminate for this
        /// pay-run employee. Example: netpay 5000 with a type 1 component of 300 and a type 3
        /// component of 120 gives 5000 - 300 + 120 = 4820.
        /// </summary>
        public async Task<ActionResponse> UpdateTerminateEmployeeNetpayAsync(ActionRequest request, long payrunEmployeeId, decimal netpay)
        {
            decimal totalnetpay = netpay;
            var sRequest = SelectRequest.FromRequest(request);
            var terminfo = await GetEmployeeTerminateSalaryComponentsAsync(sRequest, payrunEmployeeId);
            // When there are no termination components, the row is not updated and the method
            // still reports success.
            if (terminfo.Result.Count > 0)
            {
                foreach (var data in terminfo.Result)
                {
                    if (data.ComponentTypeId == 1)
                    {
                        totalnetpay = totalnetpay - data.Amount;
                    }
                    else
                    {
                        totalnetpay = totalnetpay + data.Amount;
                    }
                }
                var empdict = new Dictionary<string, object>() { { "netpay", totalnetpay }, };
                var updatesql = new Unibase.Data.Sql.Update("public.galmeliopayroll_payrunemployees").Values(empdict).Where(Exp.Eq("payrunemployeeid", payrunEmployeeId));
                var res1 = await _repository.ExecuteAsync(request, updatesql);
            }

            return ActionResponse.CreateSuccessResponse("PayrunEmployee Delete Sucessfully", null);
        }
        #endregion

        #region Duplicate Salary Template
        [ActionMethod(ApiName = "duplicatesalarytemplate", AppName = "hrms", Description = "duplicatesalarytemplate", UniqueName = "galmelio_hrm_payroll_duplicatesalarytemplate", MethodName = "duplicatesalarytemplate", ModuleName = "payroll", PackageName = "galmelio", ParamName1 = "templateid")]
        public async Task<ActionResponse> DuplicateSalaryTemplateAsync(ActionRequest request, long templateId)
        {
            // The commit at the end runs only when this call started the transaction, so a
            // transaction opened by an outer caller is left for that caller to commit.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var sRequest = SelectRequest.FromRequest(request);
                var _formManager = DependencyConfig.Resolve<IFormManager>();
                var FormUniqueId = "Galmelio_Extension_HRMs_SalaryTemplate_App_SalaryTemplate_DuplicateSalaryTemplate";
                // The form is looked up by its unique id because saving the header needs its
                // FormId.
                var form = await _formManager.GetFormAsync(sRequest, FormUniqueId);

                var templateinfo = await GetSalaryTemplateByIdAsync(sRequest, templateId);
                // The ids are cleared on the loaded rows, but the header below only reads name,
                // CTC, installed app and series from the first row.
                templateinfo.Result.ForEach(x => { x.TemplateItemId = 0; });
                templateinfo.Result.ForEach(x => { x.TemplateId = 0; });

                IDictionary<string, object> expando = new ExpandoObject();
                // The header carries templateid 0, and code, description and seriesid_Name are
                // given fixed values instead of being copied from the source.
                expando.Add("templateid", 0);
                expando.Add("templatename", templateinfo.Result.FirstOrDefault().TemplateName);
                expando.Add("annualctc", templateinfo.Result.FirstOrDefault().AnnualCTC);
                expando.Add("installedappid", templateinfo.Result.FirstOrDefault().InstalledappId);
                expando.Add("seriesid", templateinfo.Result.FirstOrDefault().SeriesId);
                expando.Add("code", "0");
                expando.Add("description", "");
                expando.Add("seriesid_Name", "0");

                // result.Result is used as the templateid of every copied item, so the form save
                // must return the new template's id.
                var result = await _formManager.SaveDynFormAsync(request, form.Result.FormId, (ExpandoObject)expando);

                // Items are read again from the source templateId and are not taken from the list
                // whose ids were cleared above.
                var templateiteminfo = await GetSalaryTemplateItemsByTemplateIdAsync(sRequest, templateId);
                if (templateiteminfo.Result is not null)
                {
                    foreach (var templatedata in templateiteminfo.Result)
                    {
                        var Earningoptions = new EntityOptions
                        {
                            //if the PK is a identity, then the insert query will ignore inserting the PK
                            IsIdentity = true,

                            //pk column
                            PkColumn = "templateitemid",

                            //table to be inserted
                            TableName = "galmeliopayroll_salarytemplateitems",
                        };

                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        // Each copy gets statusid 1, and rowid is filled from the source item's
                        // RowIndex. The other amount and calculation fields are copied as they
                        // are.
                        dict.Add("statusid", 1);
                        dict.Add("templateitemid", 0);
                        dict.Add("templateid", result.Result);
                        dict.Add("salarycomponentid", templatedata.SalaryComponentId);
                        dict.Add("calculationtypeid", templatedata.CalculationTypeId);
                        dict.Add("amount", templatedata.Amount);
                        dict.Add("amountmonthly", templatedata.AmountMonthly);
                        dict.Add("amountannually", templatedata.AmountAnnually);
                        dict.Add("rowid", templatedata.RowIndex);
                        var earningResult = await _repository.SaveAsync(request, Earningoptions, dict);
                    }
                }
                
                // Until this commit runs, the header and item inserts belong to the open
                // transaction.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse.CreateSuccessResponse("Duplicate Salary Template Created Successfully", null);
            }
        }
        #endregion
    }
}
