/*
 * Fills a pay run with employees. It reads the pay run's id and date range from the request's
 * document parameters, looks up the installed pay-run app, and queries the non-revision
 * salary-detail rows of employees whose stage status matches. It then inserts one pay-run employee
 * row per result through the base provider's repository, one at a time, and the first failed
 * insert ends the action with that error. When the query returns no rows, nothing is written and
 * the action still reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.Hrms.Payroll.ActionProviders
{
    /// <summary>
    /// PayRunEmployeePostActionProvider uses the same ControllerClass string and applied app but
    /// registers under a different UniqueId.
    /// </summary>
    public class PayRunEmployeeActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.PayrunSalary";
        public string FormActionName => "PayrunSalary";
        public string Description => "PayrunSalary";
        public UniqueKey UniqueId => Actions.PayrunSalary;
        public int ActionType => 2;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.PayrunSalary };

        public ActionResponse<ExpandoObject> Execute(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, ref long defaultPKValue) { return null; }

        // Payroll Employee List
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            #region Input Initialization
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, object> dictObj = obj as IDictionary<string, object>;
            IDictionary<string, object> requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
            #endregion

            // The select request built here supplies, through its Identity, the creator, tenant
            // and device columns of every inserted row.
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // The pay run's id and period come from the "galmeliopayroll_payrun" document
            // parameter; if none is found, payruninfo is null and the next line throws.
            List<DocParameter> docParameters = (dynamic)dictObj["DocParameters"];
            DocParameter payruninfo = docParameters.Find(x => x.DocType == "galmeliopayroll_payrun");
            // payruninfo.Parameters is cast to a dictionary, so payrunid, fromdate and todate must
            // all be present or the indexer throws.
            long payrunid = Convert.ToInt64(((IDictionary<string, object>)payruninfo.Parameters)["payrunid"]);
            DateTime payrunfromdate = Convert.ToDateTime(((IDictionary<string, object>)payruninfo.Parameters)["fromdate"]);
            DateTime payruntodate = Convert.ToDateTime(((IDictionary<string, object>)payruninfo.Parameters)["todate"]);

            IAppManager appManager = DependencyConfig.Resolve<IAppManager>();
            string appuniqueid = "Galmelio_Extension_HRMs_PayRun_App_PayRun";
            SelectResponse<InstalledApp> appinfo = await appManager.GetInstalledAppAsync(srequest, appuniqueid);
            // If the app lookup returns no result, installedAppid is stored as 0 on each new row
            // instead of failing the action.
            long installedAppId = appinfo.Result == null ? 0 : appinfo.Result.InstalledAppId;

            // Selects non-revision salary details of employees whose stage maps to a stage status
            // with refstatusid 3; the inner joins drop employees lacking a stage or stage status.
            // The column list is passed as one comma-separated string.
            Unibase.Data.Sql.Select sql = new Unibase.Data.Sql.Select("galmeliopayroll_employeesalaryDetails es")
                .InnerJoin("galmeliocrm_employees e", Exp.EqColumns("es.employeeid", "e.employeeid"))
                .InnerJoin("unibase_stages s", Exp.EqColumns("s.stageid", "e.stageid"))
                .InnerJoin("unibase_stagestatus status", Exp.EqColumns("status.stagestatusid", "s.stagestatusid"))
                .Columns(new string[] { "es.employeeid,es.annualctc,e.firstname,e.code,es.employeesalarydetailid,es.createddate,es.createdby,es.versionguid,es.lastupdateddate,es.lastupdatedby" })
                .Where(!Exp.Eq("es.isrevision", true))
                .Where(Exp.Eq("status.refstatusid", 3));
            // The bound values of the Select are collected for the default SQL dialect and passed
            // with it to the query.
            List<Parameter> param = sql.GetParameters(Unibase.Data.Sql.SqlDialect.Default());

            DataTable dt = await GetDataTableAsync(srequest, sql, param);

            if (dt.Rows.Count > 0)
            {
                foreach (DataRow data in dt.Rows)
                {
                    // Only employeeid is taken from each row; the other selected columns are not
                    // copied into the insert.
                    long employeeid = Convert.ToInt64(data["employeeid"].ToString());

                    // Column values for one new galmeliopayroll_payrunemployees row: the pay run's
                    // id and dates go on every row, statusid and payrunstatusid start at 1, and
                    // each row gets a fresh versionguid and UTC timestamps.
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    dict.Add("statusid", 1);
                    dict.Add("payrunid", payrunid);
                    dict.Add("employeeid", employeeid);
                    dict.Add("versionguid", Guid.NewGuid().ToString());
                    dict.Add("createddate", DateTime.UtcNow);
                    dict.Add("createdby", srequest.Identity.UserId);
                    dict.Add("lastupdateddate", DateTime.UtcNow);
                    dict.Add("lastupdatedby", srequest.Identity.UserId);
                    dict.Add("tenantid", srequest.Identity.TenantId);
                    dict.Add("deviceid", srequest.Identity.DeviceId);
                    dict.Add("installedAppid", installedAppId);
                    dict.Add("payrunstatusid", 1);
                    dict.Add("fromdate", payrunfromdate);
                    dict.Add("todate", payruntodate);
                    // Id 0 with IsNewEntity marks this save as an insert keyed on
                    // payrunemployeeid, with the row kept in audit because IsExcludeFromAudit is
                    // false.
                    var options = new EntityOptions
                    {
                        Id = 0,
                        IsIdentity = true,
                        IsNewEntity = true,
                        TableName = "galmeliopayroll_payrunemployees",
                        PkColumn = "payrunemployeeid",
                        IsExcludeFromAudit = false
                    };
                    // A failed insert stops the loop and its error is returned.
                    ActionResponse empsalaryResult = await _repository.SaveAsync(request, options, dict);
                    if (empsalaryResult.Status == ResponseStatus.Error)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("0", empsalaryResult.Message);
                }
            }
            #region Return 
            FormActionResponse formAction_res = new FormActionResponse();
            // The success response returns the incoming object and the caller's primary key; the
            // ids of the created rows are not reported.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
            #endregion
        }

    }
}
