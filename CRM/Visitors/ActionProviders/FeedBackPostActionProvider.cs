/*
 * Handles the "FeedBack" form action by stamping the current time on a visitor's record. Inside a
 * request transaction it takes the form's doc parameters, picks the entry for the visitors
 * document, reads its visitorid and updates that visitor's lastupdateddate. It then returns a
 * success response that carries no object and a key of 0.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Dependency;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms;
using Galmelio.CRM.Visitors.Managers;
using Unibase.Platform.Templates.Managers;
using Unibase.Platform.Templates;

namespace CRM.Visitors.ActionProviders
{
    class FeedBackPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.CRM.Visitors.ActionProviders.FeedBackPostActionProvider";

        public string FormActionName => "FeedBack";

        public string Description => "Feed Back Pos tAction Provider";

        public UniqueKey UniqueId => Galmelio.CRM.Actions.FeedBack;

        public int ActionType => 2;

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The transaction handle is disposed when this block exits, whether by the return
            // below or by an exception from any step.
            using (await request.BeginTransactionAsync())
            {
                dynamic IdValue = providerObject.IdValue;
                SelectRequest srequest = SelectRequest.FromRequest(request);
                ExpandoObject obj = providerObject.RequestObject;
                List<DocParameter> docParametersList = providerObject.DocParametersList;
                dynamic visitorparam = new Dictionary<string, object>();
                long defaultPKValue = providerObject.DefaultPKValue;
                IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
                var visitorManager = DependencyConfig.Resolve<IVisitorManager>();


                IDictionary<string, dynamic> dictObj = obj;

                ConnectionInfo connection = GetConnection(request);

                // The request object is read as a dictionary, so a missing "DocParameters" entry
                // throws rather than yielding null.
                List<DocParameter> docParameters = dictObj["DocParameters"];


                // Find returns the first match or null; with no visitors entry, the indexer on the
                // next line throws before any update runs.
                DocParameter updateinfo = docParameters.Find(y => y.DocType == "galmeliocrm_visitors");
                dynamic visitorid = ((IDictionary<string, object>)updateinfo.Parameters)["visitorid"];

                // DateTime.Now is local server time, not UTC.
                DateTime date = DateTime.Now;
                // Only lastupdateddate changes, and only on rows whose visitorid equals the
                // submitted value; with no matching row nothing is updated.
                var UpdateStage = new Update("galmeliocrm_visitors")
                       .Value("lastupdateddate", date)
                       .Where(Exp.Eq("visitorid", visitorid));
                await BaseManager._repository.ExecuteAsync(request, UpdateStage);

                DocParameter checkinfo = docParameters.Find(x => x.DocType == "galmeliocrm_visitorcheckout");



                FormActionResponse returnresponse = new FormActionResponse();
                returnresponse.Obj = null;
                // A key of 0 and a null object mean the response reports no created record.
                returnresponse.PkValue = 0L;


                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", returnresponse);
            }
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Galmelio.CRM.Actions.FeedBack };
            }
        }
    }
}
