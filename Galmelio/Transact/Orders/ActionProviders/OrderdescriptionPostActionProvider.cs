/*
 * Saves an order's description as a comment when a form is posted. It reads DocParameters and
 * RequestObj from the request expando and takes the description from the "description" key. If the
 * description is non-empty, it takes the reference guid from the versionguid of the
 * galmeliotransact_orders doc parameter and the reference id from "orderid". It then adds a
 * comment only when the description differs from the subject of the first existing comment for
 * that guid. Unless the save fails, it returns success with the same request object and
 * DefaultPKValue.
 */
namespace Galmelio.Transact.Orders.ActionProviders
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Threading.Tasks;
    using Unibase.Dependency;
    using Unibase.Platform.Comments.Managers;
    using Unibase.Platform.Comments.Requests;
    using Unibase.Platform.Data;
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Platform.Keys;

    /// <summary>
    /// OrderdescriptionPost provider class
    /// </summary>
    public class OrderdescriptionPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <inheritdoc />
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Orders.OrderDescriptionPostActionProvider";
            }
        }

        /// <inheritdoc />
        public string FormActionName
        {
            get
            {
                return "OrderDescription";
            }
        }

        /// <inheritdoc />
        public string Description
        {
            get
            {
                return "OrderDescription ActionProvider";
            }
        }
        /// <inheritdoc />
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.OrderDescription;
            }
        }

        /// <inheritdoc />
        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <inheritdoc />
        public List<UniqueKey> AppliedApps => new List<UniqueKey>();



        /// <inheritdoc />
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;

            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            ICommentManager _commentManager = DependencyConfig.Resolve<ICommentManager>();

            IDictionary<string, dynamic> dictObj = obj;
            // The expando must hold the "DocParameters" and "RequestObj" keys, because the
            // dictionary indexer throws when a key is missing.
            List<DocParameter> docParameters = dictObj["DocParameters"];

            // Find returns null when no parameter has this doc type, and the guard below then
            // leaves refGuid unset from it.
            DocParameter orderDocParams = docParameters.Find(x => x.DocType == "galmeliotransact_orders");
            ExpandoObject req = dictObj["RequestObj"];
            IDictionary<string, dynamic> req1 = req;
            string Description = "";
            string refGuid = "";
            long refId = 0;
            // The identity's user id is parsed to a long, so a non-numeric id throws a
            // FormatException.
            long fromUserid = Convert.ToInt64(request.Identity.UserId);

            if (req1.ContainsKey("description"))
            {
                Description = Convert.ToString(req1["description"].ToString());
            }
            // A missing or empty description skips all comment work, yet the method still returns
            // success.
            if (!string.IsNullOrEmpty(Description))
            {
                if (orderDocParams != null)
                {
                    refGuid = Convert.ToString(orderDocParams.Parameters["versionguid"]);
                }
                if (req1.ContainsKey("orderid"))
                {
                    // If "orderid" is absent, refId stays 0.
                    refId = Convert.ToInt64(req1["orderid"].ToString());
                }


                SelectResponse<List<Unibase.Platform.Comments.Infos.Comment>> commentsInfo = await _commentManager.GetCommentsAsync(srequest, refGuid);
                string CommentSubject = "";
                // Only the first comment in the returned list is compared. If its subject is
                // "Ready" and the description is "Ready", nothing is saved, while "Ready soon"
                // adds a new comment.
                if (commentsInfo.Result != null && commentsInfo.Result.Count > 0)
                {
                    CommentSubject = commentsInfo.Result[0].CommentSubject;
                }
                if (CommentSubject != Description)
                {
                    // The comment is built from the request values, with ParentId 0,
                    // IsSystemGenerated false and CommentTypeId 1 set as fixed values.
                    Comment comment_Req = new()
                    {
                        CommentSubject = Description,
                        ParentId = 0,
                        FromUserId = fromUserid,
                        RefId = refId,
                        RefGuId = refGuid,
                        IsSystemGenerated = false,
                        CommentTypeId = 1
                    };

                    ActionResponse<Unibase.Platform.Comments.Infos.Comment> result = await _commentManager.SaveCommentAsync(request, comment_Req);

                    // A failed save returns an error with code "1" and the manager's message, and
                    // no form response is built.
                    if (result.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", result.Message);
                    }
                }

            }


            // The response returns the incoming request dictionary unchanged as Obj, with
            // DefaultPKValue as the key value.
            FormActionResponse formAction_res = new();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Success", formAction_res);
        }

    }
}
