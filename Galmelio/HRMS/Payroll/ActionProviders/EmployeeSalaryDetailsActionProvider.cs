/*
 * Saves an employee's salary details form. It reads the stage and installed-app parameters and the
 * submitted row, then decides between a first-time setup and a revision. It updates the status,
 * stage and effective date of the salary details rows and writes each submitted component row to
 * the components table. On first-time setup it takes the payroll setup's first stage, copies the
 * joining date into the effective date, and stops with an error when a payrun already holds the
 * employee. Component ids already stored for the detail are paired with grid rows by position, so
 * a row with a stored id is updated and the others are inserted.
 */
using Galmelio.CRM.Contacts.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Dependency;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Platform.Apps.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// Registered under Actions.EmployeeSalaryDetails; all of the work happens in ExecuteAsync.
    /// </summary>
    class EmployeeSalaryDetailsActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.EmployeeSalaryDetails";

        public string FormActionName => "EmployeeSalaryDetails";

        public string Description => "EmployeeSalaryDetails";

        public UniqueKey UniqueId => Actions.EmployeeSalaryDetails;

        public int ActionType => 2;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.EmployeeSalaryDetails };

        /// <summary>
        /// This synchronous entry point does nothing and returns null.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            // The incoming object must be a dictionary-backed ExpandoObject with a nested
            // RequestObj dictionary. If a key is missing, the indexer throws; if RequestObj is not
            // a dictionary, requestObj is null and the first read below throws.
            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            var srequest = SelectRequest.FromRequest(request);

            //Getting Parameters
            var docParameters = dictObj["DocParameters"] as List<DocParameter>;
            // Find returns null when no parameter has this doc type. The null then fails inside
            // the try below, so stageId and installedappId both stay 0.
            DocParameter employeeReviseSalaryinfo = docParameters.Find(x => x.DocType == "galmeliopayroll_employeesalarydetails");
            var employeeManager = DependencyConfig.Resolve<IContactManager>();
            long stageId = 0;
            long installedappId = 0;
            try
            {
                // If stageid converts but installedappid is missing, stageId keeps its value and
                // installedappId stays 0.
                stageId = Convert.ToInt64(employeeReviseSalaryinfo.Parameters["stageid"]);
                installedappId = Convert.ToInt64(employeeReviseSalaryinfo.Parameters["installedappid"]);
            }
            catch (Exception ex)
            {


            }
            //Getting Requested Object

            var id = Convert.ToInt64(Convert.ChangeType((requestObj["employeesalarydetailid"]).ToString(), typeof(object)).ToString());
            var employeesalarydetailid = Convert.ToInt64(id);
            var empannualctc = Convert.ToInt64(Convert.ChangeType((requestObj["annualctc"]).ToString(), typeof(object)).ToString());
            var employeeid = Convert.ToInt64(Convert.ChangeType((requestObj["employeeid"]).ToString(), typeof(object)).ToString());
            bool isrevison = false;
            // If the isrevision flag is missing or cannot be parsed, it is treated as false, which
            // means first-time setup.
            try
            {
                var isrevision = requestObj["isrevision"];
                isrevison = Convert.ToBoolean(Convert.ChangeType((requestObj["isrevision"]).ToString(), typeof(object)).ToString());
            }
            catch (Exception ex)
            {

            }
            // For first-time setup the stage comes from the first stage of the payroll setup app
            // and replaces any stageid parameter. If no stage is found, the parameter value or 0
            // remains.
            if (!isrevison)
            {
                var stageManager = DependencyConfig.Resolve<IStageManager>();
                var stageinfo = await stageManager.GetFirstStageAsync(srequest, installedappId, (int)StageApps.PayrollSetup);
                if (stageinfo.Result != null)
                {
                    stageId = stageinfo.Result.StageId;
                }

            }

            decimal annually = Convert.ToDecimal(empannualctc);
            decimal Monthlyamount = 0;
            bool entity = true;
            bool Identity = true;
            DataTable dt = null;
            List<Int64> idlist = null;
            IPayRollManager _payrollmanager = DependencyConfig.Resolve<IPayRollManager>();
            // Names the request field that holds the component grid JSON; revisions read
            // reviseemployeesalarydetails instead.
            string controllname = "employeesalarydetails";
            if (!isrevison)
            {
                var employeeinfo = await employeeManager.GetEmployeeAsync(srequest, employeeid);
                if (employeeinfo.Result != null)
                {


                    // The filter is on employeeid, so the joining date becomes the effective-from
                    // date of every salary details row for this employee, not only the current
                    // one.
                    var joiningdate = employeeinfo.Result.JoinDate;
                    var empdict = new Dictionary<string, object>();
                    empdict.Add("revisesalaryeffectivefrom", joiningdate);
                    var updation = new Update("public.galmeliopayroll_employeesalarydetails")
                               .Values(empdict)
                              .Where(Exp.Eq("employeeid", employeeid));
                    var massupdationrespons = await _repository.ExecuteAsync(request, updation);
                }
                // This check runs after the effective-date update, so that update is already
                // written when the error is returned.
                var payrunemployeeresult = await _payrollmanager.GetPayrunEmployeeByEmployeeIdAsync(srequest, employeeid);
                if (payrunemployeeresult.Result != null) return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Payrun is created");
            }
            else
            {
                controllname = "reviseemployeesalarydetails";
            }
            // Stored component ids are collected in the order the select returns them, so the loop
            // below can pair them with grid rows by index. With a zero detail id, dt stays null
            // and every grid row takes the insert path.
            if (employeesalarydetailid != 0)
            {
                var sql = new Select("galmeliopayroll_employeesalarycomponents")
                  .AllColumns()
                  .Where(Exp.Eq("employeesalaryid", employeesalarydetailid));

                var param = sql.GetParameters(SqlDialect.Default());

                dt = await GetDataTableAsync(srequest, sql, param);
                idlist = new List<Int64>();
                if (dt.Rows.Count > 0 && employeesalarydetailid != 0)
                {
                    foreach (System.Data.DataRow data in dt.Rows)
                    {
                        var employeesalaryubcomponentid = Convert.ToInt64(data["employeesalarycomponentid"]);
                        idlist.Add(employeesalaryubcomponentid);

                    }
                }
            }
            //Employee Setail grid  


            var SalarySubComponentEntriesObj = (requestObj[controllname]).ToString();
            // The grid arrives as a JSON string of row objects. Each row becomes an ExpandoObject
            // that the loop reads as a dictionary.
            var deserializeJEntriesObj = JsonHelper.DeserializeJson<List<ExpandoObject>>(SalarySubComponentEntriesObj);
            DocParameter employeesalaryinfo = docParameters.Find(x => x.DocType == "galmeliopayroll_employeesalarydetails");
            // The detail row to update is identified from the doc parameters, not from the
            // employeesalarydetailid read from the request row earlier.
            var empsalid = Convert.ToInt64(employeesalaryinfo.Parameters["employeesalarydetailid"]);
            var connection = GetConnection(request);
            var dict1 = new Dictionary<string, object>();
            dict1.Add("statusid", 2);
            // Every salary details row for the employee is first set to status 2, then the current
            // row is set to status 1 below. Reversing these two updates would leave the current
            // row at status 2.
            var sq = new Update("public.galmeliopayroll_employeesalarydetails")
                     .Values(dict1)
                    .Where(Exp.Eq("employeeid", employeeid));
            var result = await _repository.ExecuteAsync(request, sq);
            var dict = new Dictionary<string, object>();
            dict.Add("statusid", 1);
            dict.Add("netpay", Monthlyamount);
            // A zero stage leaves the stored stage unchanged.
            if(stageId!=0) 
            {
                dict.Add("stageid", stageId);
            }
            
            var sql1 = new Update("public.galmeliopayroll_employeesalarydetails")
                    .Values(dict)
                   .Where(Exp.Eq("employeesalarydetailid", empsalid));

            var result1 = await _repository.ExecuteAsync(request, sql1);
            // Rows are saved one at a time in grid order, so if a later row returns an error, the
            // rows before it have already been saved.
            for (int i = 0; i < deserializeJEntriesObj.Count; i++)
            {
                var data = deserializeJEntriesObj[i];
                IDictionary<string, object> EmployeesalaryData = data;
                var EarningTypeId = Convert.ToInt64(Convert.ToInt64(Convert.ToString(EmployeesalaryData["earningtypeid"])));
                var deductionplanid = Convert.ToInt64(Convert.ToInt64(Convert.ToString(EmployeesalaryData["earningtypeid"])));
                var CalculationType = Convert.ToInt32(Convert.ToInt32(Convert.ToString(EmployeesalaryData["calculationtypeid"])));
                var CalculationAmount = Convert.ToDecimal(Convert.ToDecimal(Convert.ToString(EmployeesalaryData["amount"])));
                var AmountMonthly = Convert.ToDecimal(Convert.ToDecimal(Convert.ToString(EmployeesalaryData["monthlyamount"])));
                var AmountAnnually = Convert.ToDecimal(Convert.ToDecimal(Convert.ToString(EmployeesalaryData["annualamount"])));
                var salarycomponentid = Convert.ToInt64(Convert.ToInt64(Convert.ToString(EmployeesalaryData["salarycomponentid"])));
                var salarycomponenttypeid = Convert.ToInt32(Convert.ToString(EmployeesalaryData["salarycomponenttypeid"]));
                //Valdation for Fixed Allowance
                if (AmountMonthly < 0 && AmountAnnually < 0)
                {
                    // The save is rejected only when both the monthly and the annual amounts are
                    // negative. For example, monthly -100 with annual 1200 passes.
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Fixed Allowance amount should Not Be Negitive");//"417" signifies operation failed

                }


                var dict2 = new Dictionary<string, object>();
                // Component rows are linked to defaultPKValue, the key supplied by the form
                // framework, rather than to empsalid.
                dict2.Add("employeesalaryid", defaultPKValue);
                dict2.Add("amount", CalculationAmount);
                dict2.Add("amountmonthly", AmountMonthly);
                dict2.Add("amountannually", AmountAnnually);
                // A new versionguid and fresh created fields are written on every save, including
                // updates of existing rows.
                dict2.Add("versionguid", Guid.NewGuid().ToString());
                dict2.Add("createddate", DateTime.UtcNow);
                dict2.Add("createdby", srequest.Identity.UserId);
                dict2.Add("lastupdateddate", DateTime.UtcNow);
                dict2.Add("lastupdatedby", srequest.Identity.UserId);
                dict2.Add("tenantid", srequest.Identity.TenantId);
                dict2.Add("deviceid", srequest.Identity.DeviceId);
                dict2.Add("salarycomponentid", salarycomponentid);
                dict2.Add("salarycomponenttypeid", salarycomponenttypeid);
                // These defaults describe an insert with an identity key; they are changed below
                // only when a stored id matches this row's position.
                var options = new EntityOptions
                {
                    Id = (object)0,
                    IsIdentity = Identity,
                    IsNewEntity = entity,
                    TableName = "galmeliopayroll_employeesalarycomponents",
                    PkColumn = "employeesalarycomponentid",
                    IsExcludeFromAudit = false
                };

                // Example: with three stored ids and four grid rows, rows 0 to 2 update those ids
                // and row 3 keeps the insert defaults. When dt exists but has no rows, the
                // defaults also stay, so every row is inserted.
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        if (idlist != null)
                        {
                            if (i < idlist.Count && idlist[i] != 0)
                            {
                                options.Id = idlist[i];
                                options.IsIdentity = false;
                                options.IsNewEntity = false;
                            }
                        }
                    }
                }
                else
                {
                    options.Id = (object)0;
                    options.IsIdentity = true;
                    options.IsNewEntity = true;
                }
                var empsalaryResult = await _repository.SaveAsync(request, options, dict2);

            }
            // The response returns the incoming object unchanged, along with the framework's
            // primary key.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }


    }
}
