using Galmelio.Hrms;
using Galmelio.Hrms.Payroll.Infos;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using System.Dynamic;
using System.Linq.Expressions;
using System;
using Unibase.Data.Expressions;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Infos;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Payroll.ActionProviders
{
    public class SkipPayRunEmployeePreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Hrms.ActionProviders.SkipPayRunEmployeePreActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "SkipPayRunEmployee";
            }
        }

        public string Description
        {
            get
            {
                return "Skip PayRun Employee PreAction Provider";
            }
        }

        public UniqueKey UniqueId
        {
            get { return Actions.SkipPayRunEmployee; }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.SkipPayRunEmployee };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            IDictionary<string, dynamic> dictObj = obj;

            // Get Request
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // Building Complete Exp Model
            IPayRollManager payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            Exp exp = srequest.Filter();

            IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();

            // Both ids must be present and parse as long. A missing key or a non-numeric value
            // throws before any lookup.
            long payrunid = (long)Convert.ChangeType(dictObj["payrunid"].ToString(), typeof(long));
            long paygroupid = (long)Convert.ChangeType(dictObj["paygroupid"].ToString(), typeof(long));

            int[] refstatusids = new[] { 1, 2, 8, 6 };

            // These are added to any filter already in the request, so the run must match both
            // ids.
            exp &= Exp.Eq(PayRun.Property.PayRunId.ToString(), payrunid);
            exp &= Exp.Eq(PayRun.Property.PayGroupId.ToString(), paygroupid);

            srequest.Filter(exp);

            SelectResponse<List<PayRun>> payrundata = await payrollManager.GetPayRunDetailsAsync(srequest);

            // If no response comes back, the form data is returned as received.
            if (payrundata != null)
            {

                foreach (PayRun payrun in payrundata.Result)
                {
                    DateTime today = DateTime.Today;
                    DateTime startDate = new DateTime(today.Year, today.Month, 1);
                    DateTime endDate = startDate.AddMonths(1).AddDays(-1);
                    if (dictObj.ContainsKey("fromdate"))
                    {
                        // Period dates are copied from the original run only when the form already
                        // has these fields.
                        dictObj["fromdate"] = Convert.ChangeType(payrun.FromDate.ToString(), typeof(DateTime));
                    }
                    if (dictObj.ContainsKey("todate"))
                    {
                        dictObj["todate"] = Convert.ChangeType(payrun.ToDate.ToString(), typeof(DateTime));
                    }
                    // Dictionary Add throws if oldpayrunid is already present, so this runs once
                    // per matched run.
                    dictObj.Add("oldpayrunid", payrun.PayRunId);

                    if (dictObj.ContainsKey("stageid"))
                    {
                        // The first stage is looked up for the run's installed app with the same
                        // select request. stageid is left unchanged when no stage is returned.
                        SelectResponse<Stage> stageinfo = await stageManager.GetFirstStageAsync(srequest, payrun.InstalledappId, 1);
                        if (stageinfo.Result != null)
                            dictObj["stageid"] = stageinfo.Result.StageId;
                    }

                    if (dictObj.ContainsKey("payruntypeid"))
                    {
                        int payrunstatusid = (int)Convert.ChangeType(dictObj["payruntypeid"].ToString(), typeof(int));
                        // The incoming payruntypeid holds the skip or hold choice: 3 is recorded
                        // as skippayrunstatusid and 2 as holdpayrunstatusid. It must be read
                        // before line 137 overwrites it with the original run's type.
                        if (payrunstatusid == 3)
                        {
                            dictObj.Add("skippayrunstatusid", payrunstatusid);
                        }
                        if (payrunstatusid == 2)
                        {
                            dictObj.Add("holdpayrunstatusid", payrunstatusid);
                        }
                        // After this line, payruntypeid carries the type of the run found by the
                        // filter, not the user's choice.
                        dictObj["payruntypeid"] = (long)payrun.PayRunTypeId;
                    }
                    // payrunid is reset to 0 only after it has been used in the filter and stored
                    // as oldpayrunid, so the original id stays in the form data.
                    if (dictObj.ContainsKey("payrunid"))
                    {
                        dictObj["payrunid"] = 0;
                    }
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            // The platform's default primary key is passed through unchanged.
            formAction_res.PkValue = defaultPKValue;

            //return the Response
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }


    }
}
