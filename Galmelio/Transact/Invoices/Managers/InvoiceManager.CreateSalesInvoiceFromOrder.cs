/*
 * Builds and saves an invoice from an existing order. It reads the order, its items, tax ledgers,
 * payment term and numbering series, then hands everything to a dynamic form save.
 * CreateSalesInvoice handles both directions: an order whose OrderTypeId is 2 produces a purchase
 * invoice using the purchase form, purchase app and swapped branch addresses, and any other order
 * produces a sales invoice. Per-item tax accounts, running totals and invoice item requests are
 * gathered first, and any missing configuration returns an error before SaveDynFormAsync is
 * reached. The gathered values are packed into an ExpandoObject for the form save, and the stored
 * invoice is then reread through GetInvoiceAsync and returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unibase.Platform.Data;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Invoices.Enums;
using System.Dynamic;
using Galmelio.Transact.Orders.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.PriceLists.Managers;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager,  IInvoiceManager
    {
        /// <summary>
        /// Returns an error response without saving when the order, the form, a tax account or
        /// ledger, a tax group, payment term items or a series cannot be found. Otherwise it saves
        /// through the dynamic form and returns the reloaded invoice. obj supplies the order id,
        /// AutoAdjustment and SystemNotes.
        /// </summary>
        public async Task<ActionResponse<Infos.Invoice>> CreateSalesInvoice(ActionRequest request, BillInvoice obj)
        {
            // Collaborators are resolved from DependencyConfig on each call. Invoice lookups by
            // order go through the resolved IInvoiceManager, while GetInvoiceItemsByOrderItemAsync
            // and GetInvoiceAsync are called on this instance.
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            var priceManager = DependencyConfig.Resolve<IPriceListManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            var rulemanager = DependencyConfig.Resolve<IRuleManager>();
            var paytermmanager = DependencyConfig.Resolve<IPaymentTermManager>();
            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var seriesmanager = DependencyConfig.Resolve<ISeriesManager>();
            var taxMgr = DependencyConfig.Resolve<ITaxManager>();

            // Every lookup below uses this request built with SelectRequest.FromRequest, while the
            // final save receives the original request.
            var cloneRequest = Unibase.Platform.Data.SelectRequest.FromRequest(request);
            List<Requests.InvoiceItem> invoiceItems = new List<Requests.InvoiceItem>();
            List<Requests.InvoiceCharge> invoiceCharges = new List<Requests.InvoiceCharge>();
            List<Requests.InvoiceTaxAlloc> invoiceTaxAllocs = new List<Requests.InvoiceTaxAlloc>();
            // Charges, tax adjustments and journal allocations are never filled here, so they are
            // attached to the invoice as empty lists.
            List<JournalAlloc> journalAllocs = new List<JournalAlloc>();


            Requests.Invoice invoice = new Requests.Invoice();
            // invoicerequest only carries mode and type for the journal type lookup, while invoice
            // is the payload that is actually saved.
            Requests.Invoice invoicerequest = new Requests.Invoice();

            // Running totals over the priced order items. discountAmt sums percentage and per-unit
            // discounts, and dueamt is derived from these totals after the loop.
            decimal totalAmt= 0; 
            decimal discountAmt = 0; 
            decimal taxAmt = 0; 
            decimal dueamt = 0;
            long pytermtempid = 0;

            Requests.InvoiceItem invoiceItem = null;
            // tempParams collects the named values the dynamic form save reads, and ExpandoObject
            // lets each one be added as a property at run time.
            dynamic tempParams = new ExpandoObject();
            SelectResponse<Infos.Invoice> invoiceResponse = new SelectResponse<Infos.Invoice>();
            var orderResponse = await orderManager.GetOrderAsync(cloneRequest, obj.OrderId);
            // A missing order ends the call with a 417 error naming the order id, in the final
            // else branch.
            if(orderResponse.Result != null)
            {
                string formcode = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm";
                string FormName = "Sales Invoice";
                // OrderTypeId 2 switches to the purchase invoice form and to the name used in the
                // missing-form message.
                if (orderResponse.Result.OrderTypeId == 2)
                {
                    formcode = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice_CreateSalesInvoice";
                    FormName = "Purchase Invoice";
                }
                var formResponse = await formManager.GetFormAsync(cloneRequest, formcode);
                if (formResponse.Result != null)
                {
                    long tempInvoiceId = 0;
                    long tempInvoiceItemId = 0;
                    // If the order already has invoices, the first one's id is carried into the
                    // saved invoice and into tempParams instead of zero.
                    var invoiceData = await invoiceManager.GetInvoicesByOrderIdAsync(cloneRequest,obj.OrderId );
                     
                    if(invoiceData.Result.Count > 0)
                        tempInvoiceId = invoiceData.Result[0].InvoiceId; 


                    var invoiceTypeId = InvoiceType.Sales;
                    var invoiceModeId = InvoiceApplyType.Sales;
                    var invoicelob = orderResponse.Result.ShipFromAddressId;
                    var invoicebranchid = orderResponse.Result.ShippingAddressId;

                    // For purchases the two addresses swap: with ShipFromAddressId 10 and
                    // ShippingAddressId 20, invoicelob is 10 for a sale and 20 for a purchase.
                    // These values feed the tax group lookup, the series settings and the branchid
                    // parameter.
                    if (orderResponse.Result.OrderTypeId == 2)
                    {
                        invoiceTypeId = InvoiceType.Purchase;
                        invoiceModeId = InvoiceApplyType.Purchases;
                        invoicelob = orderResponse.Result.ShippingAddressId;
                        invoicebranchid = orderResponse.Result.ShipFromAddressId;
                    }


                    // Mode is fixed at 1 and the type follows the order direction. The journal
                    // type returned here is passed to the rule manager's tax account lookup.
                    invoicerequest.InvoiceModeId = Convert.ToInt32(1);
                    invoicerequest.InvoiceTypeId = Convert.ToInt32(invoiceTypeId);
                    var journalTypeContext = await invoiceManager.GetJournalTypeIdAsync(cloneRequest, invoicerequest); 
                    var journaltypeId = journalTypeContext;
                    // Bill-to and ship-to use the order's shipping address, and bill-from and
                    // ship-from use its ship-from address. The purchase branch assigns the same
                    // values.
                    var taxgrplobid = orderResponse.Result.ShippingAddressId;
                    var taxgrpbranchbranchid = orderResponse.Result.ShipFromAddressId;
                    if (orderResponse.Result.OrderTypeId == 2)
                    {
                        taxgrplobid = orderResponse.Result.ShippingAddressId;
                        taxgrpbranchbranchid = orderResponse.Result.ShipFromAddressId; 
                    }
                    // Items are read with a zero third argument. Items with zero quantity are
                    // skipped, and the rest are reread one by one to get their pricing, discount
                    // and tax fields.
                    var OrderItemsData = await orderManager.GetOrderItemsAsync(cloneRequest,obj.OrderId,0);
                    if ((OrderItemsData.Result.Count > 0) )
                    { 
                        foreach (var item in OrderItemsData.Result)
                        {
                            // Reset for each item so that an item with no linked invoice item gets
                            // id 0 rather than the previous item's id.
                            tempInvoiceItemId = 0;
                            if (item.Quantity == 0) continue;

                            var orderitemdata = new SelectResponse<OrderItem>();
                            long accountid = 0;
                            long taxgroupid = 0;
                            decimal unitprice = 0;

                            // An OrderItemId of 0 skips the detail lookup.
                            if (item.OrderItemId != 0)
                            { 
                                orderitemdata = await orderManager.GetOrderItemAsync(cloneRequest, item.OrderItemId);
                            }



                            // The first invoice item already linked to this order item supplies
                            // its id, matching the invoice-level reuse of an existing invoice id.
                            var invItems = await GetInvoiceItemsByOrderItemAsync(cloneRequest, item.OrderItemId);
                            if (invItems.Result.Count > 0)
                            {
                                tempInvoiceItemId = invItems.Result[0].InvoiceItemId;
                            }
                            // Items whose detail lookup yields no result add nothing to the totals
                            // or to the item list.
                            if (orderitemdata.Result != null)
                            {
                                // A tax group set on the order item takes precedence. Its account
                                // comes from the rule manager for the order's LobId and the
                                // journal type, and a missing account or a LedgerId of 0 aborts
                                // the whole invoice.
                                if (orderitemdata.Result.TaxGroupId != 0)
                                {
                                    taxgroupid = orderitemdata.Result.TaxGroupId;
                                    var taxLedgerResponse = await rulemanager.GetTaxAccountAsync(cloneRequest, orderResponse.Result.LobId, orderitemdata.Result.TaxGroupId, journaltypeId);

                                    if (taxLedgerResponse.Result == null)
                                    { 
                                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Configure the account for taxgroup.");
                                    }

                                    if (taxLedgerResponse.Result.LedgerId == 0)
                                    {
                                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Configure the account for taxgroup.");

                                    }
                                    accountid = taxLedgerResponse.Result.LedgerId;
                                }
                                else
                                {
                                    // Otherwise the tax group is resolved from the item, the
                                    // direction and the lob and branch addresses, and its ledger
                                    // comes from the invoice type. Failing either lookup returns
                                    // an error.
                                    var taxGroups = await taxMgr.GetTaxGroupAsync(cloneRequest, invoiceModeId, item.ItemId, invoicelob, invoicebranchid, false);
                                    if (taxGroups.Result != null)
                                    {
                                        taxgroupid = taxGroups.Result.TaxGroupId;
                                        var inputLedger = await invoiceManager.GetLedgerByTaxGroupAsync(cloneRequest, invoiceTypeId, InvoiceMode.Sale, orderResponse.Result.LobId, taxGroups.Result.TaxGroupId);
                                        if (inputLedger.Result != null)
                                            accountid = inputLedger.Result.LedgerId;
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


                                // RowTotal and TaxTotal are summed as stored on the order item.
                                // The discount adds Quantity*UnitPrice*DiscountPercent/100 plus
                                // DiscountValue*Quantity, so 4*25*10/100 = 10 and 2*4 = 8 give 18.
                                totalAmt = totalAmt + orderitemdata.Result.RowTotal;
                                taxAmt = taxAmt + orderitemdata.Result.TaxTotal;
                                discountAmt = discountAmt + (orderitemdata.Result.Quantity*orderitemdata.Result.UnitPrice*orderitemdata.Result.DiscountPercent / 100 + (orderitemdata.Result.DiscountValue* orderitemdata.Result.Quantity));
                                unitprice = orderitemdata.Result.UnitPrice;


                                // TotalAmount and ExciseAmount are sent as 0. DiscountAmount
                                // carries the per-unit DiscountValue rather than the discount
                                // computed above, and Packs is converted to int.
                                invoiceItem = new Requests.InvoiceItem
                                {
                                    InvoiceItemId = tempInvoiceItemId,
                                    OrderItemId = item.OrderItemId, //Post Values while Saving
                                    ItemId = item.ItemId,
                                    Packs = Convert.ToInt32(item.Packs),
                                    TaxGroupId = taxgroupid,
                                    UnitPrice = unitprice,
                                    DiscountAmount = Convert.ToDecimal(orderitemdata.Result == null ? 0 : orderitemdata.Result.DiscountValue),
                                    DiscountGroupId =(orderitemdata.Result == null ? 0 : orderitemdata.Result.DiscountGroupId),
                                    DiscountPercent = (orderitemdata.Result == null ? 0:orderitemdata.Result.DiscountPercent),
                                    AccountId = accountid,
                                    TotalAmount = 0,
                                    Quantity = item.Quantity,
                                    ExciseAmount = 0,
                                    RefNo = orderResponse.Result.RefNo,
                                    MrpId = item.MrpId,
                                    DcItemId = item.DcItemId,
                                    BatchId = item.BatchId,
                                    IsFoc=false,
                                    OfferItemId=0
                                };

                                invoiceItems.Add(invoiceItem);
                            } 
                        } 
                    }
                    // For example, totals of 1000 and a discount of 18 give 982. A tax-inclusive
                    // order with TaxAmount 90 lowers this to 892, which is sent as the assessable
                    // amount.
                    dueamt = totalAmt - discountAmt;
                    long paymenttermid = 0;
                    if (orderResponse.Result != null)
                    {
                        if (orderResponse.Result.IsTaxInclusive)
                            dueamt = dueamt - orderResponse.Result.TaxAmount;
                        paymenttermid = orderResponse.Result.PaymentTermId;
                    }

                    // A payment term of 0 skips the lookup and leaves the item id at 0. A set term
                    // with no items fails; otherwise its first item is used.
                    if (paymenttermid != 0)
                    {
                        var paytermresponse = await paytermmanager.GetPaymentTermItemsAsync(cloneRequest, paymenttermid); 
                        if(paytermresponse.Result != null && paytermresponse.Result.Count > 0)
                        { 
                            if (paytermresponse.Result.Count > 0)
                                pytermtempid = paytermresponse.Result[0].PaymentTermItemId;
                        }
                        else
                        {
                            return ActionResponse<Infos.Invoice>.CreateErrorResponse("", "Configure the payment term items.");
                        }
                    }
                    // The series is found through the installed sales or purchase invoice app. A
                    // series setting for the order's LobId and invoicelob comes first, and the
                    // app's active series is the fallback when the settings list is empty.
                    var accountschema = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    if (invoiceTypeId == InvoiceType.Purchase)
                        accountschema = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                    long schemaid = 0;
                    var installedApps = await appmanager.GetInstalledAppAsync(cloneRequest, accountschema);
                    if (installedApps.Result != null)
                    {
                        var installedappId = installedApps.Result.InstalledAppId;
                        var seriesSettingResponse = await rulemanager.GetSeriesSettingsAsync(cloneRequest, orderResponse.Result.LobId, invoicelob, installedappId);

                        if (seriesSettingResponse.Result != null)
                        {
                            if (seriesSettingResponse.Result.Count != 0)
                            {
                                schemaid = seriesSettingResponse.Result[0].SeriesId;
                                tempParams.seriesid = schemaid;
                            }
                            else
                            {

                                var seriesResponse = await seriesmanager.GetActiveSeriesAsync(cloneRequest, installedappId);
                                if(seriesResponse.Result != null)
                                {
                                    schemaid = seriesResponse.Result.SeriesId; 
                                    tempParams.seriesid = schemaid; 
                                }
                                else
                                    return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Series Not Found");
                            }
                        }
                    }
                    // Catches every path that left no series id: the app not installed, no
                    // settings response, or a zero SeriesId.
                    if (schemaid == 0) return ActionResponse<Infos.Invoice>.CreateErrorResponse("1", "Series Not Found");
                    
                    // The invoice carries the summed RowTotal, and InvoiceId reuses an existing
                    // invoice of the order when one was found.
                    invoice.TotalAmount = totalAmt;
                    invoice.InvoiceItems = invoiceItems;
                    invoice.InvoiceCharges = invoiceCharges;
                    invoice.AutoAdjustment = obj.AutoAdjustment;
                    invoice.AutoDc = false;
                    invoice.InvItemTaxAdjustments = invoiceTaxAllocs;
                    invoice.JournalAlloc = journalAllocs;
                    
                    invoice.AdjustmentAccountId = 0;
                    invoice.InvoiceId = tempInvoiceId;
                    invoice.RefInvoiceId = 0;
                    invoice.OrgContactId = 0;

                    // Most values below are fixed 0, false or empty-string placeholders. Only the
                    // ones taken from the order, the totals, the payment term, the series and obj
                    // carry gathered data.
                    tempParams.invoiceid = tempInvoiceId;
                    tempParams.tempjournalno = 0; // Post Values while Saving
                    tempParams.invoicetypeid = (int)invoiceTypeId;
                    tempParams.branchid = invoicelob;
                    tempParams.orderid = orderResponse.Result.OrderId;
                    tempParams.refinvoiceid = 0;
                    tempParams.journalid = 0; // Post Values while Saving
                    tempParams.adjustment = 0; // Post Values while Saving
                    // Tax is the sum of item TaxTotals and the assessable amount is dueamt, while
                    // dueamount and grossamount further down stay 0.
                    tempParams.taxamount = taxAmt; // Post Values while Saving
                    tempParams.assessableamount = dueamt; // Post Values while Saving
                    tempParams.assessableadjustment = 0;
                    tempParams.consumedwallet = 0;

                    tempParams.isseperateexcise = false;
                    tempParams.includeincampaign = false; // Post Values while Saving
                    tempParams.autodc = false;
                    tempParams.adjustmentaccountid = 0; // Post Values while Saving
                    tempParams.autoadjustment = false;
                    tempParams.organizationid = orderResponse.Result.OrganizationId;// Post Values while Saving
                    tempParams.taxadjustment = 0;// Post Values while Saving
                    tempParams.journalno = 0; // Post Values while Saving
                    tempParams.hidebomitems = false; // Post Values while Saving
                    tempParams.gstnoapplied = false; // Post Values while Saving
                    tempParams.excisetotal = 0;// Post Values while Saving
                    tempParams.aftertaxdiscount = 0; // Post Values while Saving
                    tempParams.aftertaxexpense = 0; // Post Values while Saving
                    tempParams.templateid = 0; // Post Values while Saving
                    tempParams.expenseamount = 0; // Post Values while Saving
                    tempParams.clearanceamount = 0; // Post Values while Saving
                    tempParams.paidamount = 0; // Post Values while Saving
                    tempParams.cformdate = 0;// Post Values while Saving
                    // This and the journal, due and reference dates all take DateTime.UtcNow at
                    // the moment of the call.
                    tempParams.issuedate = DateTime.UtcNow; // Post Values while Saving
                    tempParams.exchangerate = 0; // Post Values while Saving
                    tempParams.currencyid = 0; // Post Values while Saving
                    tempParams.additionalinfo = 0; // Post Values while Saving
                    tempParams.dcid = 0; // Post Values while Saving
                    tempParams.stageid = 0; // Post Values while Saving
                    tempParams.paymenttermitemid = pytermtempid; // Post Values while Saving
                    tempParams.discountamount = 0; // Post Values while Saving
                    tempParams.isobinvoice = false; // Post Values while Saving
                    tempParams.isseperatediscountaccount = false; // Post Values while Saving
                    tempParams.tcstaxcodeid = 0; // Post Values while Saving
                    tempParams.tcstaxcodeaccountid = 0; // Post Values while Saving
                    tempParams.dueamount = 0; // Post Values while Saving
                    tempParams.grossamount = 0; // Post Values while Saving
                    tempParams.invoice_seriesid = 0; // Post Values while Saving
                    tempParams.orgcontactid = orderResponse.Result.OrgContactId;

                    tempParams.journaldate = DateTime.UtcNow;
                    tempParams.duedate = DateTime.UtcNow;
                    tempParams.refdate = DateTime.UtcNow;
                    tempParams.seriesid = schemaid;
                    // A null RefNo on the order is sent as an empty string.
                    tempParams.refno = orderResponse.Result.RefNo ==null ? "":orderResponse.Result.RefNo;
                    tempParams.gstno = "GSTIN not Assigned"; // Post Values while Saving
                    tempParams.excludefromcampaign = false; // Post Values while Saving
                    tempParams.waybillno = ""; // Post Values while Saving
                    tempParams.systemnotes = obj.SystemNotes; // Post Values while Saving
                    tempParams.billtoaddressid = taxgrplobid; // Post Values while Saving
                    tempParams.billfromaddressid = taxgrpbranchbranchid; // Post Values while Saving
                    tempParams.shiptoaddressid = taxgrplobid; // Post Values while Saving
                    tempParams.shipfromaddressid = taxgrpbranchbranchid; // Post Values while Saving
                    tempParams.lobid = orderResponse.Result.LobId;// Post Values while Saving
                    tempParams.salespersonid = orderResponse.Result.SalesPersonId;// Post Values while Saving
                    tempParams.paymenttermid = paymenttermid;// Post Values while Saving
                    tempParams.paymentmethodid = 0; // Post Values while Saving 
                    tempParams.istaxinclusive = orderResponse.Result==null ? false: orderResponse.Result.IsTaxInclusive; // Post Values while Saving
                    // The whole invoice request, including its item list, travels as a single
                    // value under invoiceitem.
                    tempParams.invoiceitem = invoice;// Post Values while Saving
                    tempParams.tcsapplied = false; // Post Values while Saving
                    tempParams.tcstaxrate = 0; // Post Values while Saving
                    tempParams.tcsadjustment = 0; // Post Values while Saving
                    tempParams.tcsamount = 0; // Post Values while Saving

                    // An error status from the save becomes a 417 response carrying the save
                    // message.
                    var saveResponse = await formManager.SaveDynFormAsync(request, formResponse.Result.FormId, tempParams);

                    if(saveResponse.Status == ResponseStatus.error)
                    {
                        return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", saveResponse.Message.ToString()); 
                    } 

                    // The save result is used as the key to reread the stored invoice, and that
                    // invoice becomes the success payload.
                    invoiceResponse = await GetInvoiceAsync(cloneRequest, saveResponse.Result);
                }
                else
                    return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", "" + FormName + " Does not Exsit" + "");
            }
            else
                return ActionResponse<Infos.Invoice>.CreateErrorResponse("417", "OrderId Does not Exist " + obj.OrderId.ToString() + "");
            // Reached only after the order and form were found and the save did not report an
            // error.
            return ActionResponse<Infos.Invoice>.CreateSuccessResponse("Invoice Save Successfully", invoiceResponse.Result);
        }

    }
}
