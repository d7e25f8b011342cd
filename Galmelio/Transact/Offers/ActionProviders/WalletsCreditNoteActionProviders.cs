/*
 * Applies new wallet values to the wallets of one offer and contact, raises a credit or debit note
 * for each eligible wallet, then rewrites the offer's orders as free-of-cost orders. ExecuteAsync
 * reads its inputs from a nested "RequestObj" object, then loads the offer, its offer group, the
 * matching wallets and the invoices. The offer's VersionGuid is the key that links the wallets,
 * invoices and orders. Wallets are processed first and orders second. The first failed invoice or
 * order save ends the run with error code "417", and nothing after that point runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Wallets.Managers;
using Galmelio.Transact.Wallets.Requests;
using Unibase.Dependency;
using Unibase.Platform.Helpers;
using Galmelio.Transact.Invoices.Managers;

namespace Galmelio.Transact.Offers.ActionProviders
{
    /// <summary>
    /// The properties are fixed metadata. UniqueId and AppliedApps both resolve to
    /// Actions.WalletsCreditNote, and AppliedApps builds a new list on every read.
    /// </summary>
    class WalletsCreditNoteActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Offers.WalletsCreditNoteActionProviders";
            }
        }

        public string FormActionName
        {
            get
            {
                return "WalletsCreditNote";
            }
        }

        public string Description
        {
            get
            {
                return "WalletsCreditNote ActionProviders";
            }
        }

        public UniqueKey UniqueId
        {
            get
            {
                return Actions.WalletsCreditNote;
            }
        }
        public Int32 ActionType
        {
            get
            {
                return 2;
            }
        }
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey> { Actions.WalletsCreditNote };
            }
        }

        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            dynamic IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;

            // Gives a key-based view of the ExpandoObject so that named members can be read by
            // string.
            IDictionary<string, dynamic> dictObj = obj;

            SelectRequest srequest = SelectRequest.FromRequest(request);

            IOfferManager _offerManager = DependencyConfig.Resolve<IOfferManager>();
            IOrderManager _orderManager = DependencyConfig.Resolve<IOrderManager>();
            IWalletManager _walletManager = DependencyConfig.Resolve<IWalletManager>();
            IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            // The action's real inputs sit one level down, under the "RequestObj" key. If that key
            // is missing, the ExpandoObject indexer throws KeyNotFoundException.
            ExpandoObject obj1 = dictObj["RequestObj"];

            IDictionary<string, dynamic> req1 = obj1;
            // Each value is converted to a string and then parsed, so a JSON number or a numeric
            // string both work. For example, "250.50" becomes 250.50m. A missing key throws
            // KeyNotFoundException, a null value throws NullReferenceException, and non-numeric
            // text throws FormatException.
            long offerId = Convert.ToInt64(req1["offerid"].ToString());
            long contactid = Convert.ToInt64(req1["contactid"].ToString());
            decimal walletvalue = Convert.ToDecimal(req1["walletvalue"].ToString());
            decimal walletassesibleamount = Convert.ToDecimal(req1["walletassesibleamount"].ToString());
            string systemnotes = req1["description"].ToString();

            // The offer's OfferGroupId selects the group whose IncentiveTypeId later decides the
            // note type. Its VersionGuid is used for the wallet, invoice and order lookups below.
            SelectResponse<Offer> offerinfo = await _offerManager.GetOffersAsync(srequest, offerId);
            SelectResponse<OfferGroup> offergroupinfo = await _offerManager.GetOfferGroupAsync(srequest, offerinfo.Result.OfferGroupId);
            SelectResponse<List<Wallets.Infos.Wallet>> walletList = await _walletManager.GetWalletsByRefguidAndContactIdAsync(srequest, offerinfo.Result.VersionGuid, contactid);
            // Invoices are matched by the VersionGuid in string form. The wallet lookup above
            // passes the Guid itself.
            SelectResponse<List<Invoices.Infos.Invoice>> invList = await _invoiceManager.GetInvoicesByRefIdAsync(srequest, offerinfo.Result.VersionGuid.ToString());
            // Starts as an empty response, so the Status checks below have a value to read when
            // the incentive type is neither 1 nor 3 and no note is created.
            ActionResponse<Invoices.Infos.Invoice> subResult = new ActionResponse<Invoices.Infos.Invoice>();
            foreach (Wallets.Infos.Wallet wallet in walletList.Result)
            {
                // Only wallets with WalletStatusId 1 or 2 get new values and a note. Wallets with
                // any other status are left untouched.
                if (wallet.WalletStatusId == 1 || wallet.WalletStatusId == 2)
                {
                    // Takes the first invoice whose OrganizationId or OrgContactId equals the
                    // wallet's contact. When no invoice matches, 0 is passed as the invoice id.
                    Invoices.Infos.Invoice invInfo = invList.Result.Where(inv => inv.OrganizationId == wallet.ContactId || inv.OrgContactId == wallet.ContactId).FirstOrDefault();
                    // Every eligible wallet receives the same three request values, so two
                    // qualifying wallets for one contact end up with identical amounts and notes.
                    wallet.WalletValue = walletvalue;
                    wallet.WalletAssesibleAmount = walletassesibleamount;
                    wallet.SystemNotes = systemnotes;

                    // IncentiveTypeId 1 produces a credit note for the wallet.
                    if (offergroupinfo.Result.IncentiveTypeId == 1)
                        subResult = await _offerManager.CreateInvoiceAsync(request, offergroupinfo.Result, offerinfo.Result, wallet, invInfo == null ? 0 : invInfo.InvoiceId, (Int64)InvoiceType.CreditNote);
                    // Checked after each call, so a failure on a later wallet returns at once.
                    // Earlier wallets and their notes have already been submitted by then.
                    if (subResult.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", subResult.Message.ToString());
                    }
                    // IncentiveTypeId 3 produces a debit note instead. The two types exclude each
                    // other, so each wallet gets at most one note.
                    if (offergroupinfo.Result.IncentiveTypeId == 3)
                        subResult = await _offerManager.CreateInvoiceAsync(request, offergroupinfo.Result, offerinfo.Result, wallet, invInfo == null ? 0 : invInfo.InvoiceId, (Int64)InvoiceType.DebitNote);
                    if (subResult.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", subResult.Message.ToString());
                    }
                }
            }

            // Orders are found by the offer's VersionGuid. A null result skips the whole order
            // rewrite.
            SelectResponse<List<Orders.Infos.Order>> FoCOrders = await _orderManager.GetOrdersAsync(srequest, offerinfo.Result.VersionGuid);
            if (FoCOrders.Result != null)
            {
                foreach (var order in FoCOrders.Result)
                {
                    // A fresh list per order, so items from one order never carry over into the
                    // next.
                    List<OrderItem> orderItems = new List<OrderItem>();
                    SelectResponse<List<Orders.Infos.OrderItem>> ordItems = await _orderManager._GetOrderItemsAsync(srequest, order.OrderId);
                    foreach (var oi in ordItems.Result)
                    {
                        // Each copy keeps the item identity, quantity, packs, pieces and discount
                        // figures. It zeroes the unit price, tax, totals and price list, and marks
                        // the line as free of cost. The line description is taken from the order,
                        // not from the source item.
                        OrderItem orderItem = new OrderItem();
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
                        orderItems.Add(orderItem);
                    }
                    // Copies the fetched order field by field into a save request that carries the
                    // existing OrderId. Three fields differ from the source: SeriesId comes from
                    // the offer's OrderSeriesId, DecidedDate is set to the order date, and
                    // OrderStatus is forced to FreeOfCostIssued. The items are replaced by the
                    // zero-priced copies.
                    Orders.Requests.Order odr = new Orders.Requests.Order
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
                        OrderStatus = Orders.Enums.OrderStatus.FreeOfCostIssued,
                        OrderItems = orderItems,
                        OrganizationId = order.OrganizationId,
                        CompanyId = order.CompanyId,
                        OrderTypeId = order.OrderTypeId,
                        StageId = order.StageId,
                    };
                    // A failed save returns immediately with the save message. Orders already
                    // saved earlier in the loop are not revisited.
                    ActionResponse<Orders.Infos.Order> result2 = await _orderManager.SaveOrderAsync(request, odr);
                    if (result2.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", result2.Message.ToString());
                    }
                }
            }
            FormActionResponse returnresponse = new FormActionResponse();

            // The caller gets back its own outer request object unchanged, together with the
            // default primary key value supplied by the provider object.
            returnresponse.Obj = dictObj as ExpandoObject;
            returnresponse.PkValue = defaultPKValue;
            
            // Reached only when every note creation and order save either succeeded or was
            // skipped.
            return ActionResponse<FormActionResponse>.CreateSuccessResponse(Convert.ToString("Sucess"), returnresponse);
        }
    }
}
