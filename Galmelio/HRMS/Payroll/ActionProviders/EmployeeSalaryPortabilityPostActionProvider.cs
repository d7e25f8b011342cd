/*
 * Fills in an employee's salary data from a chosen salary template after a salary-detail record is
 * saved. ExecuteAsync reads the employee and template ids from the submitted form values and
 * refuses the change if the employee already has a payrun. Otherwise it removes one other
 * salary-detail row for the employee and stamps the new row with the template's annual CTC and the
 * app's first stage. It then writes one salary component row per template item. EPF and
 * professional-tax amounts from the payroll manager replace the template amounts for two component
 * kinds before those rows are written. The new row's key, defaultPKValue, links every update and
 * insert and is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Entities;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.HRMS.Infos;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// The identity properties return constants; all of the work is in ExecuteAsync.
    /// </summary>
    public class EmployeeSalaryPortabilityPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Hrms.ActionProviders.EmployeePortability";
            }
        }

        public string FormActionName
        {
            get
            {
                return "EmployeePortability";
            }
        }

        public string Description
        {
            get
            {
                return "EmployeeRevise";
            }

        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.EmployeePortability;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.EmployeePortability };
            }
        }

        /// <summary>
        /// Returns null without doing anything; ExecuteAsync carries the logic.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject record = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            // defaultPKValue is the key of the salary-detail row that the update, the deletion
            // filter and every component insert below refer to.
            long defaultPKValue = providerObject.DefaultPKValue;


            dynamic res = record;
            // RequestObj holds the submitted form fields as a dictionary, and salarytemplateid and
            // employeeid must be present in it.
            var jobj2 = res.RequestObj as IDictionary<string, object>;

            SelectRequest rules = SelectRequest.FromRequest(request);

            var payrunManager = DependencyConfig.Resolve<IPayRollManager>();
            List<DocParameter> docs = res.DocParameters;
            // The record's DocParameters must include an entry of this doc type, because its
            // installedappid parameter later selects the first stage.
            var doc = docs.Find(x => x.DocType == "galmeliopayroll_employeesalarydetails");
            var installedappid = Convert.ToInt64(doc.Parameters["installedappid"]);
            // The value is turned into its string form and then parsed, so a stored 42 or "42"
            // both yield 42, while text that is not a whole number throws.
            long salaryTemplateId = Convert.ToInt64(Convert.ChangeType((jobj2["salarytemplateid"]).ToString(), typeof(object)).ToString());
            long employeeId = Convert.ToInt64(Convert.ChangeType((jobj2["employeeid"]).ToString(), typeof(object)).ToString());
            long stageId = 0L;

            SelectResponse<PayRunEmployee> employeeModel = await payrunManager.GetPayrunEmployeeByEmployeeIdAsync(rules, employeeId);

            // Once a payrun exists for the employee nothing is changed: this error, with code "1",
            // returns before any delete, update or insert.
            if (employeeModel.Result != null)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "For This Employee Payrun is created");

            }
            else
            {
                var sQuery = new Select("galmeliopayroll_employeesalarydetails")
                    .AllColumns()
                                    .Where("employeeid", employeeId);
                var parameters = sQuery.GetParameters(SqlDialect.Default());



                DataTable dt = await GetDataTableAsync(rules, sQuery, parameters);

                // A row other than the one this post created is deleted only when the employee has
                // more than one salary-detail row. With a single row, that row is kept and nothing is
                // removed.
                if (dt.Rows.Count > 1)
                {
                    // Example: rows 10 and 15 with defaultPKValue 15 delete row 10, and rows 10,
                    // 12 and 15 delete only row 10, the first in query order.
                    var employeesalarydetailid = dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["employeesalarydetailid"])).First(id => id != defaultPKValue);
                    var deleteEmployee = await payrunManager.DeleteEmployeeSalaryDetailsByIDAsync(request, employeesalarydetailid, employeeId);
                }

                var stageManager = DependencyConfig.Resolve<IStageManager>();
                // Looks up the first stage of the installed app, and if none comes back stageId
                // stays 0 and that 0 is written.
                SelectResponse<Stage> stage = await stageManager.GetFirstStageAsync(rules, installedappid, 2);
                if (stage.Result != null)
                {
                    stageId = stage.Result.StageId;
                }

                SelectResponse<List<SalaryTemplate>> salaryTemplates = await payrunManager.GetSalaryTemplateByIdAsync(rules, salaryTemplateId);
                // Only the first template returned supplies annualctc, and with no template the
                // update is skipped, so the row keeps its existing annualctc and stageid.
                if (salaryTemplates.Result.Count > 0)
                {
                    var annualCTC = salaryTemplates.Result.FirstOrDefault().AnnualCTC;

                    var values = new Dictionary<string, object>
                    {
                        {"annualctc",annualCTC },
                        {"stageid",stageId },
                    };

                    var uQuery = new Update("public.galmeliopayroll_employeesalarydetails")
                        .Values(values)
                        .Where(Exp.Eq("employeesalarydetailid", defaultPKValue));

                    ActionResponse resp = await _repository.ExecuteAsync(request, uQuery);

                }

                SelectResponse<List<SalaryTemplateItems>> templateItems = await payrunManager.GetSalaryTemplateItemsByTemplateIdAsync(rules, salaryTemplateId);
                // Basic pay is the monthly amount of the first item with component type 1 and
                // setting type 1; with no such item it falls back to the type's default, and that
                // value is what the EPF lookup receives.
                var basicPay = templateItems.Result.Where(x => x.ComponentTypeId == 1 && x.SettingTypeId == 1).Select(x => x.AmountMonthly).FirstOrDefault();
                SelectResponse<SalaryComponents> ePF = await payrunManager.GetEPFDetailsAsync(rules, employeeId, basicPay);

                if (ePF.Result != null)
                {
                    var epfDetails = templateItems?.Result?.FirstOrDefault(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1);

                    if (epfDetails != null)
                    {
                        // The EPF amount overwrites the first type 2, setting 1 item as a monthly
                        // figure: Amount and AmountMonthly take it as is and AmountAnnually is
                        // twelve times it, so 1800 gives 21600.
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().Amount = ePF.Result.Amount;
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().AmountMonthly = ePF.Result.Amount;
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 1).FirstOrDefault().AmountAnnually = ePF.Result.Amount * 12;

                    }
                }
                SelectResponse<SalaryComponents> PT = null;
                // Professional tax is looked up from the first template's annual CTC, so with no
                // template PT stays null and the next block is skipped.
                if (salaryTemplates.Result.Count > 0)
                {
                    PT = await payrunManager.GetProfessionalTaxDetailsAsync(rules, employeeId, salaryTemplates.Result.FirstOrDefault().AnnualCTC);
                }

                if (PT?.Result != null)
                {
                    var ptDetails = templateItems?.Result?.FirstOrDefault(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3);

                    if (ptDetails != null)
                    {
                        // This is the same overwrite as for EPF, applied to the type 2, setting 3
                        // item, and only the first matching item changes.
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().Amount = PT.Result.Amount;
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().AmountMonthly = PT.Result.Amount;
                        templateItems.Result.Where(x => x.ComponentTypeId == 2 && x.SettingTypeId == 3).FirstOrDefault().AmountAnnually = PT.Result.Amount * 12;

                    }
                }

                if (templateItems.Result != null)
                {
                    foreach (var item in templateItems.Result)
                    {
                        // Each template item, including any overwritten amounts, becomes one
                        // component row keyed to the new salary-detail row, with a fresh version
                        // guid, UTC audit stamps from the caller's identity and statusid 1.
                        var emp = new EmployeeSalaryComponentEntity()
                        {
                            EmployeeSalaryId = defaultPKValue,
                            Amount = item.Amount,
                            AmountMonthly = item.AmountMonthly,
                            AmountAnnually = item.AmountAnnually,
                            versionguid = System.Guid.NewGuid().ToString(),
                            createddate = System.DateTime.UtcNow,
                            createdby = rules.Identity.UserId,
                            lastupdateddate = System.DateTime.UtcNow,
                            lastupdatedby = rules.Identity.UserId,
                            tenantid = rules.Identity.TenantId,
                            statusid = 1,
                            SalaryComponentId = item.SalaryComponentId,
                            SalaryComponentTypeId = item.SalaryComponentTypeId,
                            deviceid = rules.Identity.DeviceId,
                        };

                        // Rows are saved one at a time, in template item order.
                        ActionResponse<EmployeeSalaryComponentEntity> createEmployeeSalaryComponent = await _repository.SaveAsync<EmployeeSalaryComponentEntity>(request, emp);
                    }


                }


            }
            FormActionResponse obj1 = new FormActionResponse();
            // The success response returns the submitted record unchanged along with the new row's
            // key.
            obj1.Obj = res as ExpandoObject;
            obj1.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", obj1);
        }
    }
}
