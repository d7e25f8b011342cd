/*
 * Handles the post-save step for an invoice form. If the request is flagged as cancelled, the
 * invoice is voided and nothing else runs. Otherwise each invoice term is bound to an existing
 * journal entry and saved. The items under each term are then priced, taxed and saved, and after
 * that a Dc record with its Dc items may be created or updated from the stored invoice items. The
 * rest of the run updates order quantities, invoice totals, flags, the fiscal year and return
 * stages, and saves any EB rows. The order of steps matters: items need the saved term ids, Dc
 * items need the saved Dc id, and the Dc items are built from invoice items read back from
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Opportunities.Infos;
using Galmelio.Transact.Opportunities.Requests;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Core.Helpers;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Helpers;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;

using OpportunityEB = Galmelio.Transact.Opportunities.Requests.OpportunityEB;
namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    /// Form action provider that implements IFormActionProvider. The properties below return fixed
    /// identifying values, and ExecuteAsync does all of the work.
    /// </summary>
    internal class InvoiceItemActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Returns a fixed type-name string. It is not derived from this class's real type, so
        /// renaming or moving the class leaves it unchanged.
        /// </summary>
        public string ControllerClass
        {
            get
            {
                return "Galmelio.Transact.Providers.ActionProviders.Invoices.InvoiceItemActionProvider";
            }
        }

        public string FormActionName
        {
            get
            {
                return "InvoiceItem";
            }
        }

        public string Description
        {
            get
            {
                return "InvoiceItem ActionProvider";
            }
        }

        /// <summary>
        /// Identifies this provider by the Actions.InvoiceItem key.
        /// </summary>
        public UniqueKey UniqueId
        {
            get
            {
                return Actions.InvoiceItem;
            }
        }

        /// <summary>
        /// Always returns the constant 2.
        /// </summary>
        public int ActionType
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Runs the whole invoice post-save flow against the managers resolved from
        /// DependencyConfig. On success it returns Obj set to the original request object and
        /// PkValue set to the provider's DefaultPKValue. When any manager call reports an error, it
        /// returns at once with that status and message. It does not undo the terms, items, Dc rows
        /// or updates this method already wrote before that point.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            IVoucherManager journalManager = DependencyConfig.Resolve<IVoucherManager>();
            // ExpandoObject implements IDictionary<string, object>, so this cast lets the
            // submitted fields be read by key name.
            IDictionary<string, object> dictObj = obj;
            // Starts as the success response. Only the void path and the final return hand it
            // back; every failure path builds a new response instead.
            ActionResponse<FormActionResponse> controlResult = new ActionResponse<FormActionResponse>()
            {
                Result = new FormActionResponse()
            };
            // RequestObject must hold "DocParameters" as a List<DocParameter> and "RequestObj" as
            // an ExpandoObject. A missing key throws KeyNotFoundException and a wrong type throws
            // InvalidCastException.
            List<DocParameter> docParameters = (List<DocParameter>)dictObj["DocParameters"];
            ExpandoObject obj1 = (ExpandoObject)dictObj["RequestObj"];
            object parameters = "";
            // req1 is the inner request. The flags "iscancelled", "iscalculatedrow",
            // "isschedulerinvoice" and "ebs" are tested mostly by whether the key is present, not
            // by its value.
            IDictionary<string, object> req1 = obj1;
            IInvoiceManager invManager = DependencyConfig.Resolve<IInvoiceManager>();
            // Void path. When "iscancelled" parses as true, the invoice named by "invoiceid" is
            // voided and success is returned, so terms, items, Dc and order quantities are all
            // left alone. Convert.ToBoolean on a string accepts only "true" or "false" in any
            // case; text such as "1" throws FormatException.
            if (req1.ContainsKey("iscancelled"))
            {
                if (Convert.ToBoolean(req1["iscancelled"].ToString()))
                {
                    await invManager.VoidInvoiceAsync(request, Convert.ToInt64(req1["invoiceid"].ToString()));
                    return controlResult;
                }
            }
            // Convert.ChangeType hands back the value unchanged when it is already of the target
            // type. Otherwise it needs IConvertible, so "invoiceitem" must already hold a requests
            // Invoice instance.
            object dt = Convert.ChangeType(req1["invoiceitem"], typeof(Galmelio.Transact.Invoices.Requests.Invoice));
            Galmelio.Transact.Invoices.Requests.Invoice Invobj = (Galmelio.Transact.Invoices.Requests.Invoice)dt;
            DocParameter contactinfo = docParameters.Find(x => x.DocType == "galmeliotransact_invoices");
            IContactDetailManager conDetailManager = DependencyConfig.Resolve<IContactDetailManager>();
            IVoucherManager jrManager = DependencyConfig.Resolve<IVoucherManager>();
            ITaxManager taxmanager = DependencyConfig.Resolve<ITaxManager>();
            IStageManager _stageManager = DependencyConfig.Resolve<IStageManager>();
            IInvoiceManager _invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            // srequest is the read-side context used for every lookup. The original request is
            // passed to every save, update and delete.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            // The term-and-item stage runs only when the invoice has at least one term, and
            // InvoiceTerms must not be null. Items whose account and tax group match no term are
            // not saved in this stage.
            if (Invobj.InvoiceTerms.Count > 0)
            {
                decimal totalTax = 0m;
                decimal totalAmount = 0m;
                for (int k = 0; k < Invobj.InvoiceTerms.Count; k++)
                {
                    Galmelio.Transact.Invoices.Requests.InvoiceTerm invTerm = Invobj.InvoiceTerms[k];
                    // The journal entry for this invoice, account and tax group supplies the
                    // term's id, so every term has to map onto an existing entry. If one is
                    // missing, the method returns error "1", and terms already saved earlier in
                    // this loop stay saved.
                    SelectResponse<JournalEntry> jrEntry = await jrManager.GetJournalEntryAsync(srequest, Invobj.InvoiceId, invTerm.AccountId, invTerm.TaxGroupId, "");
                    if (jrEntry.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Journal entry not found.");
                    }
                    invTerm.InvoiceTermId = jrEntry.Result.JournalEntryId;
                    invTerm.InvoiceId = Invobj.InvoiceId;
                    totalTax += invTerm.TaxAmount;
                    totalAmount += invTerm.TotalAmount;
                    // The adjustment is added after totalAmount has taken the term's amount, so
                    // the running total leaves it out. For example, TotalAmount 100 with an
                    // adjustment of 5 saves the term at 105 while adding 100 to totalAmount.
                    if (invTerm.AssesableAdjustment != decimal.Zero)
                        invTerm.TotalAmount += invTerm.AssesableAdjustment;

                    var subResult = await invManager.SaveInvoiceTermAsync(request, invTerm);
                    if (subResult.Status == ResponseStatus.Error)
                    {
                        return new ActionResponse<FormActionResponse>()
                        {
                            Status = subResult.Status,
                            Message = subResult.Message
                        };
                    }
                    // The saved term is read back so that its stored LedgerId and TaxGroupId pick
                    // out the items that belong to it.
                    var term = await invManager.GetInvoiceTermAsync(srequest, subResult.Result.InvoiceTermId);
                    if (term.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "An exception occur while getting invoiceterm data");

                    }
                    // Items join a term when AccountId equals the term's LedgerId and TaxGroupId
                    // matches. The query is lazy, so Count() and ElementAt(j) scan InvoiceItems
                    // again on each pass. The indexing stays stable because the loop never changes
                    // AccountId or TaxGroupId.
                    var invItemList = Invobj.InvoiceItems.Where(x => x.AccountId == term.Result.LedgerId && x.TaxGroupId == term.Result.TaxGroupId);

                    for (int j = 0; j < invItemList.Count(); j++)
                    {
                        Galmelio.Transact.Invoices.Requests.InvoiceItem item = invItemList.ElementAt(j);
                        // The assessable amount is UnitPrice × Quantity, rounded away from zero at
                        // the precision srequest carries. With two places, 12.345 × 3 = 37.035
                        // becomes 37.04.
                        decimal itemAssesableAmount = RoundHelper.AwayFromZero(srequest, item.UnitPrice * item.Quantity);
                        // The row total adds excise and subtracts the row discount, then rounds.
                        // For example, 37.04 + 2 − 4 = 35.04.
                        decimal rowTotal = RoundHelper.AwayFromZero(srequest, itemAssesableAmount + item.ExciseAmount - item.RowDiscount);
                        item.InvoiceTermId = term.Result.InvoiceTermId;
                        // When "iscalculatedrow" is present, the RowTotal sent by the client is
                        // kept; otherwise the value computed above replaces it.
                        if (req1.ContainsKey("iscalculatedrow")) item.RowTotal = item.RowTotal; else item.RowTotal = rowTotal;
                        item.InvoiceId = Invobj.InvoiceId;
                        // Sets the invoice's type name from the InvoiceType enum on every item
                        // pass. An id with no named member turns into its number as text.
                        Invobj.InvoiceTypeName = Convert.ToString(((InvoiceType)Invobj.InvoiceTypeId));
                        item.InvoiceType = (InvoiceType)Invobj.InvoiceTypeId;
                        // Each save gives the item a new VersionGuid.
                        item.VersionGuid = System.Guid.NewGuid().ToString();
                        // With a separate discount account, CalculatedPrice is the row total
                        // including excise; otherwise it is the assessable amount less the
                        // discount, without excise. Using the numbers above, that gives 35.04
                        // versus 33.04.
                        if (Invobj.IsSeperateDiscountAccount)
                        {
                            item.CalculatedPrice = item.RowTotal;
                        }
                        else
                        {
                            item.CalculatedPrice = RoundHelper.AwayFromZero(srequest, itemAssesableAmount - item.RowDiscount);
                        }
                        // TotalDiscountValue is always the assessable amount less the row
                        // discount, whichever discount-account setting applies.
                        item.TotalDiscountValue = RoundHelper.AwayFromZero(srequest, itemAssesableAmount - item.RowDiscount);
                        // Tax is worked out on the item's TotalAmount less
                        // AdditionalDiscountValue, not on the row total computed above. The call
                        // also passes the quantity, the inclusive flag, the invoice date and the
                        // branch.
                        SelectResponse<List<AmountTax>> amountTaxList = await taxmanager.GetTaxAmountAsync(srequest, item.TaxGroupId, item.TotalAmount - item.AdditionalDiscountValue, item.Quantity, Invobj.IsTaxInclusive, false, Invobj.InvoiceDate, Invobj.BranchId);
                        if (amountTaxList.Result != null && amountTaxList.Result.Count > 0)
                        {
                            // Copies the tax lines in order into slots 1 to 5. A sixth or later
                            // line is dropped, and with fewer lines the remaining slots keep
                            // whatever the item already held.
                            for (int i = 1; i <= amountTaxList.Result.Count; i++)
                            {
                                if (i == 1)
                                {
                                    item.Tax1Amount = amountTaxList.Result[i - 1].TaxAmount;
                                    item.Tax1Name = amountTaxList.Result[i - 1].TaxCodeName;
                                }
                                else if (i == 2)
                                {
                                    item.Tax2Amount = amountTaxList.Result[i - 1].TaxAmount;
                                    item.Tax2Name = amountTaxList.Result[i - 1].TaxCodeName;
                                }
                                else if (i == 3)
                                {
                                    item.Tax3Amount = amountTaxList.Result[i - 1].TaxAmount;
                                    item.Tax3Name = amountTaxList.Result[i - 1].TaxCodeName;
                                }
                                else if (i == 4)
                                {
                                    item.Tax4Amount = amountTaxList.Result[i - 1].TaxAmount;
                                    item.Tax4Name = amountTaxList.Result[i - 1].TaxCodeName;
                                }
                                else if (i == 5)
                                {
                                    item.Tax5Amount = amountTaxList.Result[i - 1].TaxAmount;
                                    item.Tax5Name = amountTaxList.Result[i - 1].TaxCodeName;
                                }
                            }
                        }
                        // Saves the item together with the raw request object. An error stops the
                        // run, but items and terms saved before it stay saved.
                        var itmResult = await invManager.SaveInvoiceItemAsync(request, item, req1 as ExpandoObject);
                        var rinfo = (object)itmResult.Result as IEnumerable<Galmelio.Transact.Invoices.Infos.Invoice>;
                        var rdata = (object)rinfo as Galmelio.Transact.Invoices.Infos.Invoice;
                        if (itmResult.Status == ResponseStatus.Error)
                        {
                            return new ActionResponse<FormActionResponse>()
                            {
                                Status = itmResult.Status,
                                Message = itmResult.Message
                            };
                        }
                        Galmelio.Transact.Invoices.Infos.InvoiceItem invItem = itmResult.Result;
                        
                    }
                }
            }

            // For invoice types other than 1 to 4, the Dc type and all four addresses stay 0.
            int dcTypeId = 0;
            long shipFromAddressId = 0;
            long shipToAddressId = 0;
            long billFromAddressId = 0;
            long billToAddressId = 0;
            // Types 1 and 4 produce Dc type 2 with the addresses as given. Types 2 and 3 produce
            // Dc type 1 with from and to swapped. For example, a type 2 invoice with ShipFrom 10
            // and ShipTo 20 gives the Dc ship-from 20 and ship-to 10.
            if (Invobj.InvoiceTypeId == 1 || Invobj.InvoiceTypeId == 4)
            {// Sales || Purchase Return
                dcTypeId = 2;
                shipFromAddressId = Invobj.ShipFromAddressId;
                billFromAddressId = Invobj.BillFromAddressId;
                billToAddressId = Invobj.BillToAddressId;
                shipToAddressId = Invobj.ShipToAddressId;
            }
            else if (Invobj.InvoiceTypeId == 2 || Invobj.InvoiceTypeId == 3)
            {// Purchase || Sales Return
                dcTypeId = 1;
                shipFromAddressId = Invobj.ShipToAddressId;
                billFromAddressId = Invobj.BillToAddressId;
                billToAddressId = Invobj.BillFromAddressId;
                shipToAddressId = Invobj.ShipFromAddressId;

            }


            // Starts true, so an order with no settings row, or an invoice with no order, keeps
            // automatic Dc creation on.
            bool autoDc = true;
            IOrderManager ordManager = DependencyConfig.Resolve<IOrderManager>();
            IDcManager dcManager = DependencyConfig.Resolve<IDcManager>();
            if (Invobj.OrderId != 0)
            {
                // With "Invoice First" or "No Preferences" and no Dc yet on the invoice,
                // auto-create applies when AutoCreate is set or the setting is "No Preferences".
                // Any other setting, or an existing DcId, turns it off. For example, "Invoice
                // First" with AutoCreate false and DcId 0 gives false.
                SelectResponse<OrderSettings> ordersettinginfo = await ordManager.GetOrderSettingsAsync(srequest, Invobj.OrderId);
                if (ordersettinginfo.Result != null)
                {
                    string settingValue = ordersettinginfo.Result.SettingValue;
                    if ((settingValue == "Invoice First" || settingValue == "No Preferences") && Invobj.DcId == 0)
                    {
                        if (ordersettinginfo.Result.AutoCreate || settingValue == "No Preferences")
                            autoDc = true;
                        else
                            autoDc = false;
                    }
                    else
                    {
                        autoDc = false;
                    }

                }
            }

            bool IsSystemLock = false;
            // Types 3 and 4 force autoDc on and mark the Dc as system-locked, whatever the order
            // settings said.
            if (Invobj.InvoiceTypeId == 3 || Invobj.InvoiceTypeId == 4)
            {
                autoDc = true;
                IsSystemLock = true;
            }
            // Order-linked path. It needs an order, and no "isschedulerinvoice" key, and either
            // autoDc or the presence of "iscalculatedrow". Scheduler-flagged invoices never build
            // a Dc here.
            if ((autoDc && Invobj.OrderId != 0 && !(req1.ContainsKey("isschedulerinvoice")))
                || (Invobj.OrderId != 0 && req1.ContainsKey("iscalculatedrow") && !(req1.ContainsKey("isschedulerinvoice"))))
            {
                // The order must exist, because its Result is read without a check. Orders of type
                // 5 or 6, and invoices without an item list, skip the Dc work.
                SelectResponse<Galmelio.Transact.Orders.Infos.Order> orderInfo = await ordManager.GetOrderAsync(srequest, Invobj.OrderId);
                if (orderInfo.Result.OrderTypeId != 5 && orderInfo.Result.OrderTypeId != 6 && Invobj.InvoiceItems != null) //serviceorder
                {
                    // DcId carries the invoice's current Dc id, or 0 when it has none. A ship
                    // address of 0 falls back to the order's ShippingAddressId on both the from
                    // side and the to side. The status is fixed at 3 and LRDate is stamped in UTC.
                    Galmelio.Transact.Inventory.Requests.Dc dcReq = new Galmelio.Transact.Inventory.Requests.Dc()
                    {
                        DcDate = Invobj.InvoiceDate,
                        SeriesId = 0,
                        DcId = Invobj.DcId,
                        DcStatusId = 3,
                        OrderId = Invobj.OrderId,
                        ShipperRefNo = Invobj.ShipperRefNo,
                        ShipperId = Invobj.ShipperId,
                        ShipperContactPerson = Invobj.ShipperContactPerson,
                        ShipperContactNo = Invobj.ShipperContactNo,
                        ShipmentDate = Invobj.ShipmentDate,
                        ShipmentDueDate = Invobj.ShipmentDueDate,
                        ShipFromAddressId = (shipFromAddressId == 0 ? orderInfo.Result.ShippingAddressId : shipFromAddressId),
                        ShipToAddressId = (shipToAddressId == 0 ? orderInfo.Result.ShippingAddressId : shipToAddressId),
                        LRDate = System.DateTime.UtcNow,
                        DcTypeId = dcTypeId,
                        LobId = Invobj.LobId,
                        SpocId = Invobj.OrgContactId,
                        SalesPersonId = Invobj.SalesPersonId,
                        BillFromAddressId = billFromAddressId,
                        BillToAddressId = billToAddressId,
                        CompanyId = orderInfo.Result.CompanyId,
                        OrgContactId = Invobj.OrgContactId,
                        IsSplitDc = false,
                        RefNo = Invobj.RefNo,
                        OrganizationId = Invobj.OrganizationId,
                        IsSystemLock = IsSystemLock 
                    };
                    // Because type 1 has already swapped its addresses, ShipBranchId ends up as
                    // the invoice's own ShipFromAddressId in both branches. Dc type 0 goes to the
                    // else branch.
                    if (dcTypeId == 2 || dcTypeId == 4)
                    {
                        dcReq.ShipBranchId = shipFromAddressId == 0 ? orderInfo.Result.ShippingAddressId : shipFromAddressId;
                        dcReq.ShipAddressId = shipToAddressId==0? orderInfo.Result.ShippingAddressId : shipToAddressId;
                    }
                    else
                    {
                        dcReq.ShipBranchId = shipToAddressId == 0 ? orderInfo.Result.ShippingAddressId : shipToAddressId;
                        dcReq.ShipAddressId = shipFromAddressId == 0? orderInfo.Result.ShippingAddressId: shipFromAddressId;
                    }

                    // The Dc is saved before its items because every Dc item, and the invoice's
                    // dcid column, needs the saved DcId.
                    ActionResponse<Galmelio.Transact.Inventory.Infos.Dc> dcResult = await dcManager.SaveDcAsync(request, dcReq);
                    if (dcResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(dcResult.Status.ToString(), dcResult.Message.ToString());
                    }

                    Galmelio.Transact.Inventory.Infos.Dc dcInfo = dcResult.Result;
                    // The Dc's current items are read once, before any save. They supply existing
                    // DcItemIds and, for recalculated rows, the list of candidates for deletion.
                    SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dcitems = await dcManager.GetDcItemsbydcIdAsync(srequest, dcInfo.DcId);

                    // The items are read back from storage rather than taken from Invobj, so the
                    // ids are the ones saved above. Each item is then fetched again on its own to
                    // get its InventoryTypeId, and types 5, 6 and 7 are left out of the Dc.
                    SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>> InvoiceItems = await invManager.GetInvoiceItemsAsync(srequest, Invobj.InvoiceId);
                    List<Galmelio.Transact.Inventory.Requests.DcItem> dcItemReqList = new List<Galmelio.Transact.Inventory.Requests.DcItem>();
                    foreach (var invItem in InvoiceItems.Result)
                    {
                        SelectResponse<Galmelio.Transact.Invoices.Infos.InvoiceItem> InvoiceItem = await invManager.GetInvoiceItemAsync(srequest, invItem.InvoiceItemId);
                        if (InvoiceItem.Result.InventoryTypeId != 5 && InvoiceItem.Result.InventoryTypeId != 6 && InvoiceItem.Result.InventoryTypeId != 7)
                        {
                            // A return line with no order item takes one from the invoice item it
                            // refers to. Failing that, it takes the first order item in the order
                            // with the same ItemId, and the order item list must not be null. The
                            // change is made on the listed object, so the deletion check further
                            // down sees it.
                            if ((Invobj.InvoiceTypeId == 3 || Invobj.InvoiceTypeId == 4) && invItem.OrderItemId == 0)
                            {
                                //if Invoice Return from Direct Invoice Need to get the Orderitem
                                IOrderManager ordermanager = DependencyConfig.Resolve<IOrderManager>();
                                SelectResponse<Galmelio.Transact.Invoices.Infos.InvoiceItem> Orderitemino = await invManager.GetInvoiceItemAsync(srequest, invItem.RefInvoiceItemId);
                                if (Orderitemino.Result != null)
                                {
                                    invItem.OrderItemId = Orderitemino.Result.OrderItemId;
                                }
                                else
                                {
                                    SelectResponse<List<Galmelio.Transact.Orders.Infos.OrderItem>> orderinfo = await ordermanager.GetOrderItemsAsync(srequest, Invobj.OrderId, invItem.ItemId);
                                    if (orderinfo.Result.Count > 0)
                                    {
                                        invItem.OrderItemId = orderinfo.Result[0].OrderItemId;
                                    }
                                }
                            }

                            // An invoice item whose order item already has a Dc item reuses the
                            // first such DcItemId; otherwise 0 is sent.
                            Galmelio.Transact.Inventory.Infos.DcItem selected = dcitems.Result.Where(dcitem => dcitem.OrderItemId == invItem.OrderItemId).FirstOrDefault();
                            long dcitemid = 0;
                            if (selected != null)
                                dcitemid = selected.DcItemId;

                            Galmelio.Transact.Inventory.Requests.DcItem dcItemReq = new Galmelio.Transact.Inventory.Requests.DcItem()
                            {
                                OrderItemId = invItem.OrderItemId,
                                ParentId = 0,
                                DcId = dcInfo.DcId,
                                DcItemId = dcitemid,
                                MrpId = invItem.MrpId,
                                BatchId = invItem.BatchId,
                                ItemId = invItem.ItemId

                            };
                            
                            // Dc type 1 fills the In_ quantities, and any other type fills the
                            // Out_ quantities. Either way the full invoice quantity counts as
                            // delivered and damaged is 0.
                            if (dcTypeId == 1)
                            {
                                dcItemReq.In_Quantity = invItem.Quantity;
                                dcItemReq.In_DeliveredQty = invItem.Quantity;
                                dcItemReq.In_DamagedQty = 0;
                            }
                            else
                            {
                                dcItemReq.Out_Quantity = invItem.Quantity;
                                dcItemReq.Out_DeliveredQty = invItem.Quantity;
                                dcItemReq.Out_DamagedQty = 0;
                            }
                            dcItemReq.DamagedQty = 0;
                            dcItemReq.DcTypeId = dcInfo.DcTypeId;
                            dcItemReq.IsDirectDc = true;
                            dcItemReq.Quantity = invItem.Quantity;
                            dcItemReq.DeliveredQty = invItem.Quantity;
                            // The branch is the Dc ship-from address, except that a saved Dc of
                            // type 1 uses the ship-to address.
                            dcItemReq.BranchId = dcReq.ShipFromAddressId;
                            dcItemReq.LobId = dcInfo.LobId;
                            if (dcItemReq.DcTypeId == 1)
                                dcItemReq.BranchId = dcReq.ShipToAddressId;
                            dcItemReq.AutoCreateDC = autoDc;
                            dcItemReq.OrderId = Invobj.OrderId;
                            dcItemReq.InvoiceId = Invobj.InvoiceId;
                            dcItemReq.UPrice = invItem.UnitPrice;
                            dcItemReqList.Add(dcItemReq);
                        }
                    }
                    // All Dc items go in one call. If every item was skipped, an empty list is
                    // still sent.
                    ActionResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dcItemResult = await dcManager.SaveDcItemAsync(request, dcItemReqList);
                    if (dcItemResult.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(dcItemResult.Status.ToString(), dcItemResult.Message.ToString());
                    }
                    if(dcInfo != null)
                    {
                        // Writes the new Dc id onto the invoice row. The Dc status is refreshed
                        // only after the items are saved.
                        Update upadte = new Update("galmeliotransact_invoices")
                                     .Value("dcid", dcInfo.DcId)
                                     .Where(Exp.Eq("invoiceid", Invobj.InvoiceId));
                        await BaseManager._repository.ExecuteAsync(request, upadte);
                         await dcManager._UpdateDcStatusAsync(request,dcInfo.DcId);
                    }
                    // For recalculated rows, Dc items whose OrderItemId is no longer among the
                    // invoice items' order items are deleted. For example, if the Dc covers order
                    // items 11, 12 and 13 and the invoice now has only 11 and 12, the Dc item for
                    // 13 is removed. Invoice items skipped for their inventory type still count as
                    // present.
                    if (req1.ContainsKey("iscalculatedrow"))
                    {
                        HashSet<long> OrderItemIds = new HashSet<long>(InvoiceItems.Result.Select(s => s.OrderItemId));
                        List<Galmelio.Transact.Inventory.Infos.DcItem> result = dcitems.Result.Where(m => !OrderItemIds.Contains(m.OrderItemId)).ToList();
                        if (result.Count > 0)
                        {
                            foreach (Galmelio.Transact.Inventory.Infos.DcItem item in result)
                            {
                                await dcManager.DeleteDcItemAsync(request, item.DcItemId, true);
                            }
                        }
                    }
                    // Delivered quantities on the order are recomputed once all Dc changes are
                    // done.
                    await ordManager.Update_DeliveredQtyAsync(request, Invobj.OrderId);
                }
            }
            else if(Invobj.OrderId==0 && Invobj.AutoDc && !(req1.ContainsKey("iscalculatedrow")))
                {
                // InvoiceItems must not be null. Types 6 and 7 are left out, and unlike the order
                // path, addresses of 0 get no fallback.
                if (Invobj.InvoiceItems.Count > 0 && Invobj.InvoiceTypeId != 7 && Invobj.InvoiceTypeId != 6)//credit note or debit note
                   {
                            Galmelio.Transact.Inventory.Requests.Dc dcReq = new Galmelio.Transact.Inventory.Requests.Dc()
                            {
                                DcDate = Invobj.InvoiceDate,
                                SeriesId = 0,
                                DcId = Invobj.DcId,
                                DcStatusId = 3,
                                OrderId = Invobj.OrderId,
                                ShipperRefNo = Invobj.ShipperRefNo,
                                ShipperId = Invobj.ShipperId,
                                ShipperContactPerson = Invobj.ShipperContactPerson,
                                ShipperContactNo = Invobj.ShipperContactNo,
                                ShipmentDate = Invobj.ShipmentDate,
                                ShipmentDueDate = Invobj.ShipmentDueDate,
                                ShipFromAddressId = shipFromAddressId,
                                ShipToAddressId = shipToAddressId,
                                LRDate = System.DateTime.UtcNow,
                                DcTypeId = dcTypeId,
                                LobId = Invobj.LobId,
                                OrgContactId = Invobj.OrgContactId,
                                SpocId = Invobj.OrgContactId,
                                SalesPersonId = Invobj.SalesPersonId,
                                BillFromAddressId = billFromAddressId,
                                BillToAddressId = billToAddressId,
                                RefNo = Invobj.RefNo,
                                OrganizationId = Invobj.OrganizationId,
                                IsSystemLock = IsSystemLock
                            };
                            // The Dc's CompanyId comes from the invoice branch. If the branch is
                            // not found, CompanyId is left unset.
                            ICompanyManager companymanager = DependencyConfig.Resolve<ICompanyManager>();
                            SelectResponse<Branch> BranchInfo = await companymanager.GetBranchAsync(srequest, Invobj.BranchId);
                            if (BranchInfo.Result != null)
                            {
                                dcReq.CompanyId = BranchInfo.Result.CompanyId;
                            }
                            if (dcTypeId == 2 || dcTypeId == 4)
                            {
                                dcReq.ShipBranchId = shipFromAddressId;
                                dcReq.ShipAddressId = shipToAddressId;
                            }
                            else
                            {
                                dcReq.ShipBranchId = shipToAddressId;
                    dcReq.ShipAddressId = shipFromAddressId;
                            }
                            // On failure this returns the Dc save's status and message with a null
                            // Result.
                            ActionResponse<Galmelio.Transact.Inventory.Infos.Dc> dcResult = await dcManager.SaveDcAsync(request, dcReq);
                            if (dcResult.Status == ResponseStatus.Error)
                    {
                        return new ActionResponse<FormActionResponse>()
                        {
                            Message = dcResult.Message,
                            Status = dcResult.Status,
                            Result = null
                        };

                    }
                            Galmelio.Transact.Inventory.Infos.Dc dcInfo = dcResult.Result;
                            SelectResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dcitems = await dcManager.GetDcItemsbydcIdAsync(srequest, dcInfo.DcId);


                            SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>> InvoiceItems = await invManager.GetInvoiceItemsAsync(srequest, Invobj.InvoiceId);
                            List<Galmelio.Transact.Inventory.Requests.DcItem> Dcitemlist = new List<Galmelio.Transact.Inventory.Requests.DcItem>();
                            foreach (var invItem in InvoiceItems.Result)
                    {
                        if (invItem.InventoryTypeId != 5 && invItem.InventoryTypeId != 6 && invItem.InventoryTypeId != 7)
                            {
                                long dcitemid = 0;
                                // Without an order, an existing Dc item is matched by the invoice
                                // item's DcItemId instead of by order item.
                                if (dcitems.Result.Count > 0)
                                {
                                    Galmelio.Transact.Inventory.Infos.DcItem selected = dcitems.Result.Where(dcitem => dcitem.DcItemId==invItem.DcItemId).FirstOrDefault();
                                    if (selected!=null)
                                        dcitemid = selected.DcItemId;
                                }
                                Galmelio.Transact.Inventory.Requests.DcItem dcItemReq = new Galmelio.Transact.Inventory.Requests.DcItem()
                                {
                                    OrderItemId = invItem.OrderItemId,
                                    ParentId = 0,
                                    DcId = dcInfo.DcId,
                                    DcItemId = dcitemid,
                                    MrpId = invItem.MrpId,
                                    BatchId = invItem.BatchId,
                                    ItemId = invItem.ItemId
                                };
                                if (dcTypeId == 1)
                                {
                                    dcItemReq.In_Quantity = invItem.Quantity;
                                    dcItemReq.In_DeliveredQty = invItem.Quantity;
                                    dcItemReq.In_DamagedQty = 0;
                                }
                                else
                                {
                                    dcItemReq.Out_Quantity = invItem.Quantity;
                                    dcItemReq.Out_DeliveredQty = invItem.Quantity;
                                    dcItemReq.Out_DamagedQty = 0;
                                }
                                dcItemReq.DcTypeId = dcInfo.DcTypeId;
                                dcItemReq.IsDirectDc = true;
                                dcItemReq.Quantity = invItem.Quantity;
                                dcItemReq.DeliveredQty = invItem.Quantity;
                                dcItemReq.BranchId = dcReq.ShipFromAddressId;
                                dcItemReq.LobId = dcInfo.LobId;
                                // Only this path links each Dc item back to its invoice item.
                                dcItemReq.InvoiceItemId = invItem.InvoiceItemId;

                                // Each item is looked up for its pack data, and the lookup must
                                // return an item.
                                Galmelio.Transact.Inventory.Managers.IItemManager itemmng = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IItemManager>();
                                SelectResponse<Galmelio.Transact.Inventory.Infos.Item> iteminfo = await itemmng.GetItemAsync(srequest, invItem.ItemId);
                                // Packs is the delivered quantity divided by pack size × pack
                                // count, truncated to whole packs. For example, 25
                                // / (5 × 2) = 2.5 gives 2 packs, and 35 / 10 = 3.5 gives 3. A pack
                                // size or pack count of 0 divides by zero and throws.
                                dcItemReq.Packs = Convert.ToInt32(Math.Truncate(dcItemReq.DeliveredQty / (iteminfo.Result.PackSize * iteminfo.Result.PackCount)));
                                // Pieces is what is left over after the packs, measured in
                                // pack-size units. For example, 25 − 2 × 10 = 5, and 5 / 5 = 1
                                // piece. Since Packs is truncated, the result is not negative: 35 − 30
                                // = 5 gives 1.
                                dcItemReq.Pieces = (int)Math.Round((Convert.ToDecimal(dcItemReq.DeliveredQty) - dcItemReq.Packs * iteminfo.Result.PackCount * iteminfo.Result.PackSize) / iteminfo.Result.PackSize, 0);

                                if (dcItemReq.DcTypeId == 1)
                                    dcItemReq.BranchId = dcReq.ShipToAddressId;
                                // Auto-create follows the invoice's own flag here, and the Dc
                                // items carry no order.
                                dcItemReq.AutoCreateDC = Invobj.AutoDc;
                                dcItemReq.OrderId = 0;
                                dcItemReq.InvoiceId = Invobj.InvoiceId;
                                dcItemReq.UPrice = invItem.UnitPrice;
                                Dcitemlist.Add(dcItemReq);
                            }
                    }
                    // Same order as the order path: save the items, then write dcid onto the
                    // invoice and refresh the Dc status.
                    ActionResponse<List<Galmelio.Transact.Inventory.Infos.DcItem>> dcitemres = await dcManager.SaveDcItemAsync(request, Dcitemlist);

                    if (dcitemres.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(dcitemres.Status.ToString(), dcitemres.Message.ToString());
                    }
                    if(dcInfo != null)
                    {
                        Update upadte = new Update("galmeliotransact_invoices")
                                     .Value("dcid", dcInfo.DcId)
                                     .Where(Exp.Eq("invoiceid", Invobj.InvoiceId));
                        await BaseManager._repository.ExecuteAsync(request, upadte);
                        await dcManager._UpdateDcStatusAsync(request,dcInfo.DcId);
                    }
                        
                    }
            }
            // Return types that are linked to an order update the order's returned quantity. The
            // outcome of that call is not checked.
            if (Invobj.InvoiceTypeId == 3 || Invobj.InvoiceTypeId == 4)
            {
                if (Invobj.OrderId != 0)
                {
                    await ordManager.UpdateReturnedQtyAsync(request, Invobj.OrderId);
                }

            }
            // Other order-linked invoices update the invoiced quantity. An error stops the run
            // after the Dc work has already been written.
            if (Invobj.OrderId != 0 && Invobj.InvoiceTypeId != 3 && Invobj.InvoiceTypeId != 4)
            {
                ActionResponse<Galmelio.Transact.Orders.Infos.Order> updateresult = await ordManager.UpdateInvoicedQtyAsync(request, Invobj.OrderId);
                if (updateresult.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse(updateresult.Status.ToString(), updateresult.Message.ToString());
                }

            }
            // Refreshes the Dc id that came in with the request, unless the invoice is
            // scheduler-flagged. A Dc created in this run has already been refreshed above.
            if (Invobj.DcId != 0 && !(req1.ContainsKey("isschedulerinvoice")))
                await dcManager._UpdateDcStatusAsync(request, Invobj.DcId);


            // Invoice totals are recomputed unless the rows were sent pre-calculated.
            if (!(req1.ContainsKey("iscalculatedrow")))
                await invManager.RefreshInvoiceTotalsAsync(request, Invobj.InvoiceId);
            //Table update
            
            if(Invobj.InvoiceTypeId == 1 || Invobj.InvoiceTypeId == 2)
            {
                IContactManager orgnizationmanager = DependencyConfig.Resolve<IContactManager>();
                SelectResponse<Galmelio.CRM.Contacts.Infos.Organization> Organizationinfo = await orgnizationmanager.GetOrganizationAsync(srequest,Invobj.OrganizationId);
                if(Organizationinfo.Result!=null && Organizationinfo.Result.IsBranch)
                {
                    Update upadte = new Update("galmeliotransact_invoices")
                                     .Value("istransferinvoice", true)
                                     .Where(Exp.Eq("invoiceid", Invobj.InvoiceId));
                    await BaseManager._repository.ExecuteAsync(request, upadte);
                }

            }


            //fiscalyearid
            IPartitionManager _partitionManager = DependencyConfig.Resolve<IPartitionManager>();
            // Finds the partition that covers the invoice date and writes its RefId as
            // fiscalyearid onto the journal row whose journalid equals the invoice id. When no
            // partition is found, nothing is written.
            SelectResponse<Partition> ficsalyearinfo = await _partitionManager.GetPartitionByPartitionDateAsync(srequest,Invobj.InvoiceDate);
            if(ficsalyearinfo.Result!=null)
            {
                long fiscalyearid = ficsalyearinfo.Result.RefId;
                 Update upadte = new Update("galmeliotransact_journals")
                                     .Value("fiscalyearid", fiscalyearid)
                                     .Where(Exp.Eq("journalid", Invobj.InvoiceId));
                await BaseManager._repository.ExecuteAsync(request, upadte);
            }

            // Clears signedpath and stores the final autoDc value, after the order settings and
            // the return override, for every invoice with a nonzero id.
            if (Invobj.InvoiceId != 0)
            {
                Dictionary<string, object> _values = new Dictionary<string, object>()
                     {
                         {"signedpath","" },
                         {"autodc",autoDc }
                     };
                Update updatesingedpath = new Update("galmeliotransact_invoices")
                                     .Values(_values)
                                     .Where(Exp.Eq("invoiceid", Invobj.InvoiceId));
                await BaseManager._repository.ExecuteAsync(request, updatesingedpath);
            }
            if (Invobj.InvoiceId != 0)
            {
                // The saved invoice must be found. For return types 3 and 4 with a referenced
                // invoice, the stage of that referenced invoice is updated.
                SelectResponse<Galmelio.Transact.Invoices.Infos.Invoice> SalesreturnInvoiceInfo = await _invoiceManager.GetInvoiceAsync(srequest, Invobj.InvoiceId);
                if ((Invobj.InvoiceTypeId == 3 || Invobj.InvoiceTypeId == 4) && SalesreturnInvoiceInfo.Result.RefInvoiceId != 0)
                {
                    SelectResponse<Galmelio.Transact.Invoices.Infos.Invoice> SalesInvoiceInfo = await _invoiceManager.GetInvoiceAsync(srequest, SalesreturnInvoiceInfo.Result.RefInvoiceId);
                    if (SalesInvoiceInfo.Result != null)
                    {

                        // Only referenced invoices of type 1 or 2 are restaged.
                        if (SalesInvoiceInfo.Result.InvoiceTypeId == 1 || SalesInvoiceInfo.Result.InvoiceTypeId == 2)
                        {
                            decimal TotalAmount = Convert.ToDecimal(SalesInvoiceInfo.Result.TotalAmount);
                            int InvoiceStatusId = Convert.ToInt32(SalesInvoiceInfo.Result.InvoiceStatusId);
                            string InvoiceStatus = string.Empty;
                            int invoicetypeid = Convert.ToInt32(SalesInvoiceInfo.Result.InvoiceTypeId);
                            long invoiceId = Convert.ToInt64(SalesInvoiceInfo.Result.InvoiceId);
                            int oldStatusId = InvoiceStatusId;
                            SelectResponse<List<Stage>> StageInfo = await _stageManager.GetStagesAsync(srequest, SalesInvoiceInfo.Result.InstalledAppId);

                            // The installed app must define both "Returned" and "Partial Returned"
                            // stages. Otherwise an ExpectationFailed error is returned, after
                            // everything above has already been saved.
                            if (!(StageInfo.Result.Exists(x => x.StageName == "Returned")))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), "Return Stage Not Exists");
                            }
                            if (!(StageInfo.Result.Exists(x => x.StageName == "Partial Returned")))
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse(System.Net.HttpStatusCode.ExpectationFailed.ToString(), "Partial Returned Stage Not Exists");
                            }

                            // Each stage list takes its first match. Confirmed means a stage whose
                            // RefStatusId is 3.
                            List<long> ConfirmedStageId = StageInfo.Result.Where(x => x.RefStatusId == 3).Select(x => x.StageId).ToList();
                            List<long> ReturnedStageId = StageInfo.Result.Where(x => x.StageName == "Returned").Select(x => x.StageId).ToList();
                            List<long> PartialReturnedStageId = StageInfo.Result.Where(x => x.StageName == "Partial Returned").Select(x => x.StageId).ToList();
                            Dictionary<string, object> _values = new Dictionary<string, object>();
                            // InvoiceStatusId changes only locally to steer the checks that
                            // follow; only stageid is written. For example, a total of 100 with 40
                            // paid in status 3 moves to 4 and gets Partial Returned. A total of 0,
                            // 0 paid, in status 2 first becomes Confirmed and is then overridden
                            // by Returned.
                            if (TotalAmount == 0 && (oldStatusId != 1 && oldStatusId != 6 && oldStatusId != 3))
                            {
                                InvoiceStatusId = 3;
                                _values["stageid"] = Convert.ToInt64(ConfirmedStageId[0]);
                            }
                            decimal totalPaidAmount = SalesInvoiceInfo.Result.PaidAmount;
                            if ((InvoiceStatusId == 3 || InvoiceStatusId == 5 || InvoiceStatusId == 4) && TotalAmount != totalPaidAmount && totalPaidAmount > 0)
                            {
                                InvoiceStatusId = 4;
                                _values["stageid"] = Convert.ToInt64(PartialReturnedStageId[0]);

                            }
                            if (TotalAmount == totalPaidAmount)
                            {
                                InvoiceStatusId = 5;
                                _values["stageid"] = Convert.ToInt64(ReturnedStageId[0]);

                            }
                            // An unpaid invoice with a positive total goes back to Confirmed. For
                            // example, a total of 100 with 0 paid in status 5 gets the Confirmed
                            // stage.
                            if (totalPaidAmount == 0 && TotalAmount > 0 && InvoiceStatusId != 3)
                            {
                                InvoiceStatusId = 3;
                                _values["stageid"] = Convert.ToInt64(ConfirmedStageId[0]);
                            }
                            // These checks run one after another. When two of them both set
                            // "stageid", the last one that matches wins. For example, a total of 100 fully
                            // paid while in status 3 matches both the partly returned check and
                            // the returned check.
                            if (_values.Count > 0)
                            {
                                Update updatesingedpath = new Update("galmeliotransact_invoices")
                                              .Values(_values)
                                              .Where(Exp.Eq("invoiceid", invoiceId));
                                await BaseManager._repository.ExecuteAsync(request, updatesingedpath);
                            }
                        }
                    }
                }
            }
            // The "ebs" value is serialized to JSON and parsed back so the dynamic data becomes
            // typed OpportunityEB objects. Only the first entry's DeletedEbs are processed, and
            // ids of 0 are skipped.
            if (req1.ContainsKey("ebs"))
            {
                string EB_Data = System.Text.Json.JsonSerializer.Serialize(req1["ebs"]);
                List<OpportunityEB> deserializeObj = JsonHelper.DeserializeJson<List<OpportunityEB>>(EB_Data);
                if (deserializeObj != null)
                {
                    for (int j = 0; j < deserializeObj.Count(); j++)
                    {
                        OpportunityEB EB = deserializeObj.ElementAt(j);
                        if (EB.DeletedEbs != null && j == 0)
                        {
                            if (EB.DeletedEbs.Count() > 0)
                            {
                                for (int i = 0; i < EB.DeletedEbs.Count(); i++)
                                {
                                    long deleteEbid = EB.DeletedEbs[i];
                                    if (deleteEbid != 0)
                                        await invManager.DeleteEBAsync(request, deleteEbid);
                                }
                            }
                        }
                        // Each EB takes its invoice id from the request's "invoiceid" field, not
                        // from Invobj. An error stops the run and leaves the rest of the EBs
                        // unsaved.
                        EB.InvoiceId = Convert.ToInt64(req1["invoiceid"].ToString());
                        ActionResponse EBResult = await invManager.SaveOpportunityEBAsync(request, EB);
                        if (EBResult.Status == ResponseStatus.Error)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse(EBResult.Status.ToString(), EBResult.Message.ToString());
                        }
                    }
                }
            }
            // The success response returns the original outer request object, not the inner one.
            controlResult.Result.Obj = obj;
            controlResult.Result.PkValue = providerObject.DefaultPKValue;
            return controlResult;
        }

        /// <summary>
        /// Each call builds a new list that holds the single key Actions.DcItemControl.
        /// </summary>
        public List<UniqueKey> AppliedApps
        {
            get
            {
                return new List<UniqueKey>() { Actions.DcItemControl };
            }
        }

    }
}
