/*
 * Prepares a gallery form submission before it is saved, as a form action provider tied to the
 * Actions.Gallery key. ExecuteAsync reads the request's mediaid JSON as a list of files. When
 * refid is nonzero it queries one gallery row for that reference and takes its values. It then
 * stamps the first file's FileId, writes the list back as JSON and returns the modified request
 * object with the unchanged primary key.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.Communications.Resources;

namespace Galmelio.Communication.Objects.Providers.ActionProviders
{
    class GalleryPreActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return GetType().AssemblyQualifiedName; }
        }

        public string FormActionName
        {
            get { return "Gallery Pre"; }
        }

        public string Description
        {
            get { return "Gallery PreActionProvider"; }
        }

        public int ActionType
        {
            get { return 1; }
        }


        public UniqueKey UniqueId
        { get { return Actions.Gallery; } }

        /// <summary>
        /// A new single-item list is built on each read, so callers cannot change shared state
        /// through it.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>
                {
                    Actions.Gallery
                };
            }
        }
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var formId = providerObject.IdValue;
            var requestObject = providerObject.RequestObject;
            var docParameters = providerObject.DocParametersList;
            var currentPk = providerObject.DefaultPKValue;

            IDictionary<string, dynamic> requestObj = requestObject;
            requestObj["mediafile"] = requestObj["mediaid"];

            var id = Convert.ToInt64(requestObj["remoteid"].ToString());

            var selectReq = SelectRequest.FromRequest(request);
            var gid = requestObj["mediaid"].ToString();
            // Convert.ToInt64 throws if refid is missing or not numeric, which stops the action
            // before any query runs.
            var refId = Convert.ToInt64(requestObj["refid"].ToString());
            List<Unibase.Platform.Files.Requests.File> deserializeObject = JsonHelper.DeserializeJson<List<Unibase.Platform.Files.Requests.File>>(gid);
            long noofRecords = 0;
            long minGalleryId = 0;
            // With refid 0 there is no lookup, galleryid stays unset and the first file gets
            // FileId 0.
            if (refId != 0)
            {
                var select = new Select("galmeliocommunications_gallery").Columns("galleryid", "mediaid")
               .Where(Exp.Eq("refid", refId)).OrderBy("galleryid", false).Top(1).ToString();

                var queryDescription = new List<Parameter>();
                queryDescription.Add(new Parameter("refid", refId));
                var result = await GetDataTableAsync(selectReq, select, queryDescription);
                if (result.Rows.Count > 0)
                {
                    noofRecords = result.Rows[0][0];
                    minGalleryId = result.Rows[0][1];
                    requestObj["galleryid"] = noofRecords;
                }
            }
            int cnt = 0;

            // Only the first file in the list is given a FileId; the rest pass through unchanged.
            foreach (var m in deserializeObject)
            {
                if (cnt == 0)
                {
                    cnt = 1;
                    m.FileId = minGalleryId;
                }
                else { var filesplit = m.FilePath.Split("."); var path= m.FilePath;}

            }
            requestObj["mediaid"] = System.Text.Json.JsonSerializer.Serialize(deserializeObject);
            FormActionResponse responseobj = new()
            {
                Obj = requestObj as ExpandoObject,
                PkValue = currentPk
            };
            // Every run that finishes returns success; exceptions from parsing or the query
            // propagate to the caller.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Image Saved Successfully.", responseobj);
        }
    }
}
