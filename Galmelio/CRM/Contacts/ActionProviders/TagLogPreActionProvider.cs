/*
 * Writes tag log rows for a contact when a form is submitted. It loads the tags already stored for
 * the contact and compares them with the tag ids in the submitted tag control. Each stored tag id
 * missing from the submission gets one new row in galmeliocrm_taglogs. The form object is returned
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;



using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Forms.Managers;
using System.Linq;
using System.Threading.Tasks;

namespace Galmelio.CRM.Contacts.ActionProviders
{
    public class TagLogPreActionProvider : BaseFormActionProvider, IFormActionProvider

    {
        public string ControllerClass => this.GetType().AssemblyQualifiedName;
        public string FormActionName => "Tags Logs";
        public string Description => "Save Tags Logs";
        public UniqueKey UniqueId => Actions.TagsLogs;
        public int ActionType => 1;
        /// <summary>
        /// A new empty list is built on every read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { };


        /// <summary>
        /// Returns success whenever no exception is thrown. The id value and document parameters
        /// are accepted but not read.
        /// </summary>
        private async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, object IdValue, ExpandoObject obj, List<DocParameter> docParametersList, long defaultPKValue)
        {
            var selectRequest = new SelectRequest(request.Transaction) { Identity = request.Identity };
            var tagsManager = DependencyConfig.Resolve<ITagManager>();
            IDictionary<String, dynamic> objDict = obj;
            // Goes through a string, so a missing "contactid" key or a value that is not numeric
            // throws here.
            var contactId = Convert.ChangeType(objDict["contactid"].ToString(), Type.GetType("System.Int64"));
            var tagsLogs = await tagsManager.GetTagItemsByRefIdAsync(selectRequest, Convert.ToInt64(contactId));
            var tagControl = objDict["TagControl"].ToString();
            // TagControl holds a JSON array; only its first element's "TagItems" is used below.
            List<Dictionary<string, object>> tagControlList = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(tagControl);
            var tagItems = "";
            // An empty array skips every write, so a contact whose tag control is cleared gets no
            // log rows.
            bool isAvailable = tagControlList.Count > 0;
            if (isAvailable)
            {
                tagItems = tagControlList[0]["TagItems"].ToString();
                var tagItemList = Unibase.Core.Helpers.JsonHelper.DeserializeJson<List<Dictionary<string, object>>>(tagItems);
                var TagIds = new List<string>();
                var AllTagIds = new List<string>();
                foreach (var item in tagItemList)
                {
                    var x = item["TagId"].ToString();
                    TagIds.Add(x);
                }
                // Ids are compared as strings, so both sides must format the same way to match.
                foreach (var item in tagsLogs.Result)
                {
                    var x = item.TagId.ToString();
                    AllTagIds.Add(x);
                }

                // Keeps stored ids absent from the submission, without duplicates. For example,
                // stored 3, 5, 7 and submitted 5 gives 3 and 7.
                var otherTagId = AllTagIds.Except(TagIds).ToList();
                foreach (var item in otherTagId)
                {
                    var x = item;
                    var saveModal = new Unibase.Platform.Data.EntityOptions();
                    var kpData = new Dictionary<String, Object>();
                    // Id 0 with IsNewEntity and IsIdentity makes each save an insert whose key the
                    // database generates.
                    saveModal.Id = 0;
                    saveModal.IsNewEntity = true;
                    kpData.Add("__IsNewEntity", true);
                    kpData.Add("__Id", 0);
                    saveModal.IsIdentity = true;
                    saveModal.PkColumn = "taglogid";
                    saveModal.TableName = "galmeliocrm_taglogs";
                    kpData.Add("statusid", 1);
                    kpData.Add("tagid", Convert.ToInt64(x));
                    // The contact id is written into the userid column.
                    kpData.Add("userid", Convert.ToInt64(contactId));
                    await _repository.SaveAsync(request, saveModal, kpData);
                }

            }


            var r = new FormActionResponse()
            {
                Obj = objDict as ExpandoObject,
                PkValue = defaultPKValue,
            };

            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", r);
        }


        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // Public entry point; it unpacks the provider object into the private overload.
            return await this.ExecuteAsync(request, providerObject.IdValue, providerObject.RequestObject, providerObject.DocParametersList, providerObject.DefaultPKValue);
        }
    }
}
