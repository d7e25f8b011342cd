/*
 * Fetches a customer's loyalty points balance from an external integration and returns it to the
 * form as a prefilled invoice row. The request must name the line of business called MOBIL and an
 * organization, whose GlobalCIN is sent to the integration service. When the service reply carries
 * a points balance, the row is built from the loyalty points item and flattened into a dynamic
 * object for the form. Otherwise the action fails with code 417.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Transact.Providers.ActionProviders
{
    internal class ITP_RetrieveLoyaltyPointsActionProvider : BaseFormActionProvider, IFormActionProvider
    {

        public string ControllerClass
        {
            get
            {
                return "Transact.Providers.ActionProviders.ITP_RetrieveLoyaltyPoints";
            }
        }


        public string FormActionName
        {
            get
            {
                return "ITP_RetrieveLoyaltyPoints";
            }
        }



        public string Description
        {
            get
            {
                return "ITP_RetrieveLoyaltyPoints";
            }
        }

        public int ActionType { get { return 1; } }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.ITP_RetrieveLoyaltyPoints;
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {


            dynamic obj = providerObject.RequestObject;
            var req1 = (IDictionary<string, object>)obj;

            // Only lobid is checked for presence. organizationid is read directly below, so the
            // request object must also carry it.
            if (!req1.ContainsKey("lobid"))
            {
                return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "LoB is Null");
            }

            var organizationid = Convert.ToInt64(req1["organizationid"].ToString());
            var lobid = Convert.ToInt64(req1["lobid"].ToString());

            // The lookup uses the fixed name MOBIL. If no such line exists, the check is skipped
            // and any lobid passes; otherwise, for example, MOBIL with id 5 and a request lobid of
            // 7 is rejected.
            string lobname = "MOBIL";
            var lobmanager = DependencyConfig.Resolve<ILobManager>();

            SelectRequest srequest = SelectRequest.FromRequest(request);
            var Lobinfo = await lobmanager.GetLobByNameAsync(srequest, lobname);
            if (Lobinfo.Result != null)
            {
                if (Lobinfo.Result.LobId != lobid)

                 return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Please Select Mobil Line Of Business");

            }

            var orgManager = DependencyConfig.Resolve<IOrganizationManager>();

            var orginfo = await orgManager.GetOrganizationAsync(srequest, organizationid);
            // A failed organization lookup passes the manager's own message back with code 417.
            if (orginfo.Status == ResponseStatus.Error || orginfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("417", orginfo.Message.ToString());

            // The integration payload holds a single gcin entry taken from the organization's
            // GlobalCIN.
            IDictionary<string, object> parameters = new ExpandoObject();
            parameters.Add("gcin", orginfo.Result.GlobalCIN);

           
            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
            ExecuteService executeService = new ExecuteService();
            executeService.PayLoad = parameters as ExpandoObject;
            // The service is chosen by its code, itp_retrieveloyaltypoints, and the call carries
            // the original action request rather than the select request.
            var resultset = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "itp_retrieveloyaltypoints", executeService);

            if (resultset.Status == ResponseStatus.Error || resultset.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("417", resultset.Message.ToString());

            var jsonresult = resultset.Result.ToString();
            // The reply is converted to text and parsed into a dictionary whose keys match
            // case-sensitively, so the service must return pointsbalance in exactly that spelling.
            IDictionary<string, object> ordersObjects = JsonHelper.DeserializeJson(jsonresult, typeof(ExpandoObject)) as IDictionary<string, object>;
            if (ordersObjects.ContainsKey("pointsbalance"))
            {
               

                var itemmanagr = DependencyConfig.Resolve<IItemManager>();

                // The loyalty points item is looked up by its SKU and supplies the row's item and
                // sales account.
                var iteminfo = await itemmanagr.GetItemBySKUAsync(srequest, "ITPLoyaltyPoints");

                if (iteminfo.Result == null) return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Item Not found");

                InvoiceRow InvoiceRowmodel = new InvoiceRow()
                {
                    ItemId = iteminfo.Result.ItemId,
                    ItemName = iteminfo.Result.ItemName,
                    AddlDisountValue = Convert.ToDecimal(ordersObjects["pointsbalance"].ToString()),
                    AddlDiscountPercent = Convert.ToDecimal(ordersObjects["redemptionPercentage"].ToString()),
                    AccountId = iteminfo.Result.SalesAccountId,
                    AccountName = iteminfo.Result.SalesAccountName
                };

                IDictionary<string, object> expando = new ExpandoObject();

                // Every public property of InvoiceRow is copied, so fields left unset on the model
                // still appear with their default values.
                foreach (var propertyInfo in typeof(InvoiceRow).GetProperties())
                {
                    var currentValue = propertyInfo.GetValue(InvoiceRowmodel);
                    expando.Add(propertyInfo.Name, currentValue);
                }

                FormActionResponse formAction_res = new FormActionResponse();
                // Unlike the adjust and save actions, this response carries the new row instead of
                // returning the request object.
                formAction_res.Obj = expando as ExpandoObject;
                formAction_res.PkValue = providerObject.DefaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);


            }
            // A reply without pointsbalance is reported as an error with the integration
            // response's message.
            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", resultset.Message.ToString());

        }

        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>()
            {
                   Actions.ITP_RetrieveLoyaltyPoints

            };

            }

        }
    }
}
