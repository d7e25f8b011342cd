/*
 * Runs as a pre-action for predicted images, checking whether a record with the same path and
 * image number already exists. The request object is read as a dictionary, and a query for the
 * newest matching row is run through the base manager. A match returns success with no payload.
 * Otherwise the request object and the default primary key are returned as the payload.
 */
using Galmelio.Communications.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;

namespace Galmelio.Communications.Providers.ActionProviders
{
    using Keys = Unibase.Platform.Keys;
    internal class PredictedImagePreActionProvider : BaseManager, IFormActionProvider
    {

        public string ControllerClass => "Galmelio.Communication.Objects.Providers.ActionProviders.PredictedImagePreActionProvider";

        public string FormActionName => "Predicted Image Pre";

        public string Description => "PredictedImage PreActionProvider";

        public int ActionType => (int)ActionProviderType.Pre;

        public Keys.UniqueKey UniqueId => Actions.PredictedImage;

        public List<Keys.UniqueKey> AppliedApps => new List<Keys.UniqueKey> { Actions.Gallery };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var id = providerObject.IdValue;
            var reqObject = providerObject.RequestObject;
            var docParamsList = providerObject.DocParametersList;
            var pkValue = providerObject.DefaultPKValue;


            SelectRequest bizListRequest = SelectRequest.FromRequest(request);
            // The request object is read as a string-keyed dictionary, so "imagename" and "path"
            // must both be present or the indexers throw.
            IDictionary<string, dynamic> b = reqObject;

            // The image name must be numeric text. "42" becomes 42, and non-numeric text makes
            // Convert.ToInt64 throw FormatException.
            var imagename = Convert.ToInt64(b["imagename"].ToString());

            var fileInfo = new FileInfo(imagename.ToString());
            var path = b["path"].ToString();
            path.ToString().Replace("//", "/");
            // An image number of zero skips the lookup and goes straight to returning the request
            // object.
            if (imagename != 0)
            {
                // Selects the highest predictedimageid whose path and imagename both match. Only
                // one row is taken because only existence matters.
                var query = new Select("galmeliocommunications_predictedimages")
                .Columns("predictedimageid").Where(Exp.And(Exp.Eq("path", path), Exp.Eq("imagename", imagename))).OrderBy("predictedimageid", false).Top(1).ToString();

                // The parameter names match the filtered columns, and imagename is passed as its
                // string form.
                var bizList = new List<Parameter>();
                bizList.Add(new Parameter("path", path));
                bizList.Add(new Parameter("imagename", imagename.ToString()));

                var dt = await GetDataTableAsync(bizListRequest, query, bizList);

                // A null table or an empty result falls through to the pass-through response
                // below.
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // A match ends the action with a success that carries no
                        // FormActionResponse.
                        return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", null);
                    }
                }
            }

            // The "as" cast yields a null Obj if the request dictionary is not an ExpandoObject.
            var actionResponseObj = new FormActionResponse();
            // Get the Request object from the provider object. 
            actionResponseObj.Obj = b as ExpandoObject;
            actionResponseObj.PkValue = pkValue;


            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", actionResponseObj);

        }

    }
}
