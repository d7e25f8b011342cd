/*
 * Checks a statutory component entry before it is saved. It reads "componentno" and "settingid"
 * from the submitted object, looks up the statutory type for that setting, and rejects EPF numbers
 * that are not 18 characters and ESI numbers that are not 21. For EPF it also loads the pay runs
 * and rejects the save if any pay run's stage has the status the error message calls draft.
 * Otherwise it returns the submitted object unchanged as a success.
 */
using System;
using Unibase.Dependency;
using static Galmelio.Hrms.Actions;
using Unibase.Platform.Data;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Providers;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Apps.Managers;
using Galmelio.Hrms.Payroll.Managers;
using Galmelio.Hrms.Payroll.Managers.Interfaces;

namespace Payroll.ActionProviders
{
    public class StatutoryComponentsPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Hrms.ActionProviders.StatutoryComponentsPreActionProvider"; }
        }

        public string FormActionName
        {
            get { return "UStatutoryComponentsPre"; }
        }

        public string Description
        {
            get { return "StatutoryComponentsPre"; }
        }

        public UniqueKey UniqueId
        {
            // The same StatutoryComponents key is also the only app in AppliedApps.
            get { return Galmelio.Hrms.Actions.StatutoryComponents; }
        }

        public int ActionType
        {
            get { return (int)ActionTypes.Action; }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Galmelio.Hrms.Actions.StatutoryComponents };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The submitted object must be usable as a string-keyed dictionary, or this cast
            // throws.
            var dictObj = (IDictionary<string, dynamic>)obj;

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var payrollManager = DependencyConfig.Resolve<IPayRollManager>();
            var stageManager = DependencyConfig.Resolve<IStageManager>();

            // A missing "componentno" key throws KeyNotFoundException, and a null value throws on
            // ToString.
            var componentNo = dictObj["componentno"].ToString();
            // The value is read as text and then converted, so a non-numeric setting id throws
            // FormatException.
            long settingId = (long)Convert.ChangeType(dictObj["settingid"].ToString(), typeof(long));
            int componentNoLength = componentNo.Length;

            var statutoryComponentInfo = await payrollManager.GetStatutoryTypeNameAsync(srequest, settingId);
            // If no type is found, statutoryTypeName stays null, so neither the length checks nor
            // the EPF pay-run check applies.
            var statutoryTypeName = statutoryComponentInfo.Result?.StatutoryType;

            if (statutoryComponentInfo.Result != null)
            {
                // For example, a 17-character number on an EPF setting fails here with code 101.
                if (componentNoLength != 18 && statutoryTypeName == "EPF")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid EPF Number");
                }

                if (componentNoLength != 21 && statutoryTypeName == "ESI")
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "Please Enter Valid ESI Number");
                }
            }

            var payrunDetails = await payrollManager.GetPayRunDetailsAsync(srequest);

            // Only EPF components are blocked by pay runs, and ESI ones skip this loop.
            if (payrunDetails.Result.Count > 0 && statutoryTypeName == "EPF")
            {
                foreach (var payrun_info in payrunDetails.Result)
                {
                    long stageId = payrun_info.StageId;
                    // Stages are fetched one at a time, and the first pay run whose stage has
                    // RefStatusId 1 ends the loop with an error.
                    var stageInfo = await stageManager.GetStageAsync(srequest, stageId);

                    if (stageInfo.Result.RefStatusId == 1)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("101", "You cannot update the details while payrun is in draft status");
                    }
                }
            }

            FormActionResponse formAction_res = new FormActionResponse();
            // The "as" cast gives null if the object is not an ExpandoObject.
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction_res);

        }
    }
}
