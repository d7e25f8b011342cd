/*
 * Reassigns opportunities from one salesperson to another after a manager-change record is posted,
 * then moves that record to the first stage of its app. ExecuteAsync loads the change record by
 * the default primary key and reads IDs and flags from the posted request object. It acts only
 * when the new manager applies to all, the record is not for a manager, and opportunities are
 * included. It runs a direct SQL update and then a stage change, and returns the posted object and
 * key on success or a 417 error if the stage change fails.
 */
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Forms.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Keys;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using System;
using System.Xml;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    /// <summary>
    /// Exposes the identity properties that register this action, plus ExecuteAsync, which does the
    /// work.
    /// </summary>
    public class ChangeManagerForOpportunityPostAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                // The assembly-qualified name lets the type be found again by name alone.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "ChangeManagerForOpportunity";
            }
        }
        public string Description
        {
            get
            {
                return "ChangeManagerForOpportunityPostAction";
            }
        }
        public UniqueKey UniqueId
        {
            get
            {
                return Galmelio.CRM.Actions.ChangeManagerForOpportunity;
            }
        }
        public int ActionType
        {
            get
            {
                return 2;
            }
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue= providerObject.IdValue;            
            dynamic obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;           
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            // The incoming request's filter is kept, and an equality on ChangeManagerId is ANDed
            // onto it, so the lookup is narrowed to the record being posted.
            var srequest = SelectRequest.FromRequest(request);
            var filter = srequest.Filter();
            filter &= Exp.Eq(ChangeManager.Property.ChangeManagerId.ToString(), defaultPKValue);
            srequest.Filter(filter);
            var changemanagerinfo = await GetSingleAsync<ChangeManager>(srequest);
            var _stagemanager = DependencyConfig.Resolve<IStageManager>();
            IDictionary<string, object> dictObj = (IDictionary<string, object>)obj;         
            ActionResponse<ExpandoObject> controlResult = new ActionResponse<ExpandoObject>();
            // Requires a "DocParameters" key in the posted object; if it is absent, a
            // KeyNotFoundException is thrown.
            var docParameters = (List<DocParameter>)dictObj["DocParameters"];
            var Request = (dynamic)dictObj["RequestObj"];

            IDictionary<string, object> req1 = Request;
            string fromDate = "";
            string toDate = "";
            // lobid, oldmanagerid and newmanagerid are required: a missing key throws
            // KeyNotFoundException and a non-numeric value throws FormatException, for example
            // "12" becomes 12.
            long LobId = Convert.ToInt64(req1["lobid"].ToString());
            long oldManagerId = Convert.ToInt64(req1["oldmanagerid"].ToString());
            long newManagerId = Convert.ToInt64(req1["newmanagerid"].ToString());
            // The dates are optional; when absent they stay empty and their conditions are left
            // out of the update.
            if (req1.ContainsKey("fromdate"))
            {
                fromDate = req1["fromdate"].ToString();
            }
            if (req1.ContainsKey("todate"))
            {
                toDate = req1["todate"].ToString();
            }
            // Convert.ToBoolean accepts "true" or "false" in any case; a value such as "1" throws
            // FormatException.
            bool isNewManagerSameForAll = Convert.ToBoolean(req1["isnewmanagersameforall"].ToString());
            bool isManager = Convert.ToBoolean(req1["ismanager"].ToString());
            bool IsApplyForOpportunity = Convert.ToBoolean(req1["isapplyforopportunity"].ToString());

            // With any other combination of flags nothing is changed, and the method still returns
            // success.
            if (isNewManagerSameForAll == true && isManager == false && IsApplyForOpportunity == true)
            {
                string sql = "";
                // Example: new 5, lob 3, old 4, fromdate only, gives "set salespersonid = 5,
                // remoteid = '<guid>' where lobid = 3 and salespersonid = 4 and opportunitydate >=
                // '<fromdate>'"; quotes in dates are doubled, and remoteid tags each row with the
                // change record's VersionGuid.
                sql = "update galmeliotransact_opportunities set salespersonid = " + newManagerId.ToString() + ",remoteid = '" + changemanagerinfo.Result.VersionGuid + "' where lobid = " + LobId.ToString() + "  and salespersonid = " + oldManagerId.ToString()
                    + (string.IsNullOrEmpty(fromDate) ? "" : " and opportunitydate >= '" + fromDate.Replace("'", "''") + "'")
                    + (string.IsNullOrEmpty(toDate) ? "" : " and opportunitydate <= '" + toDate.Replace("'", "''") + "'");
                var connection = GetConnectionAsync(request);
                await _dbContext.ExecuteAsync(connection, sql, InstructionType.Update, null);
                // Looks up the first stage of the change record's installed app; if there is none,
                // the update stands without a stage change.
                var stageInfo = await _stagemanager.GetFirstStageAsync(srequest, changemanagerinfo.Result.InstalledAppId, 2);
                if (stageInfo.Result != null)
                {
                    // The old stage and VersionGuid come from the loaded change record.
                    var StageReq = new Unibase.Platform.Apps.Requests.ChangeStage
                    {
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = changemanagerinfo.Result.InstalledAppId,
                        OldStageId = changemanagerinfo.Result.StageId,
                        VersionGuid = changemanagerinfo.Result.VersionGuid
                    };
                    var stageresult = await _stagemanager.ChangeStageAsync(request, StageReq);
                    // The opportunity update has already run by this point, so an error response
                    // here follows it.
                    if (stageresult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", stageresult.Message.ToString());
                    }
                }
            }
            FormActionResponse Returnresponse = new FormActionResponse();
            // The "as" cast gives null if the posted object is not an ExpandoObject.
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new empty list is returned on each call.
                return new List<UniqueKey>() { };
            }
        }
    }
}
