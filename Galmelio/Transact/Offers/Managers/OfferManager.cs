/*
 * Turns an offer group into a new invoice at a caller-chosen stage type. It reads the
 * organization, the tenant's default price-list contact, apply types, stage types and an existing
 * invoice's default order address. It then stores a VAT tax record and a sales tax record, adds
 * them to the item totals, and packs the invoice fields into a JSON form section. The invoice
 * manager saves that section. Any failed lookup or save ends the method early with that response's
 * message.
 */
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Sales.Managers;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Connector.Mails.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Inventory.Enums;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Offers.Infos;
using Galmelio.Transact.Offers.Managers.InvoiceHandlers;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Galmelio.Transact.Wallets.Infos;
using Unibase.Data;
using Unibase.Helpers.JsonHelper;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Automation.Managers;
using Unibase.Platform.Managers;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Objects.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Utilities.Resources;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Platform.Managers.Dictionaries;
using System.Text.Json;
using Invoice = Galmelio.Transact.Invoices.Infos.Invoice;
using Galmelio.Transact.Export.Managers;
using Galmelio.Transact.Export.Infos;
using Unibase.Platform.Utilities;
using Unibase.Utility;

using Galmelio.Transact.IntelliQ.Managers;
using Galmelio.Transact.Invoices.Infos.Imports;
using Unibase.Platform.Register.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Management.Managers;
using Unibase.Platform.Contents.Managers;

namespace Galmelio.Transact.Offers.Managers
{
    internal partial class OfferManager : BaseManager, IOfferManager
    {
        /// <summary>
        /// InvoiceId only selects the invoice whose default order address becomes the new invoice's
        /// bill-to and ship-to address. InvoiceTypeId becomes the new invoice's stage type id. The
        /// result is the SaveInvoice response, or a failure message from the first step that does
        /// not succeed.
        /// </summary>
        public async Task<ActionResponse<Invoice>> ChangeStage(ActionRequest request, OfferGroup offerGroup, Offer offer, Wallet wallet, long InvoiceId, long InvoiceTypeId)
        {
            // The auto-commit transaction set here is carried into actionRequest.Trans, so
            // SaveInvoice runs on it. The tax saves use the caller's request instead.
            RequestTransaction trans = null;
            if (trans == null)
                trans = await GetAutoCommitTransaction();

            #region || Manager Init ||

            // Each manager is resolved through GetDefaultManager and cast to its interface. A cast
            // to an unmatched type would throw InvalidCastException.
            var invoiceManager = (IInvoiceManager)this.GetDefaultManager(typeof(InvoiceManager));
            var organizationManager = (IOrganizationManager)this.GetDefaultManager(typeof(OrganizationManager));
            var taxManager = (ITaxManager)this.GetDefaultManager(typeof(TaxManager));
            var orderManager = (IOrderManager)this.GetDefaultManager(typeof(OrderManager));
            var contactDetailManager = (IContactDetailManager)this.GetDefaultManager(typeof(ContactDetailManager));
            var formManager = (IFormManager)this.GetDefaultManager(typeof(FormManager));
            var appManager = (IAppManager)this.GetDefaultManager(typeof(AppManager));
            

            #endregion

            #region || Data Init ||

            // Only AssignedUser from this projection is used later, as the new invoice's
            // AssignedUser.
            var orgSelect = await organizationManager.SelectOrganization(request, offer.Organization.Id, "{Name, AssignedUser { Name}}");
            if (!orgSelect.Success)
                return new ActionResponse<Invoice>(orgSelect.Message);

            var priceListContactManager = (IContactDefaultManager)GetDefaultManager(typeof(ContactDefaultManager));
            // The tenant-level contact default carries the price list. The validation below
            // requires it.
            var priceListContact = await priceListContactManager.GetContactDefaultForTenant(request);

            OrderType orderType = OrderType.Sale;

            #endregion

            #region || Validation ||



            long priceListId = 0;
            // The method rejects a null response, item or price list, and a price list id of 0.
            if (priceListContact == null || priceListContact.Item == null || priceListContact.Item.PriceList == null || priceListContact.Item.PriceList.Id == 0)
                return new ActionResponse<Invoice>("There is no price list assigned in assignment");

            #endregion

            #region || Order Create ||

            var orderPriceListId = priceListContact != null && priceListContact.Item != null && priceListContact.Item.PriceList != null ? priceListContact.Item.PriceList.Id : 0;
            // These stage types are searched later for InvoiceTypeId. First() throws if that id is
            // not among them.
            var responseInvoiceStageTypes = await invoiceManager.GetInvoiceStageType(request, "{Id,Name}");

            // Both apply-type lists exist so the Recovery and None entries can be picked below.
            var responseInventoryApplyType = await this.GetInventoryApplyTypes(request, "{Id,Code}");
            if (!responseInventoryApplyType.Success)
                return new ActionResponse<Invoice>(responseInventoryApplyType.Message);
            var responseInvoiceApplyTypeResponse = await this.GetInvoiceApplyTypes(request, "{Id,Code}");
            if (!responseInvoiceApplyTypeResponse.Success)
                return new ActionResponse<Invoice>(responseInvoiceApplyTypeResponse.Message);

            var invoiceId = InvoiceId;
            // The projection loads the OrderAddress collection that the default-address lookup
            // reads.
            var responseInvoice = await invoiceManager.SelectInvoice(request, invoiceId, @"{Id,
                                                                                            Balance,
                                                                                            InvoiceCode,
                                                                                            OrderAddress {Line1,Line2,City,Code,State,Country {Id,Name},IsDefault}}");
            if (!responseInvoice.Success)
                return new ActionResponse<Invoice>(responseInvoice.Message);

            var invoice = responseInvoice.Item;
            var invoiceCode = invoice.InvoiceCode;
            // Takes the default order address of the existing invoice; if none is marked default,
            // the stage change stops with a message.
            Address address = invoice.OrderAddress.Where(x => x.IsDefault == true).FirstOrDefault();
            if (address == null)
                return new ActionResponse<Invoice>("There is no default order address on the invoice");

            // A zero id is rejected here because it is used directly as the stage type id.
            if (InvoiceTypeId == 0)
                return new ActionResponse<Invoice>("Invalid InvoiceType");

            long invoiceStageTypeId = InvoiceTypeId;
            // The Recovery entry's Id is cast back to the enum. First() throws
            // InvalidOperationException if the returned list has no Recovery entry. The same holds
            // for None on the next line.
            InvoiceApplyType invoiceApplyType = (InvoiceApplyType)responseInvoiceApplyTypeResponse.Items.Where(x => x.Id == (long)InvoiceApplyType.Recovery).First().Id;
            InventoryApplyType inventoryApplyType = (InventoryApplyType)responseInventoryApplyType.Items.Where(x => x.Id == (long)InventoryApplyType.None).First().Id;
            decimal invoiceAmount = 0;
            // Sum of price times quantity over the items that are not tax-exempt.
            decimal taxableAmount = offerGroup.Items.Where(x => x.Product.IsTaxExempt == false).Sum(x => x.Price * x.Quantity);
            decimal invoiceTotalTax = 0;
            decimal balance = 0;

            //Get the organization tax group
            var taxGroupResponse = await taxManager.SelectTaxGroup(request, "{Id, GroupName, TaxAmountType, Tax { Id, Amount, IsTaxIncluded, Name, TaxType } }", offer.Organization.Id);
            if (!taxGroupResponse.Success)
                return new ActionResponse<Invoice>(taxGroupResponse.Message);

            // With no tax group, the name becomes "No Tax" and vatTotal becomes 0. A VAT record is
            // still saved, with amount 0.
            string taxGroupName = taxGroupResponse.Item == null ? "No Tax" : taxGroupResponse.Item.GroupName;
            // The rates of all taxes in the group are added into one percentage. For example,
            // taxes of 5 and 10 give 15.
            decimal vatTotal = taxGroupResponse.Item == null ? 0 : taxGroupResponse.Item.Tax.Sum(x => x.Amount);

            //for vat tax
            var vatResponse = await taxManager.AddUpdateTax(request, new Tax
            {
                Name = TaxTypeSeedData.VAT,
                Amount = (vatTotal * taxableAmount) / 100,
                ModuleType = TaxModuleType.Invoice,
                ModuleName = nameof(Galmelio.Transact.Invoices.Infos.Invoice),
                ModuleId = 0, //it will taken with AddUpdateTax
                TaxType = TaxTypeSeedData.VAT,
                Percentage = vatTotal,
                Reference = "Offer-" + offer.Id,
            });

            if (!vatResponse.Success)
                return new ActionResponse<Invoice>(vatResponse.Message);

            // Adding VAT to taxableAmount makes the sales tax below a tax on net plus VAT. For
            // example, 200 plus 30 gives 230. With SalesTax 5, the sales tax is 11.5.
            taxableAmount += vatResponse.Item.Amount;
            invoiceTotalTax += vatResponse.Item.Amount;

            //for sales tax
            var salesTaxResponse = await taxManager.AddUpdateTax(request, new Tax
            {
                Name = TaxTypeSeedData.SalesTax,
                Amount = (offer.SalesTax * taxableAmount) / 100,
                ModuleType = TaxModuleType.Invoice,
                ModuleName = nameof(Galmelio.Transact.Invoices.Infos.Invoice),
                ModuleId = 0, //it will taken with AddUpdateTax
                TaxType = TaxTypeSeedData.SalesTax,
                Percentage = offer.SalesTax,
                Reference = "Offer-" + offer.Id,
            });

            if (!salesTaxResponse.Success)
                return new ActionResponse<Invoice>(salesTaxResponse.Message);

            // invoiceTotalTax now holds VAT plus sales tax. In the example, 30 plus 11.5 gives
            // 41.5.
            invoiceTotalTax += salesTaxResponse.Item.Amount;

            foreach (OfferItem item in offerGroup.Items)
            {
                // Each item adds its own price times its quantity; taxes are added after the loop.
                if (item.Product.IsTaxExempt == false)
                    invoiceAmount += (item.Price * item.Quantity);
                else
                    invoiceAmount += (item.Price * item.Quantity);
            }

            // Total tax is added once on top of the per-item sum, so VAT reaches the total only
            // through invoiceTotalTax.
            invoiceAmount += invoiceTotalTax;
            // The balance starts equal to the full amount, matching AmountPaid 0 below. In the
            // example, 200 of taxable items plus 50 of exempt items gives 250, plus 41.5 of tax,
            // so both values are 291.5.
            balance = invoiceAmount;


            // The app installed for the Invoice module on this site and tenant supplies App.Id for
            // the new invoice.
            var appsSelect = await appManager.SelectInstalledApps(request, request.SessionContext.SiteInfo.Id, request.SessionContext.TenantCode, nameof(Galmelio.Transact.Invoices.Infos.Invoice), "{App{Id}}");
            if (!appsSelect.Success)
                return new ActionResponse<Invoice>(appsSelect.Message);

            var invoiceApp = appsSelect.Item;


            // A status id of 0 is sent as the invoice Status.
            long statusId = 0;

            object stage = null;
            object invoiceRef = null;
            string planTermId = null;

            // The site's "Default" Invoice form supplies FormCode. If no form comes back, FormCode
            // is an empty string.
            var formSelect = await formManager.SelectForm(request, request.SessionContext.SiteInfo.Id, typeof(Galmelio.Transact.Invoices.Infos.Invoice).Name, "Default", "{Id,ModuleName,FormName,FormCode,Properties}");
            if (!formSelect.Success)
                return new ActionResponse<Invoice>(formSelect.Message);

            

            // Referer is the first element of the caller's "Referer" form value, which is cast to
            // List<dynamic>. It falls back to "web" when that key is absent.
            var actionRequest = new ActionRequest(request.SessionContext)
            {
                Trans = trans,
                FormFields = new List<FormField>(),
                Params = new Dictionary<string, object>(),
                FormValues = new Dictionary<string, dynamic>(),
                Referer = request.FormValues.ContainsKey("Referer") ? ((List<dynamic>)request.FormValues["Referer"]).FirstOrDefault() : "web",
                FormCode = formSelect.Item != null ? formSelect.Item.FormCode : "",
            };

            // The parameter key is the localized StageType resource text.
            actionRequest.Params.Add(Unibase.Platform.Utilities.LanguageUtilities.GetMessageResource(RegisterResource.StageType), stage);
            // The offer group's AddTransactionProductItem flag is handed to SaveInvoice through
            // Params.
            actionRequest.Params.Add("addTransactionProductItem", offerGroup.AddTransactionProductItem);

            // An anonymous object is serialized and then deserialized into a FormSection, so its
            // property names become the section's field keys. ClosedDate is the current date plus
            // offer.DueDays. BillTo and ShipTo are separate copies of the same default address,
            // each marked IsDefault.
            var invoiceJsonString = JsonSerializer.Serialize(new
            {
                Name = offerGroup.Name,
                Organization = offer.Organization,
                AssignedUser = orgSelect.Item.AssignedUser,
                Contact = offer.Contact,
                OrderDate = DateUtility.Now(),
                ClosedDate = DateUtility.AddDays(DateUtility.Now(), offer.DueDays),
                TermsAndConditions = offer.TermsAndConditions,
                Description = offer.Description,
                AmountPaid = 0.0M,
                //Invoice Stage
                InvoiceStageType = responseInvoiceStageTypes.Items.Where(x => x.Id == invoiceStageTypeId).First(),
                //Order Params
                OrderType = orderType,
                InventoryApplyType = inventoryApplyType,
                InvoiceApplyType = invoiceApplyType,
                InvoiceAmount = invoiceAmount,
                Balance = balance,
                Status = new Status { Id = statusId },
                //Apps Reference
                App = new Unibase.Platform.Apps.Infos.App { Id = invoiceApp.App.Id },
                Reference = "Offer-" + offer.Id,
                RecordAction = "Insert",
                BillTo = new Address
                {

                    Line1 = address.Line1,
                    Line2 = address.Line2,
                    City = address.City,
                    State = address.State,
                    Code = address.Code,
                    IsDefault = true,
                    Country = address.Country,
                },
                ShipTo = new Address
                {

                    Line1 = address.Line1,
                    Line2 = address.Line2,
                    City = address.City,
                    State = address.State,
                    Code = address.Code,
                    IsDefault = true,
                    Country = address.Country,
                },

            });

            // Add mode makes SaveInvoice insert the section, matching RecordAction "Insert".
            actionRequest.AddFormSectionRequest(new FormSectionRequest
            {
                SectionMode = Unibase.Platform.Utilities.ActionMode.Add,
                FormSection = JsonSerializer.Deserialize<FormSection>(invoiceJsonString, SerializationUtility.GetDefaultDeserializationOptions()),
            });

            // The stage type id is passed alongside the section, with a null invoice reference and
            // a null plan term id.
            var orderSaveResponse = await invoiceManager.SaveInvoice(actionRequest, invoiceStageTypeId, invoiceRef, planTermId);

            if (!orderSaveResponse.Success)
                return new ActionResponse<Invoice>(orderSaveResponse.Message);

            #endregion
            // On success, the save response is returned as it came back.
            return orderSaveResponse;

        }
    }
}
