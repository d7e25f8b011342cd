/*
 * When the incoming form model carries an "isintegration" key, ExecuteAsync turns an external
 * invoice payload into a flat dictionary for the form pipeline; without that key it hands the
 * model back unchanged. A cancelled payload only needs the existing invoice found by invoice
 * number. Otherwise the flow validates the payload, finds any invoice with the same reference
 * number to update, maps source codes to ship-from and branch ids, copies order fields, resolves
 * addresses, the payment term, lines, tax ledgers, offer discounts and EB entries, then copies the
 * built request's properties into the dictionary. Every failed lookup returns an error response at
 * once. One SelectRequest, built from the action request, is reused by all lookups and carries the
 * filters added along the way.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;

using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using System.Text.Json;
using Unibase.Core.Helpers;
using Galmelio.Transact.Invoices.Managers;

using Unibase.Dependency;
using Galmelio.Transact.Invoices.Enums;
using Unibase.Data.Expressions;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Invoices;

using Galmelio.CRM.Contacts.Enums;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
using System.Dynamic;
using Unibase.Platform.Data;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Infos;
using System;
using Unibase.Platform;
using Unibase.Platform.Integrations.Managers;
using Unibase.Core;
using Galmelio.Transact.Wallets.Infos;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Orders;
using System.Linq;
using Galmelio.Transact.Opportunities.Requests;
using InvoiceItem = Galmelio.Transact.Invoices.Requests.InvoiceItem;
using InvoiceCharge = Galmelio.Transact.Invoices.Requests.InvoiceCharge;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    /// Integration-type form action provider. The constant properties describe and key the action,
    /// ExecuteAsync does the mapping, and AppliedApps lists the app keys it applies to.
    /// </summary>
    public class Biz_InvoiceActionProvider : Unibase.Platform.Forms.Providers.BaseFormActionProvider, Unibase.Platform.Forms.Providers.IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Invoices.Biz_InvoiceActionProvider";

        public string FormActionName => "Integrate Invoice";

        public string Description => "GalmelioTransact_Integration_Invoice ActionProvider";

        public UniqueKey UniqueId => Actions.Biz_Invoice;

        public int ActionType => (int)FormActionType.Biz_Integration;

        /// <summary>
        /// To execute the Form Action functionalities.
        /// </summary>
        /// <param name="request">An ActionRequest type content</param>
        /// <param name="providerObject">An Generic object type content</param>
        /// <returns>Returns action with the successfull message or error message</returns>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The primary key value is passed through untouched on both branches.
            long pkValue = providerObject.DefaultPKValue;
            IDictionary<string, object> model = providerObject.RequestObject;
            // Only the presence of the key is tested; its value is never read here.
            if(model.ContainsKey("isintegration"))
            {
                // Event logging is switched off for integration calls before the request is reused
                // by the lookups below.
                request.DisableEventLog = true;
                var srequest = SelectRequest.FromRequest(request);
                // The untyped model is serialized to JSON and read back as Invoice_SAP, so payload
                // fields reach the typed object only where JsonHelper can match them to its
                // properties.
                string invjson= JsonSerializer.Serialize(model);
                Invoice_SAP Invoice = JsonHelper.DeserializeJson<Invoice_SAP>(invjson);
                var InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
                var SourceManager = DependencyConfig.Resolve<ISourceManager>();
                // This lookup by invoice number is used only by the cancel branch; the other
                // branch overwrites invinfo with a lookup by reference number.
                var invinfo = await InvoiceManager.GetInvoiceByInvoiceNoAsync(srequest, Invoice.InvoiceNo);
                IDictionary<string, object> expando = new ExpandoObject();
                if (Invoice.Cancelled)
                {
                    // A void is possible only for an invoice that already exists; otherwise the
                    // error carries code "200" like the item-level errors below.
                    if (invinfo.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Invoice is not generated yet with InvoiceNo: " + Invoice.InvoiceNo + " to Void", null);
                    }
                    // Both journalid and invoiceid get the existing InvoiceId, and invoiceitem
                    // gets an empty Infos.Invoice rather than a request object.
                    expando["journalid"] = invinfo.Result.InvoiceId;
                    expando["invoiceid"] = invinfo.Result.InvoiceId;
                    expando.Add("invoiceitem", new Galmelio.Transact.Invoices.Infos.Invoice());
                    expando.Add("orgcontactid", invinfo.Result.OrgContactId);
                    expando.Add("iscancelled", Invoice.Cancelled);
                }
                else
                {
                    List<InvoiceItem_SAP> InvItemList = Invoice.InvoiceItems;
                    // Payload validation runs before any manager is resolved or any lookup is
                    // made, and an error status stops the whole action.
                    var validateResult = await Invoice.ValidateAsync(request);
                    if (validateResult.Status == ResponseStatus.Error)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", validateResult.Message);

                    var orderManager = DependencyConfig.Resolve<IOrderManager>();
                    var _ContactManager = DependencyConfig.Resolve<IContactManager>();
                    var addrManager = DependencyConfig.Resolve<IAddressManager>();
                    var ptermManager = DependencyConfig.Resolve<IPaymentTermManager>();
                    var taxManager = DependencyConfig.Resolve<ITaxManager>();
                    // orderinfo starts as an empty response and is filled only when both OrderNo
                    // and SourceName are present; otherwise its Result stays as constructed and
                    // the order check further down decides.
                    var orderinfo = new SelectResponse<Galmelio.Transact.Orders.Infos.Order>();
                    // These defaults apply to a new invoice; if an existing invoice is found
                    // below, req is replaced by the converted one and these assignments are
                    // dropped.
                    Galmelio.Transact.Invoices.Requests.Invoice req = new Galmelio.Transact.Invoices.Requests.Invoice();
                    req.InvoiceDate = Invoice.InvoiceDate;
                    req.InvoiceNo = Invoice.InvoiceNo;
                    req.IsTaxInclusive = false;

                    // The InvoiceTypeId = 1 filter is set on the shared srequest, so it remains on
                    // that request for every later lookup in this method.
                    srequest.Filter(Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.InvoiceTypeId.ToString(), 1));
                    // A match by reference number means the payload updates that invoice instead
                    // of creating one.
                    invinfo = await InvoiceManager.GetInvoiceByRefNoAsync(srequest, Invoice.RefNo);

                   
                    if (invinfo.Result != null)
                    {
                        req = invinfo.Result.ToRequest(invinfo);
                        // A system-locked invoice cannot be changed, so the action stops before
                        // any further lookup.
                        if (invinfo.Result.IssystemLock)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", " Can't perfom any operations, Invoice got Locked. ");
                        }

                    }
                    else
                        req.IncludeInCampaign = true;

                    SelectResponse<Galmelio.Transact.Inventory.Infos.Dc> dcinfo = new SelectResponse<Galmelio.Transact.Inventory.Infos.Dc>();
                    // Ship-from and branch ids stay 0 unless the source's sync settings supply
                    // them.
                    long ShipfromAddressId = 0;
                    long BranchId = 0;

                    // A literal "null" string in OrderNo is treated the same as a missing order
                    // number.
                    if (!string.IsNullOrEmpty(Invoice.OrderNo) && Invoice.OrderNo != "null" && Invoice.OrderNo is not null)
                    {

                        // The order is looked up only inside this branch, so a payload without
                        // SourceName reaches the order check with no order and is rejected there.
                        if (!string.IsNullOrEmpty(Invoice.SourceName))
                        {
                            var source = await SourceManager.GetSourceAsync(srequest, Invoice.SourceName);
                            if (source.Result != null)
                            {
                                // The source id is written onto the caller's identity, which later
                                // calls built from request, such as the offer lookup, carry with
                                // them.
                                request.Identity.SourceId = source.Result.SourceId;
                                // The sync setting maps the external ShipFrom code to an internal
                                // address through RefId; a RefId of 0 counts as not found.
                                var SourceInfo = await SourceManager.GetSyncSettingAsync(srequest, source.Result.SourceId, Invoice.ShipFrom);
                                if (SourceInfo.Result != null && SourceInfo.Result.RefId != 0)
                                {
                                    ShipfromAddressId = SourceInfo.Result.RefId;
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Shipfrom SourceCode " + Invoice.ShipFrom + " not found");
                                }
                                // The same mapping turns the external PlantCode into the branch
                                // id.
                                var Branch = await SourceManager.GetSyncSettingAsync(srequest, source.Result.SourceId, Invoice.PlantCode);
                                if (Branch.Result != null && Branch.Result.RefId != 0)
                                {
                                    BranchId = Branch.Result.RefId;
                                }
                                else
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Branch SourceCode " + Invoice.PlantCode + " not found");
                                }
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Source Name " + Invoice.SourceName + " not found");
                            }
                            orderinfo = await orderManager.GetOrderByOrderNoAsync(srequest, Invoice.OrderNo);
                        }
                        if (orderinfo.Result != null)
                        {

                            // Order header fields are copied onto the request; ship-from, branch
                            // and bill-from are set again after the order check, so the
                            // sync-setting values win.
                            req.OrderId = orderinfo.Result.OrderId;
                            req.SalesPersonId = orderinfo.Result.SalesPersonId;
                            req.OrgContactId = orderinfo.Result.OrgContactId;
                            req.PaymentMethodId = orderinfo.Result.PaymentMethodId;
                            req.OrgContactId = orderinfo.Result.OrgContactId;
                            req.OrgContactName = orderinfo.Result.OrgContactName;
                            req.OrganizationId = orderinfo.Result.OrganizationId;
                            req.OrganizationName = orderinfo.Result.OrganizationName;
                            req.LobId = orderinfo.Result.LobId;
                            req.InvoiceTypeId = (int)InvoiceType.TaxInvoice;
                            req.PaymentTermId = orderinfo.Result.PaymentTermId;
                            req.ShipFromAddressId = orderinfo.Result.BranchId;
                            req.BranchId = orderinfo.Result.BranchId;
                            req.BillFromAddressId = orderinfo.Result.BillFromAddressId;

                        }

                    }

                    long BillToAddressid = 0;
                    long ShipToAddressId = 0;
                    // Bill-to and ship-to are looked up by name within the organization copied
                    // from the order; an unmatched name leaves the id at 0 without an error.
                    if (!string.IsNullOrEmpty(Invoice.BillTo))
                    {
                        var BillToInfo = await addrManager.GetAddressByNameAsync(srequest, req.OrganizationId, Invoice.BillTo);
                        if (BillToInfo.Result != null)
                        {
                            BillToAddressid = BillToInfo.Result.ContactAddressId;
                            req.BillToAddressId = BillToAddressid;
                        }

                    }
                    if (!string.IsNullOrEmpty(Invoice.ShipTo))
                    {
                        var ShipToInfo = await addrManager.GetAddressByNameAsync(srequest, req.OrganizationId, Invoice.ShipTo);
                        if (ShipToInfo.Result != null)
                        {
                            ShipToAddressId = ShipToInfo.Result.ContactAddressId;
                            req.ShipToAddressId = ShipToAddressId;
                        }
                    }

                    // With no bill-to found, the organization's first address becomes bill-to, and
                    // also ship-to when ship-to is still 0. Example: BillTo empty, ShipTo resolved
                    // to 55, first address 40 gives bill-to 40 and ship-to 55. With no addresses
                    // at all, the action fails.
                    if (BillToAddressid == 0)
                    {
                        var billtoinfo = await addrManager.GetAddressesByContactIdAsync(srequest, req.OrganizationId);
                        if (billtoinfo.Result.Count > 0)
                        {
                            req.BillToAddressId = billtoinfo.Result[0].ContactAddressId;
                            if (ShipToAddressId == 0)
                                req.ShipToAddressId = billtoinfo.Result[0].ContactAddressId;
                        }
                        else
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Bill To Address Does Not Exist");
                    }
                    // The branch id is added to the identity settings before the order check, so
                    // it is present for the tax and ledger lookups that follow.
                    request.Identity.AddSetting("branchid", BranchId);
                    // An invoice must always belong to an order; reaching here without one is an
                    // error.
                    if (orderinfo.Result == null)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Order " + Invoice.OrderNo + " not found");
                    req.BillFromAddressId = orderinfo.Result.BillFromAddressId;
                    req.ShipFromAddressId = ShipfromAddressId;
                    req.BranchId = BranchId;
                    // The payment term named in the payload is mandatory and replaces the term
                    // copied from the order.
                    var paymentterminfo = await ptermManager.GetPaymentTermByNameAsync(srequest, Invoice.PayTerm);
                    if (paymentterminfo.Result != null)
                        req.PaymentTermId = paymentterminfo.Result.PaymentTermId;
                    else
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Payment Term : " + Invoice.PayTerm + " Does Not Exist");
                    // The due date is the invoice date plus the term's DueDays; a term of 30 days
                    // on an invoice dated the 1st gives a due date on the 31st of a 30-day month's
                    // following day count.
                    req.DueDate = req.InvoiceDate.AddDays(Convert.ToDouble(paymentterminfo.Result.DueDays));


                    List<InvoiceItem> InvoiceItemlist = new List<InvoiceItem>();
                    var itemManager = DependencyConfig.Resolve<IItemManager>();

                    // Each payload line is mapped in order, and the first failing line stops the
                    // action. req.LobId is overwritten per line, so the last line's item decides
                    // the LOB used afterwards.
                    foreach (var item in InvItemList)
                    {
                        InvoiceItem itemreq = new InvoiceItem();

                        var iteminfo = await itemManager.GetItemBySKUAsync(srequest, item.MaterialCode);
                        if (iteminfo.Result != null)
                        {
                            itemreq.ItemId = iteminfo.Result.ItemId;
                            req.LobId = iteminfo.Result.LobId;
                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Item With SKU " + item.MaterialCode + " Does Not Exist ", null);
                        }
                        // The line's item must be on the order, and its quantity may not exceed
                        // the ordered quantity: ordered 10, invoiced 12 fails; invoiced 10 passes.
                        var OrderItem = await orderManager.GetOrderItemAsync(srequest, orderinfo.Result.OrderId, iteminfo.Result.ItemId, false);
                        if (OrderItem.Result != null)
                        {
                            if (OrderItem.Result.Quantity < item.Quantity)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Quantity should not be greater than Order quantity for " + item.MaterialCode, null);
                            }
                            itemreq.OrderItemId = OrderItem.Result.OrderItemId;

                        }
                        else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", " SKU " + item.MaterialCode + " Not Belongs to Order " + Invoice.OrderNo + " ", null);

                        }
                        // Amounts are copied as sent; the lines' totals and discounts are not
                        // recalculated.
                        itemreq.Quantity = item.Quantity;
                        itemreq.TotalAmount = item.TotalAmount;
                        itemreq.DiscountAmount = item.DiscountAmount;
                        itemreq.DiscountPercent = item.DiscountPercent;
                        itemreq.RowDiscount = item.RowDiscount;
                        itemreq.InvoiceItemId = 0;
                        itemreq.UnitPrice = item.UnitPrice;
                        itemreq.ItemAssessableAmount = item.AssessableAmount;
                        itemreq.RowTotal = item.RowTotal;
                        itemreq.Description = item.Description;
                        // The current filter is narrowed by row number, when given, and unit
                        // price, so that the invoice item lookup finds the existing line to
                        // update; no match leaves InvoiceItemId 0, meaning a new line.
                        Exp itmexp = srequest.Filter();
                        if (!string.IsNullOrEmpty(item.LineitemNo))
                            itmexp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.RowNo.ToString(), item.LineitemNo);
                        itmexp &= Exp.Eq(Galmelio.Transact.Invoices.Infos.InvoiceItem.Property.UnitPrice.ToString(), item.UnitPrice);
                        srequest.Filter(itmexp);

                        var invitem = await InvoiceManager.GetInvoiceItemAsync(srequest, req.InvoiceId, iteminfo.Result.ItemId);
                        if (invitem.Result != null)
                            itemreq.InvoiceItemId = invitem.Result.InvoiceItemId;
                        else
                            itemreq.InvoiceItemId = 0;

                        itemreq.RowNo = item.LineitemNo;
                        var invoiceapplytype = InvoiceApplyType.LobDefault;
                        // The tax group is chosen by LOB default for the item, branch and bill-to
                        // address; with none found, TaxGroupId stays unset and the ledger step is
                        // skipped.
                        var taxgroupnfo = await taxManager.GetTaxGroupAsync(srequest, invoiceapplytype, iteminfo.Result.ItemId, req.BranchId, req.BillToAddressId, false);
                        if (taxgroupnfo.Result != null)
                        {
                            itemreq.TaxGroupId = taxgroupnfo.Result.TaxGroupId;
                        }
                        long inventoryTypeId = iteminfo.Result.InventoryTypeId;
                        // Only inventory types 0 to 4 get a sales ledger from the tax group and
                        // LOB; a missing ledger stops the action with an error.
                        if ((inventoryTypeId == 2 || inventoryTypeId == 1 || inventoryTypeId == 3 || inventoryTypeId == 4 || inventoryTypeId == 0) && taxgroupnfo.Result != null)
                        {
                            var LedgerDefModel = await InvoiceManager.GetLedgerByTaxGroupAsync(srequest, InvoiceType.TaxInvoice, InvoiceMode.Issue, req.LobId, taxgroupnfo.Result.TaxGroupId);
                            if (LedgerDefModel.Result != null)
                            {
                                itemreq.AccountId = LedgerDefModel.Result.LedgerId;
                            }
                            else if (!Invoice.Cancelled)
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Account Not Configured for the item ", null);
                            }
                        }
                        InvoiceItemlist.Add(itemreq);
                    }
                    var offermanager = DependencyConfig.Resolve<IOfferManager>();


                    // One wallet payout entry per mapped line, with the organization and invoice
                    // date, is the input for the offer discount calculation.
                    List<WalletPayout> walletinfo = new List<WalletPayout>();
                    foreach (var item in InvoiceItemlist)
                    {
                        var wallet = new WalletPayout()
                        {
                            ItemId = item.ItemId,
                            Quantity = item.Quantity,
                            ContactId = req.OrganizationId,
                            InvoiceDate = Invoice.InvoiceDate
                        };
                        walletinfo.Add(wallet);
                    }
                    // Assessable value is the sum of (UnitPrice - DiscountAmount) * Quantity.
                    // Example: a line at 100 with 10 discount and quantity 2 plus a line at 50
                    // with quantity 1 gives 180 + 50 = 230.
                    decimal assesableamount=InvoiceItemlist.Select(x => ((x.UnitPrice-x.DiscountAmount)*x.Quantity)).Sum();
                    if (assesableamount < 0)
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "Invoice value should not be less than 0. ", null);
                    // An offer applies only when its payout is positive and not above the
                    // assessable value: a payout of 50 against 230 applies, 300 would not.
                    var offerinfo = await offermanager.GetDiscountsAsync(ActionRequest.FromRequest(request), walletinfo);
                    if (offerinfo.Result != null && offerinfo.Result.PayoutValue > 0 && assesableamount >= offerinfo.Result.PayoutValue)
                    {
                        var iteminfo = await itemManager.GetItemAsync(srequest, offerinfo.Result.ItemId);
                        if (iteminfo.Result != null)
                        {
                            // The offer becomes a whole-invoice fixed charge of type 2 posted to
                            // the offer item's account; it replaces any charges already on the
                            // request.
                            List<InvoiceCharge> Charges = new List<InvoiceCharge>();
                            Charges.Add(new InvoiceCharge()
                            {
                                InvoiceId = req.InvoiceId,
                                ChargeId = iteminfo.Result.ItemId,
                                ChargeTypeId = 2,
                                ApplyWhole = true,
                                Description = offerinfo.Result.ItemName,
                                FixedAmount = offerinfo.Result.PayoutValue,
                                LedgerId = iteminfo.Result.AccountId,
                                TotalAmount = offerinfo.Result.PayoutValue
                            });
                            req.InvoiceCharges = Charges;
                            expando.Add("isofferchargeapplied", true);
                        }

                        // The offer is also added as a line of quantity 1 and unit price 0 whose
                        // discount equals the payout, reusing the existing invoice line id when
                        // one is found.
                        long InvItemId = 0;
                        var invitem = await InvoiceManager.GetInvoiceItemAsync(srequest, req.InvoiceId, iteminfo.Result.ItemId);
                        if (invitem.Result != null)
                            InvItemId = invitem.Result.InvoiceItemId;

                        InvoiceItemlist.Add(new Galmelio.Transact.Invoices.Requests.InvoiceItem()
                        {
                            ItemId = iteminfo.Result.ItemId,
                            RowDiscount = offerinfo.Result.PayoutValue,
                            IsFoc = false,
                            MrpId = 0,
                            Quantity = 1,
                            UnitPrice = 0,
                            DiscountAmount = offerinfo.Result.PayoutValue,
                            InvoiceId = req.InvoiceId,
                            InvoiceItemId = InvItemId

                        });

                    }
                    //EB validation
                    var IsEnableSalesPipeline = await InvoiceManager.CheckIsEnableSalesPipelineAsync(srequest, InvoiceType.TaxInvoice, req.LobId, req.OrganizationId);
                    // When the sales pipeline is enabled for tax invoices of this LOB and
                    // organization, at least one EB entry is required.
                    if (IsEnableSalesPipeline.Result && (Invoice.Ebs == null || Invoice.Ebs.Count == 0))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "EB information is mandatory.", null);
                    }

                    var OrgManager = DependencyConfig.Resolve<IContactManager>();
                    if (Invoice.Ebs != null && Invoice.Ebs.Count > 0 && IsEnableSalesPipeline.Result)
                    {
                        // Each EB needs a name that matches a contact user name and a SKU that
                        // matches an item; the resolved ids and the invoice id are written back
                        // onto the payload objects before they are stored under "ebs".
                        foreach (var item in Invoice.Ebs)
                        {
                            if (string.IsNullOrEmpty(item.EBName))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "EBName is Required for EB " , null);
                            }
                            if (string.IsNullOrEmpty(item.SKU))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "SKU is Required for EB ", null);
                            }
                            var EbContact = await OrgManager.GetContactByUserNameAsync(srequest, item.EBName);
                            if (EbContact.Result != null)
                                item.EBContactId = EbContact.Result.ContactId;
                            else
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "EBName Not found for EB ", null);
                            var EbItem = await itemManager.GetItemBySKUAsync(srequest, item.SKU);
                            if (EbItem.Result != null)
                                item.ItemId = EbItem.Result.ItemId;
                            else
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "SKU " + item.SKU + " not found for EB " , null);
                            item.InvoiceId = req.InvoiceId;
                        }
                        expando.Add("ebs", Invoice.Ebs);
                    }

                    // A manager found for the LOB and ship-to address replaces the order's sales
                    // person, provided dcinfo holds no result.
                    var manager = await _ContactManager.GetManagerAsync(srequest, req.LobId, req.ShipToAddressId);
                    if (manager.Result != null && dcinfo.Result == null)
                    {
                        req.SalesPersonId = manager.Result.EmployeeId;
                    }

                    req.InvoiceItems = InvoiceItemlist;
                    // Header totals come straight from the payload, not from the mapped lines.
                    req.TotalAmount = Invoice.TotalAmount;
                    req.AssessableAmount = Invoice.AssessableAmount;
                    req.DiscountAmount = Invoice.DiscountAmount;

                    // Every public property of the request type is copied under its lowercased
                    // name; Add throws if a key already exists, so keys added earlier such as
                    // "ebs" or "isofferchargeapplied" must not equal a lowercased property name.
                    foreach (PropertyInfo propertyInfo in typeof(Galmelio.Transact.Invoices.Requests.Invoice).GetProperties())
                    {
                        object currentValue = propertyInfo.GetValue(req);
                        expando.Add(propertyInfo.Name.ToLower(), currentValue);
                    }
                    // The invoice number is moved to "journalno", and the journal and reference
                    // keys get fixed placeholder values.
                    expando.Remove("invoiceno");
                    expando["journalno"] = req.InvoiceNo;
                    expando["journalid"] = 0;
                    expando["journaldate"] = Invoice.InvoiceDate;
                    expando["waybillno"] = " ";
                    expando["refid"] = "0";
                    expando["systemnotes"] = " ";
                    // The type id and name are set after the properties were copied, so the
                    // lowercased keys keep the earlier values while the req object stored under
                    // "invoiceitem" carries the new ones.
                    req.InvoiceTypeId = (int)InvoiceType.TaxInvoice;
                    req.InvoiceTypeName = InvoiceType.TaxInvoice.ToString();
                    expando["refno"] = Invoice.RefNo;
                    // The whole request object, lines included, is stored under "invoiceitem" next
                    // to the flattened keys.
                    expando.Add("invoiceitem", req);
                    expando.Add("iscancelled", Invoice.Cancelled);
                    expando.Remove("stagename");
                    expando.Remove("VersionGuid");
                    // The output is marked as an integration record again for the form pipeline.
                    expando.Add("isintegration", true);
                    expando.Remove("__tablename");
                }
                FormActionResponse returnresponse = new FormActionResponse();
                // The dictionary was created as an ExpandoObject, so the cast keeps the object.
                returnresponse.Obj = expando as ExpandoObject;
                returnresponse.PkValue = pkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
            }
            else
            {
                FormActionResponse returnresponse = new FormActionResponse();
                // The model is returned as received; the as cast yields null if RequestObject is
                // not an ExpandoObject.
                returnresponse.Obj = model as ExpandoObject;
                returnresponse.PkValue = pkValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
            }
        }

        /// <summary>
        /// These are the apps the Action should be applied to.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.DcItemControl };
    }
}
