/*
 * Creates a sales or purchase invoice from an existing order and returns the stored invoice. The
 * method loads the order and picks the create form by order type. It then resolves a tax group and
 * ledger for each order item, accumulates amounts, takes the first payment term item and chooses a
 * numbering series. Finally it saves everything through the dynamic form, reads the saved invoice
 * back and writes the order link in a separate table update. Missing configuration returns an
 * error response before anything is saved: a form, order, tax account, ledger, tax group, payment
 * term items or series.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        /// <summary>
        /// CreateSalesInvoiceAsync
        /// based on order
        /// </summary>
        public async Task<ActionResponse<Infos.Invoice>> CreateSalesInvoiceAsync(ActionRequest request, Requests.Invoice obj)
        {
            // Every collaborator is resolved from DependencyConfig on each call; _invoiceManager
            // is used for the journal type and ledger lookups, and _stockManager holds the tax
            // manager and is used only for the tax group lookup.
            var _orderManager = DependencyConfig.Resolve<Orders.Managers.IOrderManager>();
            var _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var _priceListManager = DependencyConfig.Resolve<PriceLists.Managers.IPriceListManager>();
            var _formManager = DependencyConfig.Resolve<IFormManager>();
            var _ruleManager = DependencyConfig.Resolve<Automation.Managers.IRuleManager>();
            var _paymentManager = DependencyConfig.Resolve<Accounting.Managers.IPaymentTermManager>();
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var _seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
            var _stockManager = DependencyConfig.Resolve<Galmelio.Transact.Taxes.Managers.ITaxManager>();
            // All reads go through selectRequest, while the original request is kept for the form
            // save and the orderid update at the end.
            SelectRequest selectRequest = SelectRequest.FromRequest(request);
            var invoiceItems = new List<Requests.InvoiceItem>();
            var invoiceCharges = new List<Requests.InvoiceCharge>();
            var invoiceTaxAdj = new List<Requests.InvoiceTaxAlloc>();
            // The charge, tax adjustment and journal allocation lists are never filled here, so
            // the invoice is saved with them empty.
            var journalAlloc = new List<JournalAlloc>();
            var invprm = new Requests.Invoice();
            var invoicePrms = new Requests.Invoice();
            decimal totalAmount = 0;
            decimal grossAmount = 0;
            decimal expenseAmount = 0;
            // Despite its name, tatalUnitPrice sums each order item's TaxTotal and is later sent
            // as taxamount.
            decimal tatalUnitPrice = 0;
            long paymentTermItemId = 0;
            // prms is an ExpandoObject; its lowercase property names become the field values
            // passed to SaveDynFormAsync.
            dynamic prms = new ExpandoObject();
            SelectResponse<Infos.Invoice> invoiceResponse = new SelectResponse<Infos.Invoice>();

            var orderResponse = await _orderManager.GetOrderAsync(selectRequest, obj.OrderId);

            if (orderResponse.Result != null)
            {
                var appName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm";
                var apptext = "Sales Invoice";
                // Only OrderTypeId 2 selects the purchase form and label; every other order type
                // is treated as a sales order.
                if (orderResponse.Result.OrderTypeId == 2)
                {
                    appName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice_CreateSalesInvoice";
                    apptext = "Purchase Invoice";
                }
                var formResponse = await _formManager.GetFormAsync(selectRequest, appName);
                if (formResponse.Result != null)
                {
                    // invoiceId stays 0 for the whole call, so the form save creates a new invoice
                    // rather than updating one.
                    long invoiceId = 0;
                    long invoiceItemId = 0;
                    var invoiceType = InvoiceType.Sales;
                    var invoiceApplyType = InvoiceApplyType.Sales;
                    var shipFromAddress = orderResponse.Result.ShipFromAddressId;
                    var shipToAddress = orderResponse.Result.ShippingAddressId;
                    // For purchase orders the two addresses swap. shipFromAddress and
                    // shipToAddress feed the tax group lookup, the series settings lookup and
                    // branchid.
                    if (orderResponse.Result.OrderTypeId == 2)
                    {
                        invoiceType = InvoiceType.Purchase;
                        invoiceApplyType = InvoiceApplyType.Purchases;
                        shipFromAddress = orderResponse.Result.ShippingAddressId;
                        shipToAddress = orderResponse.Result.ShipFromAddressId;
                    }
                    // invprm exists only to ask for the journal type of a Production invoice of
                    // this type; that journal type is then used for the tax account lookup.
                    invprm.InvoiceModeId = Convert.ToInt32(InvoiceMode.Production);
                    invprm.InvoiceTypeId = Convert.ToInt32(invoiceType);
                    var journalTypeId = await _invoiceManager.GetJournalTypeIdAsync(selectRequest, invprm);
                    // Both branches assign the same values, so the bill and ship address fields
                    // sent below keep the order's own orientation even for purchase orders, unlike
                    // shipFromAddress and shipToAddress.
                    var addrsid = orderResponse.Result.ShippingAddressId;
                    var addr = orderResponse.Result.ShipFromAddressId;
                    if (orderResponse.Result.OrderTypeId == 2)
                    {
                        addrsid = orderResponse.Result.ShippingAddressId;
                        addr = orderResponse.Result.ShipFromAddressId;
                    }
                    var orderItems = await _orderManager.GetOrderItemsAsync(selectRequest, obj.OrderId, 0);
                    // With no order items the loop is skipped, and the invoice is still saved with
                    // an empty item list and zero totals.
                    if (orderItems.Result.Count > 0)
                    {
                        foreach (var item in orderItems.Result)
                        {
                            invoiceItemId = 0;
                            // Items with zero quantity are skipped entirely and add nothing to the
                            // totals.
                            if (item.Quantity == 0) continue;
                            var orderItemResponse = new SelectResponse<Orders.Infos.OrderItem>();
                            long ledgerId = 0;
                            long taxGroupId = 0;
                            decimal unitPrice = 0;
                            // When OrderItemId is 0 no lookup happens and orderItemResponse stays
                            // newly constructed; an item is added only when its lookup returned a
                            // result.
                            if (item.OrderItemId != 0)
                            {
                                orderItemResponse = await _orderManager.GetOrderItemAsync(selectRequest, item.OrderItemId);
                            }
                            if (orderItemResponse.Result != null)
                            {
                                // The order item's own tax group takes precedence. Its ledger
                                // comes from the rule manager's tax account for this line of
                                // business and journal type, and a missing account or a LedgerId
                                // of 0 aborts the whole invoice.
                                if (orderItemResponse.Result.TaxGroupId != 0)
                                {
                                    taxGroupId = orderItemResponse.Result.TaxGroupId;
                                    var taxAccount = await _ruleManager.GetTaxAccountAsync(selectRequest, orderResponse.Result.LobId, orderItemResponse.Result.TaxGroupId, journalTypeId);
                                    if (taxAccount.Result != null)
                                    {
                                        if (taxAccount.Result.LedgerId == 0)
                                        {
                                            return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                                        }
                                        ledgerId = taxAccount.Result.LedgerId;
                                    }
                                    else
                                    {
                                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                                    }
                                }
                                else
                                {
                                    // Without a tax group on the order item, one is derived from
                                    // the item and the two addresses. Its ledger is then looked up
                                    // by tax group in Production mode, and a missing group or
                                    // ledger aborts the call.
                                    var tgroup = await _stockManager.GetTaxGroupAsync(selectRequest, invoiceApplyType, item.ItemId, shipFromAddress, shipToAddress, false);

                                    if (tgroup.Result != null)
                                    {
                                        taxGroupId = tgroup.Result.TaxGroupId;
                                        var ledgeres = await _invoiceManager.GetLedgerByTaxGroupAsync(selectRequest, invoiceType, InvoiceMode.Production, orderResponse.Result.LobId, tgroup.Result.TaxGroupId);
                                        if (ledgeres.Result != null)
                                        {
                                            ledgerId = ledgeres.Result.LedgerId;
                                        }
                                        else
                                        {
                                            return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Please Configure Ledger.");
                                        }
                                    }
                                    else
                                    {
                                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Please Configure taxgroup.");
                                    }
                                }

                                // Example: RowTotal 1000 and TaxTotal 100 add 1000 to totalAmount
                                // and 100 to tatalUnitPrice.
                                totalAmount += orderItemResponse.Result.RowTotal;
                                tatalUnitPrice += orderItemResponse.Result.TaxTotal;
                                // Despite its name, grossAmount adds up discounts. Example:
                                // Quantity 10, UnitPrice 100, DiscountPercent 5 and DiscountValue
                                // 2 give 10*100*5/100 + 2*10 = 50 + 20 = 70.
                                grossAmount += orderItemResponse.Result.Quantity * orderItemResponse.Result.UnitPrice * orderItemResponse.Result.DiscountPercent / 100 + orderItemResponse.Result.DiscountValue * orderItemResponse.Result.Quantity;
                                unitPrice = orderItemResponse.Result.UnitPrice;
                                // Price and discounts come from the fetched order item, while
                                // quantity, packs, MRP, batch and delivery challan ids come from
                                // the list entry. TotalAmount and ExciseAmount are passed as 0,
                                // and Packs is converted to int.
                                Requests.InvoiceItem invItem = new Requests.InvoiceItem
                                {
                                    InvoiceItemId = invoiceItemId,
                                    OrderItemId = item.OrderItemId,
                                    ItemId = item.ItemId,
                                    Packs = Convert.ToInt32(item.Packs),
                                    TaxGroupId = taxGroupId,
                                    UnitPrice = unitPrice,
                                    DiscountAmount = Convert.ToDecimal(orderItemResponse.Result == null ? 0 : orderItemResponse.Result.DiscountValue),
                                    DiscountGroupId = orderItemResponse.Result == null ? 0 : orderItemResponse.Result.DiscountGroupId,
                                    DiscountPercent = orderItemResponse.Result == null ? 0 : orderItemResponse.Result.DiscountPercent,
                                    AccountId = ledgerId,
                                    TotalAmount = 0,
                                    Quantity = item.Quantity,
                                    ExciseAmount = 0,
                                    RefNo = orderResponse.Result.RefNo,
                                    MrpId = item.MrpId,
                                    DcItemId = item.DcItemId,
                                    BatchId = item.BatchId,
                                    IsFoc = false,
                                    OfferItemId = 0
                                };
                                invoiceItems.Add(invItem);
                            }
                        }
                    }

                    // Continuing the example, expenseAmount = 1000 - 70 = 930; for a tax-inclusive
                    // order with TaxAmount 100 it becomes 830, and it is sent as assessableamount.
                    expenseAmount = totalAmount - grossAmount;
                    long paymentTermId = 0;
                    if (orderResponse.Result is not null)
                    {
                        if (orderResponse.Result.IsTaxInclusive)
                            expenseAmount -= orderResponse.Result.TaxAmount;
                        paymentTermId = orderResponse.Result.PaymentTermId;
                    }

                    // A PaymentTermId of 0 skips the lookup and leaves paymentTermItemId at 0.
                    if (paymentTermId != 0)
                    {
                        var paymentTermRes = await _paymentManager.GetPaymentTermItemsAsync(selectRequest, paymentTermId);
                        // Only the first payment term item is used. A null or empty list returns
                        // an error with an empty code.
                        if (paymentTermRes.Result is not null && paymentTermRes.Result.Count > 0)
                        {
                            if (paymentTermRes.Result.Count > 0)
                                paymentTermItemId = paymentTermRes.Result[0].PaymentTermItemId;
                        }
                        else
                        {
                            return ActionResponse<Infos.Invoice>.CreateErrorResponse("", "Configure the payment term items.");
                        }
                    }

                    // Series settings are keyed by the installed main app, which has a different
                    // name from the create form looked up earlier.
                    appName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    if (invoiceType == InvoiceType.Purchase) appName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";

                    long seriesId = 0;
                    // If the app is not installed or the settings result is null, seriesId stays 0
                    // and the check below returns the error.
                    var appRes = await _appManager.GetInstalledAppAsync(selectRequest, appName);
                    if (appRes.Result is not null)
                    {
                        long installedAppId = appRes.Result.InstalledAppId;
                        var seriesList = await _ruleManager.GetSeriesSettingsAsync(selectRequest, orderResponse.Result.LobId, shipFromAddress, installedAppId);
                        if (seriesList.Result != null)
                        {
                            // The first configured series setting wins. Without any settings, the
                            // app's active series is used instead.
                            if (seriesList.Result.Count > 0)
                            {
                                seriesId = seriesList.Result[0].SeriesId;
                                prms.seriesid = seriesList.Result[0].SeriesId;
                            }
                            else
                            {
                                var genericRes = await _seriesManager.GetActiveSeriesAsync(selectRequest, installedAppId);
                                if (genericRes.Result is not null)
                                {
                                    seriesId = genericRes.Result.SeriesId;
                                    prms.seriesid = genericRes.Result.SeriesId;
                                }
                                else
                                {
                                    return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Series Not Found");
                                }
                            }
                        }
                    }

                    if (seriesId == 0)
                    {
                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Series Not Found");
                    }

                    // invoicePrms bundles the items and empty lists and is nested under
                    // prms.invoiceitem; TotalAmount carries the summed row totals.
                    invoicePrms.TotalAmount = totalAmount;
                    invoicePrms.InvoiceItems = invoiceItems;
                    invoicePrms.InvoiceCharges = invoiceCharges;
                    invoicePrms.AutoAdjustment = false;
                    invoicePrms.AutoDc = false;
                    invoicePrms.InvItemTaxAdjustments = invoiceTaxAdj;
                    invoicePrms.JournalAlloc = journalAlloc;
                    invoicePrms.AdjustmentAccountId = 0;
                    invoicePrms.InvoiceId = invoiceId;
                    invoicePrms.RefInvoiceId = 0;
                    invoicePrms.OrgContactId = 0;
                    // OrderId is sent as 0 here and in prms.orderid. The order link is written by
                    // the direct update after the save.
                    invoicePrms.OrderId = 0;

                    // Most fields are fixed zero or false defaults. Only taxamount,
                    // assessableamount, the address, party, series, payment term and
                    // line-of-business fields carry values from the order or the steps above.
                    prms.invoiceid = invoiceId;
                    prms.tempjournalno = 0;
                    prms.invoicetypeid = (int)invoiceType;
                    prms.branchid = shipFromAddress;
                    prms.orderid = 0;
                    prms.refinvoiceid = 0;
                    prms.journalid = 0;
                    prms.adjustment = 0;
                    prms.taxamount = tatalUnitPrice;
                    prms.assessableamount = expenseAmount;
                    prms.assessableadjustment = 0;
                    prms.consumedwallet = 0;
                    prms.isseperateexcise = false;
                    prms.includeincampaign = false;
                    prms.autodc = false;
                    prms.adjustmentaccountid = 0;
                    prms.autoadjustment = false;
                    prms.organizationid = orderResponse.Result.OrganizationId;
                    prms.taxadjustment = 0;
                    prms.journalno = 0;
                    prms.hidebomitems = false;
                    prms.gstnoapplied = false;
                    prms.excisetotal = 0;
                    prms.aftertaxdiscount = 0;
                    prms.aftertaxexpense = 0;
                    prms.templateid = 0;
                    prms.expenseamount = 0;
                    prms.clearanceamount = 0;
                    prms.paidamount = 0;
                    prms.cformdate = 0;
                    // Issue, journal, due and reference dates are all set to the current UTC time.
                    prms.issuedate = DateTime.UtcNow;
                    prms.exchangerate = 0;
                    prms.currencyid = 0;
                    prms.additionalinfo = 0;
                    prms.dcid = 0;
                    prms.stageid = 0;
                    prms.paymenttermitemid = paymentTermItemId;
                    prms.discountamount = 0;
                    prms.isobinvoice = false;
                    prms.isseperatediscountaccount = false;
                    prms.tcstaxcodeid = 0;
                    prms.tcstaxcodeaccountid = 0;
                    prms.dueamount = 0;
                    // grossamount is sent as 0; the discount sum computed above only feeds
                    // assessableamount.
                    prms.grossamount = 0;
                    prms.invoice_seriesid = 0;
                    prms.orgcontactid = orderResponse.Result.OrgContactId;
                    prms.journaldate = DateTime.UtcNow;
                    prms.duedate = DateTime.UtcNow;
                    prms.refdate = DateTime.UtcNow;
                    // This overwrites the seriesid set during series selection with the same
                    // seriesId value.
                    prms.seriesid = seriesId;
                    // A null RefNo is sent as an empty string.
                    prms.refno = orderResponse.Result.RefNo == null ? "" : orderResponse.Result.RefNo;
                    prms.gstno = "GSTIN not Assigned";
                    prms.excludefromcampaign = false;
                    prms.waybillno = "";
                    prms.systemnotes = obj.SystemNotes;
                    prms.billtoaddressid = addrsid;
                    prms.billfromaddressid = addr;
                    prms.shiptoaddressid = addrsid;
                    prms.shipfromaddressid = addr;
                    prms.lobid = orderResponse.Result.LobId;
                    prms.salespersonid = orderResponse.Result.SalesPersonId;
                    prms.paymenttermid = paymentTermId;
                    prms.paymentmethodid = 0;
                    prms.istaxinclusive = orderResponse.Result != null ? orderResponse.Result.IsTaxInclusive : false;
                    prms.invoiceitem = invoicePrms;
                    prms.tcsapplied = false;
                    prms.tcstaxrate = 0;
                    prms.tcsadjustment = 0;
                    prms.tcsamount = 0;
                    // The save targets the create form found at the start, using the original
                    // request rather than selectRequest.
                    var saveForm = await _formManager.SaveDynFormAsync(request, formResponse.Result.FormId, prms);
                    if (saveForm.Status == ResponseStatus.Failure)
                    {
                        // A failed save returns code 417 with the form manager's message.
                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", saveForm.Message.ToString());
                    }

                    // saveForm.Result is used as the new invoice id to read back the stored
                    // invoice.
                    invoiceResponse = await GetInvoiceAsync(selectRequest, saveForm.Result);

                    Dictionary<string, object> values = new Dictionary<string, object>
                    {
                        {"orderid", obj.OrderId }
                    };
                    // The update sets orderid only on the row whose InvoiceId matches the invoice
                    // just read back.
                    var condition = Exp.Eq(Infos.Invoice.Property.InvoiceId.ToString(), invoiceResponse.Result.InvoiceId);
                    var updateQuery = new Unibase.Data.Sql.Update("Galmeliotransact_invoices")
                                            .Values(values)
                                            .Where(condition);
                    await _repository.ExecuteAsync(request, updateQuery);
                }
                else
                {
                    // This is reached when no create form exists for the chosen app name; apptext
                    // names the invoice kind.
                    return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", apptext + " Does not Exsit");
                }

            }
            else
            {
                // An unknown order id returns code 417 with the id appended.
                return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", "OrderId Does not Exist " + obj.OrderId);
            }

            // The returned invoice was read before the orderid update ran, so it reflects the row
            // as the form save left it.
            return ActionResponse<Infos.Invoice>.CreateSuccessResponse("Invoice Save Successfully", invoiceResponse.Result);
        }
    }
}
