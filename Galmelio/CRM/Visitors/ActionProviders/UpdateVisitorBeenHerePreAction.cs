/*
 * Checks a visitor's last return visit and, when allowed, updates that visitor's "been here"
 * fields from a visit template, as a pre-action run by the form. It reads VisitorId, Hostedby and
 * VisitTemplateId from the form's filter. It looks up the latest ReturnVisitor record for the
 * visitor. If that record's stage is not -1, it answers false. Otherwise it loads the template and
 * hands it to the visitor manager. Both UniqueId and AppliedApps point at
 * Actions.UpdateVisitorBeenHere, which ties the provider to that one action.
 */
using Galmelio.CRM.Visitors.Infos;
using Galmelio.CRM.Visitors.Managers;
using Galmelio.CRM.Visitors.ViewMap;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Apps;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Context;
using Unibase.Platform.Data;
using Unibase.Platform.Exceptions;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.CRM.Visitors.ActionProviders
{
    // Process the PreAction for Create Visitor
    // Update Visitor Fields on App Visit
    public class UpdateVisitorBeenHerePreAction : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.CRM.Visitors.ActionProviders.UpdateVisitorBeenHerePreAction";
            }
        }

        public string FormActionName
        {
            get
            {
                return "UpdateVisitorBeenHere";
            }
        }

        public string Description
        {
            get
            {
                return "Update Visitor Been Here" + " " + "PreAction";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.UpdateVisitorBeenHere;
            }
        }

        public int ActionType
        {
            get
            {
                return (int)FormActionProviderType.PreAction;
            }
        }

        // Overriden Method from the Interface to be called in the form
        // Always returns Response of FormActionResponse which in turn has a boolean variable CanContinue which will
        // let the form to continue with saving the form or Stop further processing of the form
        public async Task<ActionResponse<FormActionResponse>>
            ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var app = providerObject.Filter;

            // Lower-casing with the invariant culture gives the same entity name whatever the
            // server culture is. That name is later passed to UpdateVisitorBeenHere.
            string entityName = providerObject.Form.Industry.ToLowerInvariant();

            // Both keys must be present. A missing one throws Bug instead of returning a response,
            // so the form gets an exception rather than a CanContinue of false.
            if (!app.ContainsKey("VisitorId") || !app.ContainsKey("Hostedby"))
            {
                throw new Bug("Visitor and HostedBy information is missing");
            }

            var visitorId = app["VisitorId"];

            var userId = app["Hostedby"];

            // This is the only stage an earlier return visit may have for processing to go on. For
            // example, a last visit with StageId 3 gives 3 != -1, so the result is false; StageId
            // -1 lets it continue.
            long activeStage = -1;

            var servicesManager = IoCContainer.Resolve<IServicesManager>();

            var visitorsManager = IoCContainer.Resolve<IVisitorManager>();

            IDictionary<string, object> filter = new Dictionary<string, object>();

            var visitorSelectRequest = new SelectRequest();

            filter.Add("VisitorId", visitorId);

            filter.Add("VisitType", VisitType.ReturnVisitor);

            visitorSelectRequest.Model = "Visitor";

            visitorSelectRequest.Filter(filter);

            // The two filter entries select the newest Visitor row for this visitor whose
            // VisitType is ReturnVisitor.
            ActionResponse<ExpandoObject> responseO = await visitorsManager.SelectLast(visitorSelectRequest,false);

            FormActionResponse res = new FormActionResponse();

            ExpandoObject filters = new ExpandoObject();

            // When there is no earlier return visit, the stage check is skipped and the update
            // goes ahead.
            if (responseO.Entity != null)
            {
                // The unboxing cast needs StageId stored as a long; any other boxed type throws
                // InvalidCastException.
                long stage = (long)responseO.Entity.GetAttribute("StageId");

                if (stage != activeStage)
                {
                    return res.GetActionResponse(false);
                }
            }

            var templateId = app["VisitTemplateId"];

            IDictionary<string, object> ifilter = new Dictionary<string, object>();

            var request1 = new SelectRequest();

            ifilter.Add("TemplateId", templateId);

            request1.Model = "VisitTemplate";

            request1.Filter(ifilter);

            var response = await servicesManager.GetEntity(request1);

            // If no template matches, nothing is updated, but the form is still allowed to
            // continue.
            if (response.Entity != null)
            {
                ExpandoObject entity = response.Entity;

                UniqueKey iTemplateId = (UniqueKey)entity.GetAttribute("TemplateId");

                // The key passed on is the TemplateId read back from the fetched template record,
                // not the raw filter value.
                visitorsManager.UpdateVisitorBeenHere(entityName, visitorId, iTemplateId);
            }

            return res.GetActionResponse(true);
        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                // A new single-item list is built on each read.
                return new List<UniqueKey>() { Actions.UpdateVisitorBeenHere };
            }
        }
    }
}
