/*
 * Updates an existing sales invoice from an incoming payload by rebuilding its save request from
 * stored data and submitting it through the sales-invoice create form. ExecuteAsync reads the
 * payload as an Invoice_SAP and finds the stored invoice by its number. A cancelled request is
 * saved at once as a void. Otherwise stored lines become request items, and inventory-type 6 lines
 * also become charges; an offer payout may add a discount charge and line, EB entries are resolved
 * to ids, and wallet allocations are checked before the save. Every failure returns an error
 * response with code "200".
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Contacts.Requests;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Offers.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Wallets.Infos;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;
using U = Unibase.Core.Helpers.JsonHelper;
using Unibase.Dependency;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Keys;
using Galmelio.Transact.Accounting.Infos;
using AllocType = Galmelio.Transact.Accounting.Enums.JournalAllocType;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    /// <summary>
    /// Form action provider registered under Actions.Update_Invoice as a manual action; its
    /// properties describe it to the form action framework, and AppliedApps ties it to
    /// Actions.DcItemControl.
    /// </summary>
    public class UpdateInvoiceActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region Public Properties

        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Invoices.UpdateInvoiceActionProvider";
        public string FormActionName => "UpdateInvoice";
        public string Description => "GalmelioTransact_Integration_UpdateInvoiceActionProvider";
        public UniqueKey UniqueId => Actions.Update_Invoice;
        /// <summary>
        /// The Manual member of FormActionType is cast to int because ActionType is exposed as an
        /// integer.
        /// </summary>
        public int ActionType => (int)FormActionType.Manual;

        #endregion Public Properties
        #region Public Methods

        /// <summary>
        /// Returns at the first failure. The payload comes from providerObject.RequestObject, and
        /// on success the response carries providerObject.DefaultPKValue rather than an id taken
        /// from the saved invoice.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object id = providerObject.IdValue;
            ExpandoObject requestObject = providerObject.RequestObject;
            List<DocParameter> docParameters = providerObject.DocParametersList;
            long pkValue = providerObject.DefaultPKValue;

            // The ExpandoObject is viewed as a string-keyed dictionary so JsonSerializer writes
            // its members as a plain JSON object.
            var value = ((IDictionary<string, object>)requestObject);

            // Event logging is switched off on the caller's request object, and that same object
            // is passed to both form saves below.
            request.DisableEventLog = true;
            //Get Entity
            var selectRequest = SelectRequest.FromRequest(request);
            // A JSON round trip turns the loosely typed payload into the typed Invoice_SAP; only
            // members whose names U.DeserializeJson can map get values.
            var jstring = JsonSerializer.Serialize(value);
            var invReq = U.DeserializeJson<Requests.Invoice_SAP>(jstring);

            var invoiceManager = DependencyConfig.Resolve<IInvoiceManager>();
            ISourceManager iSourceManager = DependencyConfig.Resolve<ISourceManager>();

            // The invoice is found by the payload's InvoiceNo, not by providerObject.IdValue; a
            // null response or result ends the action here, so later steps can read
            // invoiceRes.Result.
            var invoiceRes = await invoiceManager.GetInvoiceByInvoiceNoAsync(selectRequest, invReq.InvoiceNo);
            if (invoiceRes == null || invoiceRes.Result == null)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", $"this invoice :{invReq.InvoiceNo}' not found");
            // invoiceReq is the bag of lower-case keys sent to the form save; both paths fill it,
            // and the offer and EB steps add keys before the invoice properties are copied in.
            IDictionary<string, object> invoiceReq = new ExpandoObject();
            if (invReq.Cancelled)
            {
                if (invoiceRes.Result == null)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", $"Invoice is not generated yet with InvoiceNo: {invReq.InvoiceNo} to Void");

                // For a void, only these keys are sent: the stored InvoiceId as both journal id
                // and invoice id, an empty Invoice under invoiceitem, the organization contact and
                // the cancelled flag.
                invoiceReq["journalid"] = invoiceRes.Result.InvoiceId;
                invoiceReq["invoiceid"] = invoiceRes.Result.InvoiceId;
                invoiceReq.Add("invoiceitem", new Infos.Invoice());
                invoiceReq.Add("orgcontactid", invoiceRes.Result.OrgContactId);
                invoiceReq.Add("iscancelled", invReq.Cancelled);
                // Cancelled invoices skip the rebuild and the wallet check, are saved through the
                // form, and once saved go to the success response.
                var voidFormManager = DependencyConfig.Resolve<IFormManager>();
                var voidFormRes = await voidFormManager.GetFormAsync(selectRequest, "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm");
                var voidRes = await voidFormManager.SaveDynFormAsync(request, voidFormRes.Result.FormId, invoiceReq);
                if (voidRes.Status != ResponseStatus.Success)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", voidRes.Message);
                // Jumps to the shared success response at addData, past the rebuild, offer, EB and
                // wallet steps.
                goto addData;

            }
            var invRItems = invReq.InvoiceItems;
            Requests.Invoice invoice = new Requests.Invoice();
            if (invoiceRes.Result != null)
            {
                // Starts from the stored invoice as converted by ToRequest; the address,
                // adjustment account, TCS, payment and series fields below are then set from the
                // stored result, so they hold the stored values whatever ToRequest leaves in them.
                invoice = invoiceRes.Result.ToRequest(invoiceRes);
                invoice.ShipFromAddressId = invoiceRes.Result.ShipFromAddressId;
                invoice.ShipToAddressId = invoiceRes.Result.ShipToAddressId;
                invoice.AdjustmentAccountId = invoiceRes.Result.AdjustmentAccountId;

                invoice.TcsAmount = invoiceRes.Result.TcsAmount;

                invoice.TcsApplied = invoiceRes.Result.TcsApplied;

                invoice.TcsAdjustment = invoiceRes.Result.TcsAdjustment;

                invoice.TcsTaxCodeId = invoiceRes.Result.TcsTaxCodeId;

                invoice.TcsTaxRate = invoiceRes.Result.TcsTaxRate;

                invoice.PaymentMethodId = invoiceRes.Result.PaymentMethodId;

                invoice.PaymentTermId = invoiceRes.Result.PaymentTermId;

                invoice.PaymentTermItemId = invoiceRes.Result.PaymentTermItemId;
                invoice.SeriesId = invoiceRes.Result.SeriesId;
            }
            // The stored lines are reloaded by InvoiceId; each becomes a new request InvoiceItem
            // that keeps its stored InvoiceItemId.
            var invoiceItemsRes = await invoiceManager.GetInvoiceItemsAsync(selectRequest, invoiceRes.Result.InvoiceId);
            var invoiceItems = invoiceItemsRes;
            var orderManager = DependencyConfig.Resolve<IOrderManager>();
            var dcManager = DependencyConfig.Resolve<IDcManager>();
            var contactManager = DependencyConfig.Resolve<IContactManager>();
            var addressMnger = DependencyConfig.Resolve<IAddressManager>();
            var paytermMnger = DependencyConfig.Resolve<IPaymentTermManager>();
            var taxManager = DependencyConfig.Resolve<ITaxManager>();
            var companyManager = DependencyConfig.Resolve<ICompanyManager>();
            var formManager = DependencyConfig.Resolve<IFormManager>();
            var orderRes = new SelectResponse<Transact.Orders.Infos.Order>();
            var doRes = new SelectResponse<Inventory.Infos.Dc>();
            List<InvoiceItem> requestIvtreqItem = new List<InvoiceItem>();
            var itemManager = DependencyConfig.Resolve<IItemManager>();
            List<Requests.InvoiceCharge> invCharges = new List<InvoiceCharge>();
            foreach (var invtItem in invoiceItems.Result)
            {
                InvoiceItem invItem = new InvoiceItem();
                invItem.Quantity = invtItem.Quantity;

                // TotalAmount and RowTotal both start from the stored RowTotal; TotalAmount may be
                // zeroed below for charge lines.
                invItem.TotalAmount = invtItem.RowTotal;

                invItem.DiscountAmount = invtItem.DiscountAmount;
                invItem.DiscountPercent = invtItem.DiscountPercent;
                invItem.RowDiscount = invtItem.RowDiscount;
                invItem.InvoiceItemId = invtItem.InvoiceItemId;
                invItem.UnitPrice = invtItem.UnitPrice;
                invItem.ItemAssessableAmount = invtItem.ItemAssessableAmount;
                invItem.RowTotal = invtItem.RowTotal;
                invItem.Description = invtItem.Description;
                invItem.ItemId = invtItem.ItemId;
                invItem.OrderItemId = invtItem.OrderItemId;
                invItem.DcItemId = invtItem.DcItemId;

                var priceListMangaer = DependencyConfig.Resolve<IPriceListManager>();
                invItem.TaxGroupId = invtItem.TaxGroupId;
                // The stored LedgerId becomes the item's AccountId.
                invItem.AccountId = invtItem.LedgerId;

                var invLineItem = invtItem.InventoryTypeId;
                requestIvtreqItem.Add(invItem);
                // Inventory type 6 lines are also recorded as type-2 charges built from the line's
                // discount fields. invItem was already added by reference, so zeroing its
                // TotalAmount afterwards changes the listed item: a line with RowDiscount 50
                // yields a charge with TotalAmount 50 and an item with TotalAmount 0.
                if (invtItem.InventoryTypeId == 6)
                {
                    invCharges.Add(new InvoiceCharge
                    {
                        InvoiceId = invoice.InvoiceId,
                        ChargeId = invtItem.ItemId,
                        ChargeTypeId = 2,
                        ApplyWhole = false,
                        Description = invtItem.ItemName,
                        FixedAmount = invtItem.DiscountAmount,
                        Percentage = invtItem.DiscountPercent,
                        LedgerId = invtItem.LedgerId,
                        TaxGroupId = invtItem.TaxGroupId,
                        TotalAmount = invtItem.RowDiscount
                    });
                    invItem.TotalAmount = 0;
                }
            }

            var offerManager = DependencyConfig.Resolve<IOfferManager>();
            List<WalletPayout> walletPayouts = new List<WalletPayout>();
            // One WalletPayout per rebuilt item, all using the invoice organization as contact and
            // the invoice date; the offer line added below is not part of this list.
            foreach (var pay in requestIvtreqItem)
            {
                var walletPayout = new WalletPayout
                {
                    ItemId = pay.ItemId,
                    Quantity = pay.Quantity,
                    ContactId = invoice.OrganizationId,
                    InvoiceDate = invoice.InvoiceDate,
                };
                walletPayouts.Add(walletPayout);
            }

            // A payout is applied only when the offer response and its result exist and
            // PayoutValue is above zero.
            var discountRes = await offerManager.GetDiscountsAsync(ActionRequest.FromRequest(request), walletPayouts);
            if (discountRes != null && discountRes.Result != null && discountRes.Result.PayoutValue > 0)
            {
                var itemRes = await itemManager.GetItemAsync(selectRequest, discountRes.Result.ItemId);

                var invoiceTypeid = InvoiceApplyType.Percentage;
                SelectResponse<Taxes.Infos.TaxGroup> taxRes = new SelectResponse<Taxes.Infos.TaxGroup>();
                // The tax group for the offer item is looked up with the Percentage apply type,
                // the invoice branch and the bill-to address; if none is found the action ends
                // with an error.
                taxRes = await taxManager.GetTaxGroupAsync(selectRequest, invoiceTypeid, itemRes.Result.ItemId, invoice.BranchId, invoice.BillToAddressId, false);

                if (taxRes == null || taxRes.Result == null)
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("200", "tax group required for after tax discount items");

                // The offer becomes a whole-invoice charge whose fixed amount and total both equal
                // the payout, posted to the offer item's account.
                if (itemRes.Result != null)

                    invCharges.Add(new InvoiceCharge
                    {
                        InvoiceId = invoice.InvoiceId,
                        ChargeId = itemRes.Result.ItemId,
                        ChargeTypeId = 2,
                        ApplyWhole = true,
                        Description = discountRes.Result.ItemName,
                        FixedAmount = discountRes.Result.PayoutValue,
                        LedgerId = itemRes.Result.AccountId,
                        TotalAmount = discountRes.Result.PayoutValue,
                        TaxGroupId = taxRes.Result.TaxGroupId
                    });

                // If the invoice already has a line for the offer item, its InvoiceItemId is
                // reused so that line is sent again; otherwise the id stays 0.
                var invoiceItemId = 0L;
                var invoiceItemRes = await invoiceManager.GetInvoiceItemAsync(selectRequest, invoice.InvoiceId, itemRes.Result.ItemId);
                if (invoiceItemRes.Result != null)
                    invoiceItemId = invoiceItemRes.Result.InvoiceItemId;

                // The discount line has quantity 1 and unit price 0, with the payout as both row
                // discount and discount amount, and is appended after the stored lines.
                requestIvtreqItem.Add(new InvoiceItem
                {
                    ItemId = itemRes.Result.ItemId,
                    RowDiscount = discountRes.Result.PayoutValue,
                    IsFoc = false,
                    MrpId = 0,
                    Quantity = 1,
                    UnitPrice = 0,

                    DiscountAmount = discountRes.Result.PayoutValue,
                    InvoiceId = invoice.InvoiceId,
                    InvoiceItemId = invoiceItemId,
                    TaxGroupId = taxRes.Result.TaxGroupId,
                    AccountId = itemRes.Result.AccountId
                });
                invoiceReq.Add("isofferchargeapplied", true);
                // The total is reduced only for a new offer line. For example, total 1000 and
                // payout 50 gives 950 when no line existed, and stays 1000 when one was found.
                if (invoiceItemId == 0)
                    invoice.TotalAmount = invoice.TotalAmount - discountRes.Result.PayoutValue;
            }
            invoice.InvoiceCharges = invCharges;
            if (invoice.AutoAdjustment && invoice.Adjustment != 0)
            {
                // Only the fractional part of the total is used. For example, TotalAmount 100.30
                // gives 0.30, which is below 0.5, so Adjustment drops by 0.30; 100.70 gives 0.70,
                // whose complement 0.30 is added instead. This runs only when AutoAdjustment is set and Adjustment
                // is already non-zero.
                double decimalPart = (double)(invoice.TotalAmount % 1);
                // Decimal % keeps the sign of the total, so a total of -100.30 gives -0.30, which
                // takes this branch and raises Adjustment by 0.30.
                if (decimalPart < 0.5)
                {
                    invoice.Adjustment = invoice.Adjustment - (decimal)decimalPart;
                }
                else
                {
                    invoice.Adjustment = invoice.Adjustment + (decimal)(1 - decimalPart);
                }
            }

            var contactRes = DependencyConfig.Resolve<IContactManager>();

            // Each EB entry needs an EBName and an SKU; the name is resolved as a user name to a
            // contact id and the SKU to an item id. The first missing or unresolved value returns
            // an error, so nothing is saved.
            if (invReq.Ebs != null && invReq.Ebs.Count > 0)
            {
                foreach (var eb in invReq.Ebs)
                {
                    if (string.IsNullOrEmpty(eb.EBName))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(
                            "200",
                            "EBName is Required for EB ");
                    }

                    if (string.IsNullOrEmpty(eb.SKU))
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(
                            "200",
                            "SKU is Required for EB ");
                    }

                    var ebContact = await contactRes.GetContactByUserNameAsync(selectRequest, eb.EBName);
                    if (ebContact?.Result != null)
                        eb.EBContactId = ebContact.Result.ContactId;
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(
                        "200",
                        "EBName Not found for EB ");
                    }

                    var item = await itemManager.GetItemBySKUAsync(selectRequest, eb.SKU);
                    if (item?.Result != null)
                        eb.ItemId = item.Result.ItemId;
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse(
                        "200",
                        $"SKU {eb.SKU} not found for EB ");
                    }
                    eb.InvoiceId = invoice.InvoiceId;
                }

                // The same list, now holding the resolved ids and the invoice id, is sent under
                // "ebs".
                invoiceReq.Add("ebs", invReq.Ebs);
            }

            // Items are assigned only now, so the offer discount line added above is included.
            invoice.InvoiceItems = requestIvtreqItem;
            // Wallet allocations are fetched for the invoice date formatted as yyyy-MM-dd,
            // together with the invoice, organization, invoice type and LOB.
            var walletsRes = await invoiceManager.GetJournalWalletsAsync(selectRequest, invoice.InvoiceDate.ToString("yyyy-MM-dd"), invoice.InvoiceId, invoice.OrganizationId, invoice.InvoiceTypeId, invoice.LobId, 0);
            var walltsRsource = walletsRes.Result;
            List<Accounting.Requests.JournalAlloc> walletLst = new List<Accounting.Requests.JournalAlloc>();
            if (walltsRsource != null && walltsRsource.Count > 0)
            {
                var walletReq = walltsRsource.FindAll(x => x.CurrentAmount > 0);
                // Any wallet with a positive CurrentAmount whose allocation type is not
                // CurrentInvoice stops the update; allocations against this invoice alone do not
                // block it.
                if (walletReq != null && walletReq.Count > 0)

                    for (int x = 0; x < walletReq.Count; x++)
                        if (walletReq[x].AllocTypeId != (int)AllocType.CurrentInvoice && walletReq[x].CurrentAmount > 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("200", $"this invoice '{invoice.InvoiceNo}' adjusted with wallets , please resave manually");
                        }
            }
            // Every public property of Requests.Invoice is copied under its lower-cased name.
            // ExpandoObject's Add throws on an existing key, so keys added earlier must not match
            // any lower-cased property name.
            var invProps = typeof(Requests.Invoice).GetProperties();
            foreach (var inv in invProps)
            {
                var propValue = inv.GetValue(invoice);
                invoiceReq.Add(inv.Name.ToLower(), propValue);
            }
            // The invoice number is sent as journalno instead of invoiceno. The indexer writes
            // below add or overwrite a key without throwing, unlike Add.
            invoiceReq.Remove("invoiceno");
            invoiceReq["journalno"] = invoice.InvoiceNo;
            invoiceReq["journalid"] = 0;
            invoiceReq["journaldate"] = invoice.InvoiceDate;
            invoiceReq["waybillno"] = " ";
            invoiceReq["refid"] = "0";
            invoiceReq["systemnotes"] = " ";
            // These assignments come after the property copy, so the bag's invoicetypeid and
            // invoicetypename keep their copied values, while the invoice object placed under
            // invoiceitem carries the Sales type.
            invoice.InvoiceTypeId = (int)InvoiceType.Sales;
            invoice.InvoiceTypeName = InvoiceType.Sales.ToString();
            invoiceReq["refno"] = invoice.RefNo == null ? "" : invoice.RefNo;
            // The whole invoice object is nested under invoiceitem alongside its flattened
            // properties.
            invoiceReq.Add("invoiceitem", invoice);
            invoiceReq.Add("iscancelled", invReq.Cancelled);
            dynamic invRequest = new ExpandoObject();
            // Serializing and deserializing into a new ExpandoObject replaces nested typed
            // objects, such as the invoice and the EB list, with plain JSON-derived values before
            // the save.
            var invRequestString = JsonSerializer.Serialize(invoiceReq);
            invRequest = U.DeserializeJson(invRequestString, typeof(ExpandoObject));
            var frmManager = DependencyConfig.Resolve<IFormManager>();
            // The save goes through the sales-invoice create form identified by this name. A save
            // the form refuses is answered as this update's error.
            var formRes = await frmManager.GetFormAsync(selectRequest, "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice_CreateForm");
            // The form id is read straight from formRes.Result, and the rebuilt bag is saved with
            // the caller's request.
            var reqresult = await frmManager.SaveDynFormAsync(request, formRes.Result.FormId, invRequest);
            if (reqresult.Status != ResponseStatus.Success)
                return ActionResponse<FormActionResponse>.CreateErrorResponse("200", reqresult.Message);

            // Shared exit for the void and update paths; the response carries no object, only the
            // default primary key value.
            addData:
            FormActionResponse frmActRes = new FormActionResponse
            {
                Obj = null,
                PkValue = pkValue
            };
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", frmActRes);
        }

        /// <summary>
        /// A new list holding only Actions.DcItemControl is built on each read.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey>() { Actions.DcItemControl };

        #endregion Public Methods
    }
}
