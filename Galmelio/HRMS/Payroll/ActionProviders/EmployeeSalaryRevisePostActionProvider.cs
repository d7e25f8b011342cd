/*
 * Handles a salary-revision form action by taking the salary sub-component rows submitted as a
 * JSON string and totalling their monthly amounts. It overwrites the netpay of the salary-details
 * row named in the document parameters with that total, then inserts one sub-component row per
 * entry. ExecuteAsync does all the work in that order, using the injected connection, `_dbContext`
 * and `_repository` from the base provider. The synchronous Execute returns null, and the class
 * registers itself under Actions.EmployeeRevise for Actions.ReviseSalary.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    internal class EmployeeSalaryRevisePostActionProvider: BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Hrms.ActionProviders.EmployeeRevise";
            }
        }

        public string FormActionName
        {
            get
            {
                return "EmployeeRevise";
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
                return Actions.EmployeeRevise;
            }
        }

        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// A new list is built on every read, always holding Actions.ReviseSalary as its only
        /// entry.
        /// </summary>
        public List<UniqueKey> AppliedApps {
            get
            {
                return new List<UniqueKey>() { Actions.ReviseSalary };
            }
            
		}

        /// <summary>
        /// Returns null without reading any of its arguments; only ExecuteAsync performs the
        /// revision.
        /// </summary>
        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue)
        {
            return null;
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The request object is read as a dictionary and must carry both "RequestObj" and
            // "DocParameters"; a missing key makes the indexer throw KeyNotFoundException.
            IDictionary<string, dynamic> dictObj = (IDictionary<string, dynamic>)obj;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
   
            SelectRequest srequest = SelectRequest.FromRequest(request);
            List<DocParameter> docParameters = dictObj["DocParameters"];
            // The sub-components come in as a JSON array held in a string, so they are turned back
            // into a string and deserialized into a list of dynamic rows.
            var reviseemployeeobj = requestObj["EmployeeSalarySubComponents"].ToString();

            List<ExpandoObject> reviseEntriesObj = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<ExpandoObject>>(reviseemployeeobj);

            decimal grandtotal = 0;
            decimal Monthlyamount = 0;
            // Each row's AmountMonthly is added into the running monthly total, so two rows of
            // 1000 and 500 give 1500; a row missing a key or holding a null value throws before
            // any database write.
            foreach (ExpandoObject data in reviseEntriesObj)
            {
                IDictionary<string, dynamic> abc = data;
                grandtotal += Convert.ToDecimal(abc["AmountAnnually"].ToString());
                Monthlyamount += Convert.ToDecimal(abc["AmountMonthly"].ToString());
            }
            // Find returns null when no parameter has this DocType, in which case reading
            // Parameters on the next line throws.
            DocParameter employeesalaryinfo = docParameters.Find(x => x.DocType == "galmeliopayroll_employeesalarydetails");
            long empsalid = Convert.ToInt64(((IDictionary<string, object>)employeesalaryinfo.Parameters)["employeesalarydetailid"]);
            var connection = GetConnection(request);
            // netpay is replaced outright with the summed monthly amount rather than adjusted by
            // it.
            string updatesql = "update galmeliopayroll_employeesalarydetails set netpay= " + Monthlyamount + " where employeesalarydetailid = " + empsalid;
            int result = await _dbContext.ExecuteAsync(connection, updatesql, InstructionType.Sql);
           
            
            // Rows are saved one at a time, each awaited before the next starts, after the netpay
            // update has finished.
            for (int i = 0; i < reviseEntriesObj.Count; i++)
            {
                ExpandoObject data = reviseEntriesObj[i];
                IDictionary<string, dynamic> EmployeesalaryData = data;
                long EarningTypeId = Convert.ToInt64(EmployeesalaryData["EarningTypeId"].ToString());
                int CalculationType = Convert.ToInt32(EmployeesalaryData["CalculationType"].ToString());
                decimal CalculationAmount = Convert.ToDecimal(EmployeesalaryData["CalculationAmount"].ToString());
                decimal AmountMonthly = Convert.ToDecimal(EmployeesalaryData["AmountMonthly"].ToString());
                decimal AmountAnnually = Convert.ToDecimal(EmployeesalaryData["AmountAnnually"].ToString());
                long deductionplanid = Convert.ToInt64(EmployeesalaryData["EarningTypeId"].ToString());
                // ReimbursementTypeId is parsed as a 32-bit integer and then widened to long.
                long reimbursementtype = Convert.ToInt32(EmployeesalaryData["ReimbursementTypeId"].ToString());
                long salarycomponentid = Convert.ToInt64(EmployeesalaryData["SalaryComponentId"].ToString());

                Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
                dict.Add("statusid", 1);
                // Sub-component rows are linked through DefaultPKValue from the provider object,
                // not through the employeesalarydetailid read from the document parameters above.
                dict.Add("employeesalarydetailid", defaultPKValue);
                dict.Add("earningtypeid", EarningTypeId);
                dict.Add("reimbursementtypeid", reimbursementtype);
                dict.Add("calculationtype", CalculationType);
                dict.Add("calculationamount", CalculationAmount);
                dict.Add("Employeeamountmonthly", AmountMonthly);
                dict.Add("Employeeamountannually", AmountAnnually);
                // Every row gets its own fresh version GUID, while its created and last-updated
                // fields take the current UTC time and the requesting user.
                dict.Add("versionguid",  Guid.NewGuid().ToString());
                dict.Add("createddate", DateTime.UtcNow);
                dict.Add("createdby", srequest.Identity.UserId);
                dict.Add("lastupdateddate", DateTime.UtcNow);
                dict.Add("lastupdatedby", srequest.Identity.UserId);
                dict.Add("tenantid", srequest.Identity.TenantId);
                dict.Add("deviceid", srequest.Identity.DeviceId);
                dict.Add("salarycomponentid", salarycomponentid);
                // With Id 0 and IsIdentity set, the row is treated as a new insert whose key comes
                // from the identity column, and the save is kept in the audit trail.
                var options = new EntityOptions()
                {
                    Id = 0,
                    IsIdentity = true,
                    IsNewEntity = true,
                    TableName = "galmeliopayroll_employeesalarydetailsubcomponents",
                    PkColumn = "employeesalarydetailsubcomponentid",
                    IsExcludeFromAudit = false
                };

                var empsalaryResult = await _repository.SaveAsync(request, options, dict);
            }
            // The response returns the incoming request object unchanged together with
            // DefaultPKValue.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
