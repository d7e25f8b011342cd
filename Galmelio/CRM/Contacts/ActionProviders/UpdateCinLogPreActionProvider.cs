/*
 * Runs before an organization form save to move the organization to the submitted stage and to log
 * changes to its group or CIN. It reads organizationid, organizationgroupid, cin and stageid from
 * the request object. It loads the stored contact and organization for that id, then sends a stage
 * change built from the stored stage, version and installed app plus the new stage id. When the
 * stored group id or CIN differs from the submitted one, it inserts a row into
 * galmeliocrm_groupchangelogs through the base repository. The request object is handed back
 * unchanged.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Contacts.Managers;
using Unibase.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Requests;
using Unibase.Platform.Common.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using System;


namespace Galmelio.CRM.Contacts.ActionProviders
{
    internal class UpdateCinLogPreActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => GetType().AssemblyQualifiedName;
        public string FormActionName => "UpdateCinLogPre";
        public string Description => "UpdateCin Log PreActionProvider";
        public UniqueKey UniqueId => Actions.UpdateCinLog;
        public int ActionType => 1;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;

            // The request object is an ExpandoObject, so it can be read as a string-keyed
            // dictionary; a missing key throws KeyNotFoundException.
            var dictObj = (IDictionary<string, dynamic>)obj;

            var srequest = SelectRequest.FromRequest(request);

            
            // The same value is passed to both GetContactAsync and GetOrganizationAsync as their
            // id. Non-numeric text throws FormatException.
            long OrganizationID = Convert.ToInt64(dictObj["organizationid"].ToString());
            IContactManager contmanager = DependencyConfig.Resolve<IContactManager>();
            var _contactInfo = await contmanager.GetContactAsync(srequest, OrganizationID);
            var _orgInfo = await contmanager.GetOrganizationAsync(srequest, OrganizationID);
            var _oldOrganizationGroupId = _orgInfo.Result.OrganizationGroupId;
            var OldCIN = _contactInfo.Result.CIN;
            var _newOrganizationGroupId = Convert.ToInt64(dictObj["organizationgroupid"].ToString()); 
            var NewCIN = dictObj["cin"].ToString();
            Unibase.Platform.Apps.Managers.IStageManager stageManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IStageManager>();
            long OldStageid = _orgInfo.Result.StageId;
            long NewStageid = Convert.ToInt64(dictObj["stageid"].ToString());
            string VersionGuid = _orgInfo.Result.VersionGuid;
            long InstalledappId = _orgInfo.Result.InstalledAppId;
            // OldStageId, VersionGuid and InstalledAppId come from the stored organization and
            // StageId comes from the form, so the stage manager receives both sides of the
            // transition.
            ChangeStage StageReq = new ChangeStage()
            {
                StageId = NewStageid,
                InstalledAppId = InstalledappId,
                OldStageId = OldStageid,
                VersionGuid = VersionGuid
            };

            // The stage change runs on every call that reaches this point, whether or not the
            // group or CIN changed.
            var stageresult = await stageManager.ChangeStageAsync(request, StageReq);

            // Example: if the stored group is 5, the form group is 7 and the CIN is unchanged, a
            // log row is written with oldid 5 and newid 7. If both the group and the CIN match, no
            // row is written.
            if (_oldOrganizationGroupId != _newOrganizationGroupId || OldCIN != NewCIN)
            {
                // The options and the __IsNewEntity/__Id keys both mark the row as new with id 0.
                // IsIdentity with PkColumn logid leaves the key for the database to assign.
                EntityOptions options = new EntityOptions();
                Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
                options.Id = 0;
                options.IsNewEntity = true;
                dict.Add("__IsNewEntity", true);
                dict.Add("__Id", 0);
                options.IsIdentity = true;
                options.PkColumn = "logid";
                options.TableName = "galmeliocrm_groupchangelogs";
                dict.Add("statusid", 1);
                dict.Add("organizationid", OrganizationID);
                dict.Add("oldcin", OldCIN);
                dict.Add("newcin", NewCIN);
                dict.Add("oldid", _oldOrganizationGroupId);
                dict.Add("newid", _newOrganizationGroupId);
                
                dict.Add("installedappid", _newOrganizationGroupId);
                dict.Add("trackingtime", DateTime.Now);
                ActionResponse srnoResult = await _repository.SaveAsync(request, options, dict);

            }



            FormActionResponse Returnresponse = new FormActionResponse();
            Returnresponse.Obj = dictObj as ExpandoObject;
            Returnresponse.PkValue = defaultPKValue;
           
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", Returnresponse);
        }

        public List<UniqueKey> AppliedApps
        {
            get { return new List<UniqueKey>() { Actions.UpdateCinLog}; }
        }
    }
}
