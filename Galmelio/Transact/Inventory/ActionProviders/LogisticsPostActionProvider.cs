/*
 * Books a shipment for a logistics record from a form action. ExecuteAsync reads the chosen
 * courier and price from the submitted form and loads the logistics row. It builds an order from
 * that row, sends it through the integration manager under the service code "pickrr_createorder",
 * and writes the returned order, courier and tracking fields back onto the same row.
 * GetLogisticsByIdAsync narrows a select request to one logistics id and returns a single row.
 */
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using System.Net;
using System.Text.Json;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using static Newtonsoft.Json.JsonConvert;

namespace Galmelio.Transact.Inventory.ActionProviders
{
    /// <summary>
    /// Registered as the form action for Actions.Logistic, which is both its UniqueId and its only
    /// applied app.
    /// </summary>
    internal class LogisticsPostActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Inventory.LogisticsPostActionProvider";
        public string FormActionName => "Logistics";
        public string Description => "Logistics Post ActionProvider";
        public UniqueKey UniqueId => Actions.Logistic;
        public int ActionType => 1;
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.Logistic };

        /// <summary>
        /// Does any work only when the form object carries a "LogisticPicker" key; without it the
        /// empty controlResult is returned unchanged.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            var docParametersList = providerObject.DocParametersList;
            var defaultPKValue = providerObject.DefaultPKValue;
            var _dbContext = DependencyConfig.Resolve<IDbContext>();
            IDictionary<string, object> dictObj = obj;
            IDcManager dcmanager = DependencyConfig.Resolve<IDcManager>();
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>();
            string data = "";
            List<LogisticPicker> Obj = new List<LogisticPicker>();
            // The key check covers only "LogisticPicker"; "logisticid" is read later without a
            // check, so the form must supply both.
            if (dictObj.ContainsKey("LogisticPicker"))
            {
                data = Convert.ToString(dictObj["LogisticPicker"].ToString());
                Obj = JsonHelper.DeserializeJson<List<LogisticPicker>>(data);
                // Only the first picker entry is used, so an empty list throws here. For
                // [{"CourierId":5,"Price":250}], courier_id becomes 5 and both the item price and
                // invoice_value become 250.
                int courierid = Obj[0].CourierId;
                decimal Price = Obj[0].Price;
                long LogisticId = Convert.ToInt64(dictObj["logisticid"].ToString());
                var srequest = SelectRequest.FromRequest(request);
                var LogisticInfo = await dcmanager.GetLogisticsByIdAsync(srequest, LogisticId); 
                // A missing logistics row ends the action with a "417" error and sends nothing.
                if (LogisticInfo.Result != null)
                {
                    ItemList preq = new ItemList();
                    preq.price = Price;
                    preq.item_name = LogisticInfo.Result.ItemName;
                    preq.quantity = LogisticInfo.Result.Quantity;
                    preq.sku = LogisticInfo.Result.SKU;
                    // Tax is fixed at zero, so the single line item carries only price, name,
                    // quantity and SKU from the row.
                    preq.item_tax_percentage = 0.00m;
                    List<ItemList> lpreq = new List<ItemList>();
                    lpreq.Add(preq);

                    // Each address is three parts joined by newlines, and to_name stacks the
                    // contact name over the contact person name the same way.
                    Requests.Logistics req = new()
                    {

                        item_name = LogisticInfo.Result.ItemName,
                        courier_id = courierid,
                        item_list = lpreq,
                        from_name = LogisticInfo.Result.CompanyName,
                        from_address = LogisticInfo.Result.FromAddressLine1 + "\n" + LogisticInfo.Result.FromAddressLine2 + "\n" + LogisticInfo.Result.FromLandMark,
                        from_phone_number = LogisticInfo.Result.FromPhoneNumber,
                        from_pincode = LogisticInfo.Result.FromPincode,
                        to_name = LogisticInfo.Result.ContactName + "\n" + LogisticInfo.Result.ContactPersonName,
                        to_phone_number = LogisticInfo.Result.ToContactNumber,
                        to_pincode = LogisticInfo.Result.ToPincode,
                        to_address = LogisticInfo.Result.ToAddressLine1 + "\n" + LogisticInfo.Result.ToAddressLine2 + "\n" + LogisticInfo.Result.ToLandMark,
                        quantity = LogisticInfo.Result.Quantity,
                        invoice_value = Price,
                        client_order_id = LogisticInfo.Result.Code,
                        item_breadth = LogisticInfo.Result.ItemWidth,
                        item_length = LogisticInfo.Result.ItemLength,
                        item_height = LogisticInfo.Result.ItemHeight,
                        item_weight = LogisticInfo.Result.ItemWeight,
                        is_reverse = false

                    };
                    ExecuteService executeService = new ExecuteService();
                    // Serializing the typed request and reading it back as an ExpandoObject gives
                    // the integration a dynamic payload whose property names match the request's
                    // field names.
                    var LogiObj = JsonSerializer.Serialize(req);
                    var expObj = JsonHelper.DeserializeJson(LogiObj, typeof(System.Dynamic.ExpandoObject)) as System.Dynamic.ExpandoObject;
                    executeService.PayLoad = expObj;
                    var test = JsonSerializer.Serialize(expObj);

                    // No extra headers are sent; any authentication must come from the service
                    // definition behind the service code.
                    var headers = new Dictionary<string, object>();
                    executeService.Headers = headers;
                    var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();


                    // Sends the payload to the integration service registered under this code,
                    // using the caller's request context.
                    var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "pickrr_createorder", executeService);
                    if (result.Status == ResponseStatus.Failure)
                    {
                        // The error code is the enum name "ExpectationFailed", not the number, and
                        // the service's message is passed through.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), result.Message);

                    }
                    else
                    {
                        // The result is parsed twice, first to a general object and then from that
                        // object's string form into an ExpandoObject, so its fields can be read by
                        // key.
                        object listObj = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(object));
                        var list = (System.Dynamic.ExpandoObject)JsonHelper.DeserializeJson(listObj.ToString(), typeof(System.Dynamic.ExpandoObject));
                        IDictionary<string, object> dictObj1 = list;

                        // Each of these five keys must be in the response; a missing one throws
                        // KeyNotFoundException before anything is saved.
                        long OrderId = Convert.ToInt64(dictObj1["order_id"]);
                        long CourierId = Convert.ToInt64(dictObj1["courier_id"]);
                        string TrackingId = dictObj1["tracking_id"].ToString();
                        string TrackURL = dictObj1["track_url"].ToString();
                        string CourierName = dictObj1["courier"].ToString();

                        // Stamps the row with the current user and UTC time next to the booking
                        // details, and stores the price that was sent as the invoice value.
                        Dictionary<string, object> _values = new Dictionary<string, object>
                    {
                        {"lastupdatedby",request.Identity.UserId},
                        {"lastupdateddate",DateTime.UtcNow},
                        {"orderid",OrderId},
                        {"courierid",CourierId},
                        {"trackingid",TrackingId.ToString()},
                        {"trackurl",TrackURL},
                        {"couriername",CourierName},
                        {"price", Price}
                    };
                        // The where clause limits the update to the row that was loaded, matched
                        // on logisticid.
                        Update _result = new Update("GalmelioTransact_logistics")
                                       .Values(_values)
                                       .Where(Exp.Eq("logisticid",LogisticId));
                        
                        // After the update the method falls through to return controlResult as it
                        // was first created.
                        var result1 = await _repository.ExecuteAsync(request, _result);


                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417" , "Logistic Info Not Found");
                }
            }
            return controlResult;
        }
        /// <summary>
        /// Adds an equality filter on LogisticId to whatever filter the request already holds and
        /// returns one matching row.
        /// </summary>
        public async Task<SelectResponse<Infos.Logistics>> GetLogisticsByIdAsync(SelectRequest request, long LogisticId)
        {
           
            var exp = request.Filter();
            // The new condition is ANDed with the existing filter, so the result must also meet
            // any earlier conditions on the request.
            exp = exp & Exp.Eq(nameof(Infos.Logistics.LogisticId), LogisticId);
            // The combined filter is written back onto the request, which changes the object the
            // caller passed in.
            request.Filter(exp);
            return await GetSingleAsync<Infos.Logistics>(request);



        }
    }
}
