/*
 * Mirrors a saved item group into a tag group record through the tag group dynamic form. Name and
 * short code come from the nested request object, and the form id is resolved from its form code.
 * An existing tag group id is looked up by the item group's VersionGuid as remote id and then by
 * group name. The tag group is saved with that id, and the response carries the original request
 * object and the item group key. Error responses are returned when the form is missing or the save
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;

namespace Galmelio.Transact.Providers.Inventory.ActionProviders
{
    public class ItemGroupTagPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.Inventory.ActionProviders.ItemGroupTagPostActionPostActionProvider";
        public string FormActionName => "ItemGroupTagPostAction";
        public string Description => "ItemGroup For Tag Post Action";
        public Unibase.Platform.Keys.UniqueKey UniqueId => Actions.ItemGroupTagPreAction;
        public int ActionType => 2;
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps => new List<Unibase.Platform.Keys.UniqueKey>()
        { Actions.ItemGroupPreAction };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject RequestObject = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultId = providerObject.DefaultPKValue;
            IDictionary<string, object> requestObj = RequestObject;
            // The payload must hold a nested dictionary under "RequestObj". A missing key makes
            // the indexer throw, and a non-dictionary value turns into null through the cast, so
            // the next line throws.
            IDictionary<string, object> RequestObj = requestObj["RequestObj"] as IDictionary<string, object>;
            string Name = RequestObj["itemgroupname"].ToString();
            string Code = RequestObj["shortcode"].ToString();

            IItemManager itemManager = DependencyConfig.Resolve<IItemManager>();
            IFormManager formManager = DependencyConfig.Resolve<IFormManager>();
            ITagManager tagManager = DependencyConfig.Resolve<ITagManager>();
            // One select request built from the incoming request serves the form lookup, the item
            // group lookup and both table queries.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            string FormCode = "Unibase_Platform_Cmn_TagGroup_App_TagGroupForm";
            long FormId = 0;
            string remoteid = "";
            long TagId = 0;
            // The form id is required for the save further down, so a missing form stops the
            // action before any lookup runs.
            SelectResponse<Form> formResponse = await formManager.GetFormAsync(selectRequest, FormCode);
            if(formResponse.Result != null)
            {
                FormId = formResponse.Result.FormId;
            }
            else
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1","Tag Group Not Created");
            }
            // defaultId is the primary key value handed in by the provider object, used here to
            // reload the item group whose VersionGuid becomes the tag group's remote id.
            SelectResponse<Galmelio.Transact.Inventory.Infos.ItemGroups> iteamGroup = await itemManager.GetItemGroupAsync(selectRequest, defaultId);
            if (iteamGroup.Result != null)
            {
                remoteid = iteamGroup.Result.VersionGuid.ToString();
            }
            // Only the first matching row is read, so when several tag groups share a remote id,
            // the extra rows are ignored.
            Select select = new Select()
              .AllColumns()
              .From("unibasecmn_taggroups")
              .Where("remoteid", remoteid);
            List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
            parameters.Add(new Unibase.Data.Parameter("@remoteid", remoteid));
            var dt = await GetDataTableAsync(selectRequest, select, parameters);
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0] != null)
                {
                    // The column value is converted through its string form, so a non-numeric or
                    // null value makes Convert.ToInt64 throw.
                    TagId = Convert.ToInt64(dt.Rows[0]["tagGroupid"].ToString());
                }
            }
            // The name lookup runs after the remote id lookup and overwrites TagId when it finds a
            // row. For example, a remote id match of 5 and a name match of 8 save with 8.
            Select select1 = new Select()
              .AllColumns()
              .From("unibasecmn_taggroups")
              .Where("groupname",Name);
            List<Unibase.Data.Parameter> parameters1 = new List<Unibase.Data.Parameter>();
            parameters1.Add(new Unibase.Data.Parameter("@groupname",Name));
            var dt1 = await GetDataTableAsync(selectRequest, select1, parameters1);
            if (dt1.Rows.Count > 0)
            {
                if (dt1.Rows[0] != null)
                {
                    TagId = Convert.ToInt64(dt1.Rows[0]["tagGroupid"].ToString());
                }
            }
            dynamic tagForm = new ExpandoObject();
            tagForm.groupname = Name;
            tagForm.shortcode = Code;
            tagForm.remoteid = remoteid;
            // TagId stays 0 when neither query returned a row.
            tagForm.taggroupid = TagId;
            dynamic tagResp = await formManager.SaveDynFormAsync(request, FormId, tagForm);
            // tagResp is dynamic, so Status and Message are resolved at run time from whatever
            // SaveDynFormAsync returns.
            if(tagResp.Status == ResponseStatus.Fail)
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", tagResp.Message);

            }
            // The success payload echoes the incoming request object and the item group key, not
            // anything from the tag group save.
            FormActionResponse formActionResponse = new FormActionResponse();
            formActionResponse.Obj = RequestObject as ExpandoObject;
            formActionResponse.PkValue = defaultId;
            var response = ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formActionResponse);
            return response;
        }
    }
}
