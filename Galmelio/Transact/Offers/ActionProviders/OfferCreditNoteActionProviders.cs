/*
 * For one offer, this creates credit or incentive invoices for its qualifying wallets and then
 * saves the offer's orders back as return requests whose items are zero-priced and marked as free
 * of charge. ExecuteAsync reads the offer id from the request's doc parameters and loads the offer
 * and its group. It then loads the wallets, invoices and orders that share the offer's
 * VersionGuid. Invoices are created wallet by wallet, and orders are then saved one by one. The
 * first error from either stage ends the method with a "417" response, and any invoices or orders
 * already written by then are left as they are.
 */
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Wallets.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Reminders.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    /// <summary>
    /// The form-action framework finds this provider under the Actions.OfferCreditNote key, which
    /// it uses both as UniqueId and as its only applied app.
    /// </summary>
    public class OfferCreditNoteActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Offers.OfferCreditNoteActionProviders";
        public string FormActionName => "OfferCreditNote";
        public string Description => "OfferCreditNote ActionProvider";
        public UniqueKey UniqueId => Actions.OfferCreditNote;
        public int ActionType => 2;

        /// <summary>
        /// A new list is built each time this property is read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.OfferCreditNote };

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var IdValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // The dynamic request object is viewed as a dictionary so that its "RequestObj" and
            // "DocParameters" entries can be read by key. The same object is handed back in the
            // success response.
            IDictionary<string, dynamic> dictObj = obj;
            var srequest = SelectRequest.FromRequest(request);

            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            IWalletManager _walletManager = DependencyConfig.Resolve<IWalletManager>();
            IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            IReminderManager _reminderManager = DependencyConfig.Resolve<IReminderManager>();

            IDictionary<string, object> req1 = (ExpandoObject)dictObj["RequestObj"];
            // The "DocParameters" entry is converted to a list at run time through dynamic. A
            // missing key or an entry of another type throws here.
            List<DocParameter> docParameters = dictObj["DocParameters"];

            // The offer id comes from the "galmeliotransact_offers" doc parameter; if that
            // parameter is absent, Find returns null and the next line throws.
            DocParameter offersinfo = docParameters.Find(x => x.DocType == "galmeliotransact_offers");
            // The parameter value goes through Convert.ToInt64, so a stored "42" or a boxed 42
            // both give offer id 42.
            long offerId = Convert.ToInt64(offersinfo.Parameters["offerid"]);
            // The offer's Result is used below without a null check, and its VersionGuid is the
            // key that links the wallets, invoices and orders loaded next.
            var offerinfo = await _offerManager.GetOffersAsync(srequest, offerId);
            var offergroupinfo = await _offerManager.GetOfferGroupAsync(srequest, offerinfo.Result.OfferGroupId);
            var walletList = await _walletManager.GetWalletsAsync(srequest, offerinfo.Result.VersionGuid);
            // The invoice lookup takes the VersionGuid as a string reference id, not as a Guid.
            var invList = await _invoiceManager.GetInvoicesByRefIdAsync(srequest, offerinfo.Result.VersionGuid.ToString());
              
            // subResult is shared across loop iterations. When the incentive type is neither 1 nor
            // 3, the error checks below test this initial object or the previous wallet's result,
            // not anything new.
            ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice> subResult = new ActionResponse<Galmelio.Transact.Invoices.Infos.Invoice>();
            var fao = new ActionRequest
            {
                Identity = request.Identity
            };
            var _areq = fao;
            foreach (var wallet in walletList.Result)
            {
                // Wallets with any other status are skipped entirely and get no invoice.
                if (wallet.WalletStatusId == 1 || wallet.WalletStatusId == 2)//eligible,credited
                {
                    // The first invoice whose organization or org contact matches the wallet's
                    // contact is chosen. When none matches, 0 is passed as the invoice id.
                    var invInfo = invList.Result.Where(inv => inv.OrganizationId == wallet.ContactId || inv.OrgContactId== wallet.ContactId).FirstOrDefault();                                 
                    // Incentive type 1 passes code 7 to CreateInvoiceAsync, and incentive type 3
                    // passes code 6.
                    if (offergroupinfo.Result.IncentiveTypeId == 1)
                        subResult = await _offerManager.CreateInvoiceAsync(request, offergroupinfo.Result, offerinfo.Result, wallet, invInfo == null ? 0 : invInfo.InvoiceId,7);                                       
                    if (subResult.Status == ResponseStatus.Error)
                    {
                        // The first failed invoice stops the loop. Invoices created for earlier
                        // wallets are not undone.
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", subResult.Message.ToString());
                    }
                    if (offergroupinfo.Result.IncentiveTypeId == 3)
                        subResult = await _offerManager.CreateInvoiceAsync(request, offergroupinfo.Result, offerinfo.Result, wallet, invInfo == null ? 0 : invInfo.InvoiceId, 6);                                   
                    if (subResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", subResult.Message.ToString());
                    }
                }
            }
           
            #region FOC
            //return order,create order and mark status to return
            var FoCOrders = await _orderManager.GetOrdersAsync(srequest, offerinfo.Result.VersionGuid);
            // orderItems is reset for each order inside the loop below, so this first empty list
            // is only used when there are no orders.
            var orderItems = new List<OrderItem>();
            // If the order lookup returns a null Result, the free-of-charge step is skipped and
            // the method still succeeds.
            if (FoCOrders.Result != null)
            {

                foreach (var order in FoCOrders.Result)
                {
                    // Each order's source items are loaded separately, which means one call per
                    // order.
                    var ordItems = await _orderManager._GetOrderItemsAsync(srequest, order.OrderId);
                    orderItems = new List<OrderItem>();
                    // One OrderItem is built for each source item of the order.
                    foreach (var oi in ordItems.Result)
                    {
                        var orderItem = new Galmelio.Transact.Orders.Requests.OrderItem();
                        // Only quantity, discounts, packs, pieces and the item identity are copied
                        // from the source item. Price, tax, excise and totals are set to zero, and
                        // IsFoc is set to true.
                        orderItem.OrderItemStatusId = 1;
                        orderItem.Description = order.Description;
                        orderItem.ItemId = oi.ItemId;
                        orderItem.ItemName = oi.ItemName;
                        orderItem.Quantity = oi.Quantity;
                        orderItem.UnitPrice = 0;
                        orderItem.DiscountPercent = oi.DiscountPercent;
                        orderItem.DiscountValue = oi.DiscountValue;
                        orderItem.RefNo = "";
                        orderItem.ExciseAmount = 0;
                        orderItem.RowTotal = 0;
                        orderItem.IsEstConfirmed = false;
                        orderItem.TaxGroupId = 0;
                        orderItem.TaxGroupName = "";
                        orderItem.TaxTotal = 0;
                        orderItem.IsFoc = true;
                        orderItem.ExpectedPrice = 0;
                        orderItem.DeliveryDays = 0;
                        orderItem.PriceListId = 0;
                        orderItem.Availability = 0;
                        orderItem.ExchangeDC = false;
                        orderItem.HideOnInvoice = false;
                        orderItem.Packs = oi.Packs;
                        orderItem.Pieces = oi.Pieces;
                        orderItem.DiscountGroupId = 0;
                        // orderItems is started afresh for each order, so each saved order carries
                        // only its own items.
                        orderItems.Add(orderItem);
                    }

                    // The order keeps its existing OrderId and OrderNo. SeriesId comes from the
                    // offer's OrderSeriesId, DecidedDate is taken from OrderDate, and the status
                    // is set to ReturnRequest.
                    var odr = new Order
                    {
                        OrderId = order.OrderId,
                        OrderNo = order.OrderNo,
                        SeriesId = offerinfo.Result.OrderSeriesId,
                        LobId = order.LobId,
                        RefNo = order.RefNo,

                        DecidedDate = order.OrderDate,
                        RefGuid = order.RefGuid,
                        Terms = order.Terms,

                        OrderDate = order.OrderDate,

                        DueDate = order.DueDate,
                        OrgContactId = order.OrgContactId,
                        BillingAddressId = order.BillingAddressId,
                        Notes = order.Notes,
                        ShipFromAddressId = order.ShipFromAddressId,
                        BillFromAddressId = order.BillFromAddressId,
                        SalesPersonId = order.SalesPersonId,
                        SystemNotes = order.SystemNotes,
                        BranchId = order.BranchId,
                        ShippingAddressId = order.ShippingAddressId,
                        CloseDate = order.CloseDate,
                        OrderStageId = order.OrderStageId,
                        RefDate = order.RefDate,
                        OrderMode = order.OrderMode,
                        RefId = order.RefId,
                        PriceCodeId = order.PriceCodeId,
                        InvoicedDate = order.InvoicedDate,
                        InvoicedBy = order.InvoicedBy,
                        DecidedBy = order.DecidedBy,
                        PriorityOrder = order.PriorityOrder,
                        AdvanceOrder = order.AdvanceOrder,
                        FutureOrder = order.FutureOrder,
                        Description = order.Description,
                        RefOrderId = order.RefOrderId,
                        RefOpportunityId = order.RefOpportunityId,
                        Volume = order.Volume,
                        ProposedDeliveryDate = order.ProposedDeliveryDate,
                        ExpectedDeliveryDate = order.ExpectedDeliveryDate,
                        PaymentTermId = order.PaymentTermId,
                        IsTaxInclusive = order.IsTaxInclusive,
                        CFormNoRequired = order.CFormNoRequired,
                        FutureOrderDate = order.FutureOrderDate,
                        AdvanceOrderDate = order.AdvanceOrderDate,
                        PaymentMethodId = order.PaymentMethodId,
                        ProposedDelivery = order.ProposedDelivery,
                        ProposedDeliveryType = order.ProposedDeliveryType,
                        ConsultantId = order.ConsultantId,
                        PriceListId = order.PriceListId,
                        InstalledAppId = order.InstalledAppId,
                        OrderStatus = Transact.Orders.Enums.OrderStatus.ReturnRequest,
                        OrderItems = orderItems,
                        OrganizationId = order.OrganizationId,
                        CompanyId = order.CompanyId,
                        OrderTypeId = order.OrderTypeId,
                        StageId = order.StageId
                    };
                    // A failed save stops later orders and returns an error response.
                    var result = await _orderManager.SaveOrderAsync(request, odr);
                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result.Message.ToString());
                    }
                }          
            }
                        
            #endregion

            // On success the caller gets back the same request object and the provider's default
            // primary key value. The success message is the literal "Sucess".
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }
    }
}
