/*
 * Sets up ledger accounts for a pay run. It reads payrunid from the top level of the request
 * object, unlike the nested RequestObj used by the other providers, and calls the payroll
 * manager's LedgerAccountPayRunAsync. On a Fail status it returns a fixed 404 "Ledger Setting Not
 * Saved" error. Otherwise it echoes the request object with the incoming primary-key value.
 */
using Galmelio.Hrms;
using Galmelio.Hrms.Payroll.Infos;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Requests;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Galmelio.HRMS.Payroll.ActionProviders
{
    public class PayrunLedgerSettingActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Hrms.ActionProviders.PayrunLedgerSettingPreActionProvider";
        public string FormActionName => "PayrunLedgerSetting";

        public string Description => "PayrunLedgerSetting";

        public UniqueKey UniqueId => Actions.LedgerSetting;

        public int ActionType => 1;

        public List<UniqueKey> AppliedApps => new List<UniqueKey>
         {
             Actions.LedgerSetting
         };
        /// <summary>
        /// Only ExecuteAsync carries this provider's logic; the synchronous form returns null.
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

            IDictionary<string, object> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            // A missing payrunid key throws KeyNotFoundException, and text that is not numeric
            // makes ChangeType throw FormatException.
            long payrunId = (long)Convert.ChangeType(dictObj["payrunid"].ToString(), typeof(long));
            var LedgerAccountSetting = await payrollManager.LedgerAccountPayRunAsync(request, payrunId);

            // Only an explicit Fail status is treated as an error, and the manager's own message
            // is replaced by fixed text.
            if (LedgerAccountSetting.Status == ResponseStatus.Fail)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("404", "Ledger Setting Not Saved");
            }

            // The success response returns the request object unchanged with the DefaultPKValue
            // supplied by the caller.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);
        }
    }
}
