/*
 * Records a visitor's checkout from a form submission, all inside one transaction. It finds the
 * visitor row for the posted unique id, rejects visitors whose type is 2, and parses the feedback
 * JSON. It then stamps the checkout date on the visitor's existing checkout record, saves comments
 * and rating onto that record, and moves the visitor to the stage named "CheckOut". When no
 * visitor row matches, nothing is written and success is still returned.
 */
using System;
using System.Collections.Generic;
using Galmelio.CRM;
using CRM.Visitors.Request;
using Unibase.Platform.Apps.Managers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Galmelio.CRM.Visitors.Managers;
using Unibase.Dependency;
using Unibase.Data.Enums;
using Unibase.Core.Helpers;
using Unibase.Data.Sorting;

namespace CRM.Visitors.ActionProviders
{
   public class UpdateCheckoutPreAction : BaseFormActionProvider, IFormActionProvider
   {
		public string ControllerClass
		{
            get
            {
                return "Galmelio.CRM.Visitors.ActionProviders.UpdateCheckoutPreAction";
            }
        }

        public string FormActionName
        {
            get
            {
                return "UpdateCheckoutPreAction";
            }
        }

        public string Description
        {
            get
            {
                return "Update Checkout PreAction";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UpdateCheckoutPreAction;
            }
        }

        public int ActionType
        {
            get
            {
                return 1;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest srequest, FormActionProviderObject providerObject)
     {
            // Every read and write below shares this transaction, and it is disposed when the
            // block exits, including on the early error return.
            using (await srequest.BeginTransactionAsync())
            {
                object id = providerObject.IdValue;
                SelectRequest request = SelectRequest.FromRequest((Unibase.Platform.Data.Request)srequest);
                var formObject = providerObject.RequestObject;

                var response = new FormActionResponse();
                var idValue = providerObject.DefaultPKValue;
                IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
                var feedbackobject = new Dictionary<string, object>();
                IDictionary<string, object> arguments = formObject;
                var connection = GetConnection(srequest);
                IDictionary<string, object> objects = arguments;
		// The form object must carry "uniqueid"; its string form is matched against the visitors'
		// code column.
		string uniqueId = Convert.ChangeType(arguments["uniqueid"].ToString(), typeof(string)).ToString();
                request.SortBy(new SortList()
                {
                    new Sort("createddate", SortOrder.Asc)
                });
                // Ordering by visitorid descending makes row 0 the visitor with the highest id for
                // this code.
                var sql = "select * from galmeliocrm_visitors where code=@code  order by visitorid desc";
                List<Parameter> parameters = new List<Parameter> { new Parameter("@code", uniqueId) };
                var isCheckout = await this.GetDataTableAsync(request, sql, parameters);
                // Rows is used dynamically, so the index lookups and the comparison with 2 are
                // resolved at run time.
                dynamic checkoutResult = isCheckout.Rows;
                if (checkoutResult.Count > 0)
                {
                    IVisitorManager _visitorManager = DependencyConfig.Resolve<IVisitorManager>();
                    var visitorid = checkoutResult[0]["visitorid"];
                    var tenantid = checkoutResult[0]["tenantid"];
                    var typeofvisitor = checkoutResult[0]["typeofvisitor"];
                    if (typeofvisitor == 2)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Please Check-In First");
                    }
                    // "feedbackrating" holds a JSON string that is deserialized into a
                    // VisitorRequest to read its Comments and Rating.
                    var feedbackJson = objects["feedbackrating"].ToString();
                    VisitorRequest userfeedback = JsonHelper.DeserializeJson<VisitorRequest>(feedbackJson);

                    string comments = userfeedback.Comments;
                    string rating = userfeedback.Rating;
                    var getCheckoutData = new Select("galmeliocrm_visitorcheckout").AllColumns().Where("visitorid", visitorid);
                    var parametersForUpdatecheckout = new List<Parameter> { new Parameter("@visitorid", visitorid) };
                    var checkoutExist = await this.GetDataTableAsync(request, getCheckoutData, parametersForUpdatecheckout);
                    // A checkout row for this visitor must already exist; on an empty result,
                    // Rows[0] throws and nothing after it runs.
                    id = Convert.ToInt64(checkoutExist.Rows[0]["visitorcheckoutid"]);
                    var stageid = checkoutExist.Rows[0]["versionguid"].ToString();
                    // These options make SaveAsync update the existing checkout row keyed by
                    // visitorcheckoutid rather than insert a new one.
                    var options = new EntityOptions
                    {
                        IsNewEntity = false,
                        IsIdentity = true,
                        PkColumn = "visitorcheckoutid",
                        Id = id,
                        TableName = "galmeliocrm_visitorcheckout"
                    };
                    // The checkout date is set on every checkout row for this visitorid,
                    // separately from the feedback save below.
                    await _repository.ExecuteAsync(srequest, new Update("galmeliocrm_visitorcheckout").Value("checkoutdate", DateTime.Now).Where(Exp.Eq("visitorId", visitorid)));
                    feedbackobject.Add("createddate", DateTime.Now);
                    feedbackobject.Add("uniqueid", uniqueId);
                    feedbackobject.Add("comments", comments);
                    // Rating arrives as text and is converted here; for example "4" becomes 4,
                    // while non-numeric text makes Convert.ToInt32 throw.
                    feedbackobject.Add("rating", Convert.ToInt32(rating));
                    // The versionguid read from the checkout row is written back with the
                    // feedback.
                    feedbackobject.Add("versionguid", stageid);
                    var result = await _repository.SaveAsync(srequest, options, feedbackobject);
                    var preVisitors = await _visitorManager.GetpreVisitorsAsync(request, uniqueId);
                    var stagename = "CheckOut";
                    // The target stage is looked up by the name "CheckOut" within the installed
                    // app recorded on the pre-visitor entry.
                    var data = await _stageManager.GetStageByStageStatusAsync(request, Convert.ToInt64(preVisitors.Result.Installedappid), stagename);
                    var stageId = Convert.ChangeType(data.Result.StageId, typeof(object));
                    // This update matches on code, so every visitor row sharing the unique id gets
                    // the new stage, not only row 0.
                    var updateInstalledApp = new Update("galmeliocrm_visitors").Value("stageid", stageId).Value("lastupdateddate", DateTime.Now).Where(Exp.Eq("code", uniqueId));
                    var updateVisitordetails = await _repository.ExecuteAsync(srequest, updateInstalledApp);
                }
                // Both branches return the same empty payload, so callers cannot tell from the
                // response whether a visitor was found.
                response.Obj = null;
                response.PkValue = 0;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", response);
            }
        }

        /// <summary>
        /// The list holds only this action's own key.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.UpdateCheckoutPreAction };
            }
        }
   }
}
