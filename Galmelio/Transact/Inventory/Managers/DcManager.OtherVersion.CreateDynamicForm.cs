/*
 * Turns one Dc into a draft sales or purchase invoice and saves it through a dynamic form. It
 * loads the Dc, chooses the form and invoice type from its DcTypeId, then walks the Dc items,
 * resolving a tax group, ledger and unit price for each one and adding up delivered totals. Next
 * it resolves a payment term item and an invoice series, fills a dynamic payload of lower-case
 * keys, and hands that payload to the form manager. Each lookup that returns nothing ends the
 * method with an error response, and nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Core;
using Unibase.Dependency;
using System.ComponentModel.DataAnnotations;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.PriceLists.Managers;
using System.Dynamic;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using System.Web;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.Apps.Infos;
using Galmelio.Transact.Inventory.Infos;
using Unibase.Platform.Data.Helpers;
using Unibase.Platform.Forms.Infos;

namespace Galmelio.Transact.Inventory.Managers
{
    internal partial class DcManager : BaseManager_Ext, IDcManager
    {
        #region ExportData
        /// <summary>
        /// Builds a draft sales or purchase invoice from the given DcId and saves it through the
        /// invoice entry form. The first setup lookup that fails ends the method with a message and
        /// nothing is saved, as does a Dc or form that is not found.
        /// </summary>
        public async Task<ActionResponse<Dc>> CreateDynamicForm(ActionRequest request, long DcId)
        {
            // The managers are resolved from DependencyConfig on every call rather than held as
            // fields.
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var priceListManager = DependencyConfig.Resolve<IPriceListManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            var ruleManager = DependencyConfig.Resolve<IRuleManager>();
            var paymentTermManager = DependencyConfig.Resolve<IPaymentTermManager>();
            var installAppManager = DependencyConfig.Resolve<IAppManager>();
            var serviesManager = DependencyConfig.Resolve<ISeriesManager>();
            var taxmanager = DependencyConfig.Resolve<ITaxManager>();
            #region initilization

            // All lookups use this request built from the incoming one; only the final form save
            // uses the original request.
            var dcRequest = SelectRequest.FromRequest(request);
            // The order stays an empty response when the Dc has no OrderId, so later code tests
            // order.Result before reading it.
            SelectResponse<Order> order = new SelectResponse<Order>();
            List<InvoiceItem> invoiceitemRequest = new List<InvoiceItem>();
            List<InvoiceCharge> invoiceChargeRequest = new List<InvoiceCharge>();
            List<InvoiceTaxAlloc> invoiceTaxRequest = new List<InvoiceTaxAlloc>();
            List<JournalAlloc> journalRequest = new List<JournalAlloc>();

            // invoiceRequest becomes the nested invoiceitem entry of the payload.
            // journalTypeRequest is used only to look up the journal type id.
            Invoice invoiceRequest = new Invoice();
            Invoice journalTypeRequest = new Invoice();

            // Running totals for the whole Dc: templesssubtotal holds delivered row totals,
            // activeitemtaxtotal holds delivered tax, and roundoffamount holds discount.
            // assessableAmount is derived from them after the item loop.
            decimal assessableAmount = default;
            decimal templesssubtotal = default;
            decimal activeitemtaxtotal = default;
            decimal roundoffamount = default;
            long paymentTermItemId = default;
            // Each property set on this ExpandoObject becomes a field of the data passed to
            // SaveDynFormAsync.
            dynamic exceptioninvoice = new ExpandoObject();
            #endregion
            #region Api Calls

            // A null Result here skips every step below and returns "Dc Not Found".
            var item = await GetDcAsync(dcRequest, DcId);

            #endregion
            if (item.Result != null)
            {

                #region Form Query
                string Actionname = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm";

                // Sales_Receipt and Delivery_Note Dcs use the purchase-side form. Every other Dc
                // type keeps the sales invoice form.
                if (item.Result.DcTypeId == (long)DcType.Sales_Receipt || item.Result.DcTypeId == (long)DcType.Delivery_Note)
                {
                    Actionname = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice_CreateSalesInvoice";
                }

                // A form not found under the chosen action name ends the method with "Invoice Form
                // Not Found".
                var adjustmentform = await formManager.GetFormAsync(dcRequest, Actionname);

                #endregion 
                if (adjustmentform.Result != null)
                {


                    #region (Get Order)

                    if (item.Result.OrderId != 0)
                    {
                        order = await orderManager.GetOrderAsync(dcRequest, item.Result.OrderId);
                    }
                    #endregion

                    #region (Get Invoice ,IO, IC, IA)


                    // An invoice already linked to this Dc supplies the InvoiceId for the payload.
                    // Without one, the id is 0.
                    var invoice = await invoiceManager.GetInvoiceByDcAsync(dcRequest, item.Result.DcId);
                    #region (Defining invoice Type and Apply Type)

                    InvoiceType InvoiceType = InvoiceType.Sales_Invoice;
                    InvoiceApplyType InvoiceApplyType = InvoiceApplyType.Sales;
                    long shipFromAdressId = item.Result.ShipFromAddressId;
                    long shipToAdressId = item.Result.ShipToAddressId;

                    // For Sales_Receipt and Delivery_Note the invoice becomes a purchase, and the
                    // ship-from and ship-to ids are swapped. The swapped pair feeds the tax group
                    // lookups, the series settings lookup and branchid.
                    if (item.Result.DcTypeId == (long)DcType.Sales_Receipt || item.Result.DcTypeId == (long)DcType.Delivery_Note)
                    {
                        InvoiceType = InvoiceType.Purchase_Invoice;
                        InvoiceApplyType = InvoiceApplyType.Purchase;
                        shipFromAdressId = item.Result.ShipToAddressId;
                        shipToAdressId = item.Result.ShipFromAddressId;
                    }

                    #endregion
                    #region invoice Request
                    // The journal type id comes from the Amount mode and the invoice type. It is
                    // needed by the tax account lookup for order items that carry their own tax
                    // group.
                    journalTypeRequest.InvoiceModeId = Convert.ToInt32(InvoiceMode.Amount);
                    journalTypeRequest.InvoiceTypeId = Convert.ToInt32(InvoiceType);
                    int journaltypeid = await invoiceManager.GetJournalTypeIdAsync(dcRequest, journalTypeRequest);
                    #endregion

                    #region : Address and Locale


                    // Both before and after this check, shipfromaddresslocale holds the Dc's
                    // ShipToAddressId and shiptoaddresslocale its ShipFromAddressId. The bill and
                    // ship addresses in the payload therefore follow the Dc unswapped for every
                    // type.
                    var shipfromaddresslocale = item.Result.ShipToAddressId;
                    var shiptoaddresslocale = item.Result.ShipFromAddressId;
                    if (item.Result.DcTypeId == (long)DcType.Delivery_Note || item.Result.DcTypeId == (long)DcType.Sales_Receipt)
                    {
                        shipfromaddresslocale = item.Result.ShipToAddressId;
                        shiptoaddresslocale = item.Result.ShipFromAddressId;
                    }
                    #endregion

                    #region 
                    // When no items come back, the invoice is saved with an empty item list and
                    // zero totals.
                    var adjustmentitems = await GetDcItemsbydcIdAsync(dcRequest, DcId);
                    if (adjustmentitems.Result != null)
                    {
                        foreach (var dc in adjustmentitems.Result)
                        {
                            // Lines with zero quantity add nothing to the totals and produce no
                            // invoice item. Negative quantities are not skipped.
                            if (dc.Quantity == (decimal)0)
                            {
                                continue;
                            }
                            // ledgerId, taxgroupid and unitprice start at zero for each line and
                            // are filled by whichever branch runs below.
                            var currItem = new SelectResponse<OrderItem>();
                            long ledgerId = 0;
                            long taxgroupid = 0;
                            decimal unitprice = default;
                            #region Order Item Get Ledger Account
                            // Only lines linked to an order item fetch it. Lines with an order
                            // item result take tax, price and discount from that order item; other
                            // lines go to the adjustment branch.
                            if (dc.OrderItemId != 0)
                            {
                                currItem = await orderManager.GetOrderItemAsync(dcRequest, dc.OrderItemId);
                            }
                            if (currItem.Result != null)
                            {
                                #region taxaccountsetting
                                // An order item with its own TaxGroupId takes its ledger from the
                                // tax account rule for the Dc's LobId, that tax group and the
                                // journal type. A missing rule and a rule with LedgerId 0 both end
                                // the method with the same message.
                                if (currItem.Result.TaxGroupId != 0)
                                {
                                    taxgroupid = currItem.Result.TaxGroupId;
                                    var taxaccount = await ruleManager.GetTaxAccountAsync(dcRequest, item.Result.LobId, currItem.Result.TaxGroupId, journaltypeid);
                                    if (taxaccount.Result == null)
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                                    }
                                    if (taxaccount.Result.LedgerId == 0)
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                                    }
                                    ledgerId = taxaccount.Result.LedgerId;
                                }
                                #endregion
                                #region tax group ledger
                                else
                                {


                                    // Without a tax group on the order item, the group is found
                                    // from the apply type, the item and the possibly swapped
                                    // addresses. The ledger then comes from that group for the
                                    // invoice type in Amount mode.
                                    var taggroup = await taxmanager.GetTaxGroupAsync(dcRequest, InvoiceApplyType, dc.ItemId, shipFromAdressId, shipToAdressId);
                                    if (taggroup.Result != null)
                                    {
                                        taxgroupid = taggroup.Result.TaxGroupId;
                                        var valu = await invoiceManager.GetLedgerByTaxGroupAsync(dcRequest, InvoiceType, InvoiceMode.Amount, item.Result.LobId, taggroup.Result.TaxGroupId);
                                        if (valu.Result != null)
                                        {
                                            ledgerId = valu.Result.LedgerId;
                                        }
                                        else
                                        {
                                            return ActionResponse<Dc>.CreateErrorResponse("1", "Please Configure Ledger.");
                                        }
                                    }
                                    else
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "Please Configure taxgroup.");
                                    }
                                }
                                #endregion
                                // The running totals take the delivered dc.Quantity's share of the
                                // order item's RowTotal and TaxTotal. A partially delivered order
                                // line therefore adds only its delivered amounts.
                                decimal deliveredRatio = currItem.Result.Quantity == 0 ? 1 : dc.Quantity / currItem.Result.Quantity;
                                // For example, an order item of quantity 10 with RowTotal 500,
                                // delivered 4, adds 500 × 0.4 = 200. An order item quantity of 0
                                // uses a ratio of 1, which adds the full RowTotal.
                                templesssubtotal = templesssubtotal + (currItem.Result.RowTotal * deliveredRatio);
                                activeitemtaxtotal = activeitemtaxtotal + (currItem.Result.TaxTotal * deliveredRatio);
                                // This accumulates the discount on the order line: the percentage
                                // share of delivered quantity times price, plus the per-unit discount
                                // value times delivered quantity. For example, qty 10 at 50 with 5% and 2 per unit
                                // gives 25 + 20 = 45. It is subtracted from the subtotal to give
                                // the assessable amount.
                                roundoffamount = roundoffamount + (((dc.Quantity * currItem.Result.UnitPrice) * (currItem.Result.DiscountPercent / 100)) + (currItem.Result.DiscountValue * dc.Quantity));
                                // The order item's unit price is copied unchanged, so the invoice
                                // line is priced like the order even on partial delivery.
                                unitprice = currItem.Result.UnitPrice;

                            }
                            else //adjustment
                            {
                                // Adjustment lines resolve their tax group and ledger the same way
                                // as order items without a tax group. They add nothing to the
                                // running totals.
                                var taggroup = await taxmanager.GetTaxGroupAsync(dcRequest, InvoiceApplyType, dc.ItemId, shipFromAdressId, shipToAdressId);
                                if (taggroup.Result != null)
                                {
                                    taxgroupid = taggroup.Result.TaxGroupId;
                                    var valu = await invoiceManager.GetLedgerByTaxGroupAsync(dcRequest, InvoiceType, InvoiceMode.Amount, item.Result.LobId, taggroup.Result.TaxGroupId);
                                    if (valu.Result != null)
                                    {
                                        ledgerId = valu.Result.LedgerId;
                                    }
                                    else
                                    {
                                        return ActionResponse<Dc>.CreateErrorResponse("1", "Please Configure Ledger Posting Rule for Account.");
                                    }
                                }
                                else
                                {
                                    return ActionResponse<Dc>.CreateErrorResponse("1", "Please Configure taxgroup.");
                                }
                                // With an MrpId, the default price list price is tried first,
                                // falling back to the latest price for the item, MRP and LobId
                                // when it is 0. Without an MrpId, only the latest price is used.
                                // If neither yields a price, unitprice stays 0.
                                if (dc.MrpId != 0)
                                {
                                    unitprice = await priceListManager.GetDefaultPriceAsync(dcRequest, dc.ItemId, dc.MrpId, 0L);
                                    if (unitprice == (decimal)0)
                                    {
                                        var pricevalue = await priceListManager.GetLatestPriceValueAsync(dcRequest, dc.ItemId, dc.MrpId, item.Result.LobId);

                                        if (pricevalue.Result != null) unitprice = pricevalue.Result.ListPrice;
                                    }
                                }
                                else
                                {
                                    var pricevalue = await priceListManager.GetLatestPriceValueAsync(dcRequest, dc.ItemId, dc.MrpId, item.Result.LobId);

                                    if (pricevalue.Result != null) unitprice = pricevalue.Result.ListPrice;
                                }
                            }

                            #endregion
                            #region Invoice Item Request 
                            // An invoice item already linked to this DcItemId lends its
                            // InvoiceItemId, so the saved line keeps that id. Otherwise the id is
                            // 0.
                            var invoiceItem = await invoiceManager.GetInvoiceItemByDcItemAsync(dcRequest, dc.DcItemId);
                            var invoiceItemRequest = new InvoiceItem
                            {
                                InvoiceItemId = invoiceItem.Result == null ? 0 : invoiceItem.Result.InvoiceItemId,
                                OrderItemId = dc.OrderItemId,
                                ItemId = dc.ItemId,
                                Packs = Convert.ToInt32(dc.Packs),
                                TaxGroupId = taxgroupid,
                                UnitPrice = unitprice,
                                DiscountAmount = Convert.ToDecimal(currItem.Result == null ? 0 : currItem.Result.DiscountValue),
                                DiscountGroupId = currItem.Result == null ? 0 : currItem.Result.DiscountGroupId,
                                DiscountPercent = currItem.Result == null ? 0 : currItem.Result.DiscountPercent,
                                AccountId = ledgerId,
                                TotalAmount = (decimal)0,
                                Quantity = dc.Quantity,
                                ExciseAmount = (decimal)0,
                                RefNo = item.Result.RefNo,
                                MrpId = dc.MrpId,
                                DcItemId = dc.DcItemId,
                                BatchId = dc.BatchId,
                                IsFoc = false,
                                OfferItemId = (long)0


                            };
                            invoiceitemRequest.Add(invoiceItemRequest);
                            #endregion
                        #endregion
                        }
                    }
                    #endregion

                    #region total? 
                    // For example, a subtotal of 1000 with a discount total of 45 gives an
                    // assessable amount of 955.
                    assessableAmount = templesssubtotal - roundoffamount;


                    #region get PaymentTermItemId

                    // The payment term comes from the order when there is one. Without an order, a
                    // non-Delivery_Note Dc must have an organization payment term for its LobId. A
                    // Delivery_Note without an order keeps 0 and skips the item lookup.
                    long paymentTermId = 0;
                    if (order.Result != null)
                    {
                        // For tax-inclusive orders, the whole order's TaxAmount is subtracted, not
                        // a delivered share. With a TaxAmount of 100, the 955 above becomes 855.
                        if (order.Result.IsTaxInclusive)
                            assessableAmount -= order.Result.TaxAmount;

                        paymentTermId = order.Result.PaymentTermId;
                    }
                    else
                    {
                        if (item.Result.DcTypeId != (long)DcType.Delivery_Note)
                        {
                            var paymentTerm = await paymentTermManager.GetPaymentTermByOrgAsync(dcRequest, item.Result.OrganizationId, item.Result.LobId);
                            if (paymentTerm.Result == null)
                            {
                                return ActionResponse<Dc>.CreateErrorResponse("1", "Please Configure Payment Term");
                            }
                            paymentTermId = paymentTerm.Result.PaymentTermId;

                        }
                    }
                    if (paymentTermId != 0)
                    {
                        // The first payment term item is taken. A term with no items ends the
                        // method with an empty error code, unlike the "1" used elsewhere.
                        var paymentTermItems = await paymentTermManager.GetPaymentTermItemsAsync(dcRequest, paymentTermId);
                        if (paymentTermItems.Result != null && paymentTermItems.Result.Count > 0)
                        {
                            if (paymentTermItems.Result.Count > 0) paymentTermItemId = paymentTermItems.Result[0].PaymentTermItemId;
                        }
                        else
                        {
                            return ActionResponse<Dc>.CreateErrorResponse("", "Configure the payment term items.");
                        }
                    }


                    #endregion

                    #region get seriesId
                    // The installed app is looked up by the sales or purchase app name. Its
                    // InstalledAppId is the key for the series settings, which are read for the
                    // LobId and the possibly swapped ship-from address.
                    string actionName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    if (InvoiceType == InvoiceType.Purchase_Invoice)
                        actionName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";

                    // Despite its name, installAppId ends up holding a SeriesId. It stays 0 when
                    // the app or the settings result is missing, which leads to "Series Not Found"
                    // below.
                    long installAppId = 0;

                    var installApp = await installAppManager.GetInstalledAppAsync(dcRequest, actionName);

                    if (installApp.Result != null)
                    {
                        long dataServiceId = installApp.Result.InstalledAppId;
                        var series = await ruleManager.GetSeriesSettingsAsync(dcRequest, item.Result.LobId, shipFromAdressId, dataServiceId);

                        if (series.Result != null)
                        {
                            // The first series setting wins. An empty settings list falls back to
                            // the active series for the app, and a missing active series ends the
                            // method.
                            if (series.Result.Count != 0)
                            {
                                installAppId = series.Result[0].SeriesId;
                                exceptioninvoice.seriesid = installAppId;
                            }
                            else
                            {
                                var activeseries = await serviesManager.GetActiveSeriesAsync(dcRequest, dataServiceId);
                                if (activeseries.Result != null)
                                {
                                    installAppId = activeseries.Result.SeriesId;
                                    exceptioninvoice.seriesid = installAppId;
                                }
                                else
                                {
                                    return ActionResponse<Dc>.CreateErrorResponse("1", "Series Not Found");
                                }
                            }
                        }
                    }
                    if (installAppId == (long)0)
                    {
                        return ActionResponse<Dc>.CreateErrorResponse("1", "Series Not Found");
                    }
                    #endregion
                    #region invoice ObjectProperties
                    // TotalAmount is the sum of delivered order item row totals. It includes no adjustment
                    // lines.
                    invoiceRequest.TotalAmount = templesssubtotal;
                    // The charge, tax adjustment and journal allocation lists are never filled in
                    // this method, so they are sent empty.
                    invoiceRequest.InvoiceItems = invoiceitemRequest;
                    invoiceRequest.InvoiceCharges = invoiceChargeRequest;
                    invoiceRequest.AutoAdjustment = false;
                    invoiceRequest.AutoDc = false;
                    invoiceRequest.InvItemTaxAdjustments = invoiceTaxRequest;
                    invoiceRequest.JournalAlloc = journalRequest;
                    invoiceRequest.AdjustmentAccountId = (long)0;
                    invoiceRequest.InvoiceId = invoice.Result == null ? 0 : invoice.Result.InvoiceId;
                    invoiceRequest.RefInvoiceId = (long)0;
                    invoiceRequest.OrgContactId = (long)0;

                    // The payload repeats the invoice id, series and addresses at top level,
                    // alongside the nested invoiceRequest.
                    exceptioninvoice.invoiceid = invoice.Result == null ? 0 : invoice.Result.InvoiceId;
                    exceptioninvoice.tempjournalno = 0;
                    exceptioninvoice.invoicetypeid = (int)InvoiceType;
                    // branchid takes the possibly swapped ship-from address, so a purchase invoice
                    // uses the Dc's ship-to address here.
                    exceptioninvoice.branchid = shipFromAdressId;
                    exceptioninvoice.orderid = item.Result.OrderId;
                    exceptioninvoice.refinvoiceid = 0;
                    exceptioninvoice.journalid = 0;
                    exceptioninvoice.adjustment = 0;
                    exceptioninvoice.adjustment = 0;
                    exceptioninvoice.adjustment = 0;
                    exceptioninvoice.adjustment = 0;
                    // taxamount is the delivered share of order item tax totals. Adjustment lines
                    // contribute none.
                    exceptioninvoice.taxamount = activeitemtaxtotal;
                    exceptioninvoice.assessableamount = assessableAmount;
                    exceptioninvoice.assessableadjustment = 0;
                    exceptioninvoice.consumedwallet = 0;
                    exceptioninvoice.isseperateexcise = false;
                    exceptioninvoice.includeincampaign = false;
                    exceptioninvoice.autodc = false;
                    exceptioninvoice.adjustmentaccountid = 0;
                    exceptioninvoice.autoadjustment = false;
                    exceptioninvoice.organizationid = item.Result.OrganizationId;
                    exceptioninvoice.taxadjustment = 0;
                    exceptioninvoice.journalno = 0;
                    exceptioninvoice.hidebomitems = false;
                    exceptioninvoice.gstnoapplied = false;
                    exceptioninvoice.excisetotal = 0;
                    exceptioninvoice.aftertaxdiscount = 0;
                    exceptioninvoice.aftertaxexpense = 0;
                    exceptioninvoice.templateid = 0;
                    exceptioninvoice.expenseamount = 0;
                    exceptioninvoice.clearanceamount = 0;
                    exceptioninvoice.paidamount = 0;
                    exceptioninvoice.cformdate = 0;
                    // The date fields each read DateTime.UtcNow separately, so they can differ by
                    // a few ticks.
                    exceptioninvoice.issuedate = DateTime.UtcNow;
                    exceptioninvoice.exchangerate = 0;
                    exceptioninvoice.currencyid = 0;
                    exceptioninvoice.additionalinfo = 0;
                    exceptioninvoice.dcid = item.Result.DcId;
                    exceptioninvoice.stageid = 0;
                    exceptioninvoice.paymenttermitemid = paymentTermItemId;
                    exceptioninvoice.discountamount = 0;
                    exceptioninvoice.isobinvoice = false;
                    exceptioninvoice.isseperatediscountaccount = false;
                    exceptioninvoice.tcstaxcodeid = 0;
                    exceptioninvoice.tcstaxcodeaccountid = 0;
                    exceptioninvoice.dueamount = 0;
                    exceptioninvoice.grossamount = 0;
                    exceptioninvoice.invoice_seriesid = 0;
                    exceptioninvoice.orgcontactid = item.Result.OrgContactId;
                    exceptioninvoice.journaldate = DateTime.UtcNow;
                    exceptioninvoice.duedate = DateTime.UtcNow;
                    exceptioninvoice.refdate = DateTime.UtcNow;
                    // seriesid is set again here to the same value, which also covers the paths
                    // above that did not set it.
                    exceptioninvoice.seriesid = installAppId;
                    exceptioninvoice.refno = item.Result.RefNo;
                    // Every payload carries this fixed gstno text and blank waybill and system
                    // notes.
                    exceptioninvoice.gstno = "GSTIN not Assigned";
                    exceptioninvoice.excludefromcampaign = false;
                    exceptioninvoice.waybillno = "";
                    exceptioninvoice.systemnotes = "";
                    exceptioninvoice.billtoaddressid = shipfromaddresslocale;
                    exceptioninvoice.billfromaddressid = shiptoaddresslocale;
                    exceptioninvoice.shiptoaddressid = shipfromaddresslocale;
                    exceptioninvoice.shipfromaddressid = shiptoaddresslocale;
                    exceptioninvoice.lobid = item.Result.LobId;
                    exceptioninvoice.salespersonid = item.Result.SalesPersonId;
                    exceptioninvoice.paymenttermid = paymentTermId;
                    exceptioninvoice.paymentmethodid = 0;
                    // Without an order, istaxinclusive is false.
                    exceptioninvoice.istaxinclusive = order.Result != null && order.Result.IsTaxInclusive;
                    exceptioninvoice.invoiceitem = invoiceRequest;


                    exceptioninvoice.tcsapplied = false;
                    exceptioninvoice.tcstaxrate = 0;
                    exceptioninvoice.tcsadjustment = 0;
                    exceptioninvoice.tcsamount = 0;

                    #endregion 

                    // Saving uses the original request and the form found earlier. A save that
                    // reports an error returns code "417" with the form manager's message.
                    var result = await formManager.SaveDynFormAsync(request, adjustmentform.Result.FormId, exceptioninvoice);
                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<Dc>.CreateErrorResponse("417", result.Message.ToString());
                    }
                    #endregion
                }
                else
                {
                    return ActionResponse<Dc>.CreateErrorResponse("1", "Invoice Form Not Found");
                }
            }
            else
            {
                return ActionResponse<Dc>.CreateErrorResponse("1", "Dc Not Found");
            }
            // Success carries no Dc data, only the message.
            return ActionResponse<Dc>.CreateSuccessResponse("Invoice Saved Successfully", null);
        }
        #endregion
    }
}
