/*
 * Turns an integration form request into an enriched invoice object and leaves all other requests
 * unchanged. When the incoming form object has an "isintegration" key, it is copied into an
 * Invoice_SAP through a JSON round trip. Its text references are then resolved to ids in a fixed
 * order: source contact, ship-from and bill-from addresses, buyer, default org contact, bill-to
 * and ship-to addresses, and item SKUs. Tax and row totals are recomputed, and the result is
 * returned as an expando with lowercase keys. Both paths end in one success response that carries
 * the provider's default primary key value.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Core.Helpers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public class InvoiceParsingActionProvider : BaseManager, IFormActionProvider
    {
        public string ControllerClass
        {
            get { return "Galmelio.Transact.Providers.ActionProviders.Invoices.InvoiceParsingActionProvider"; }
        }
        public string FormActionName
        {
            get { return "Invoice Parsing"; }
        }
        public string Description
        {
            get { return "GalmelioTransact_Integration_InvoiceParsing ActionProvider"; }
        }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get { return Actions.Invoice_Parsing; }
        }

        public int ActionType
        {
            get { return 1; }
        }

        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not change what the
        /// next read returns.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps { get { return new List<Unibase.Platform.Keys.UniqueKey> { Actions.DcItemControl }; } }

        /// <summary>
        /// Returns the first lookup failure as an error with code "1", so one bad reference stops
        /// the whole import. On success an integration response carries the expando built here;
        /// other requests carry the incoming dictionary.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            System.Dynamic.ExpandoObject obj = providerObject.RequestObject;
            List<Unibase.Platform.Forms.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            // ExpandoObject implements IDictionary<string, object>, so this view lets the code
            // test keys and serialize the request object.
            var dictObj = obj as IDictionary<string, object>;
            // Filled only on the integration path; otherwise it is discarded.
            var expando = new System.Dynamic.ExpandoObject() as IDictionary<string, object>;

            if (dictObj.ContainsKey("isintegration"))
            {
                // Set on the caller's request object and never restored, so it stays set after
                // this method returns.
                request.DisableEventLog = true;
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // Serializing the dictionary and deserializing it into Invoice_SAP maps the
                // incoming keys onto typed properties. JsonHelper's settings decide how names are
                // matched.
                string invjson = System.Text.Json.JsonSerializer.Serialize(dictObj);
                Invoice_SAP Invoice = JsonHelper.DeserializeJson<Invoice_SAP>(invjson);
                IInvoiceManager InvoiceManager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
                // SourceManager and _ContactManager are two resolutions of the same interface. The
                // first looks up the source and the second looks up the buyer.
                IContactManager SourceManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
                ILobManager lobManager = Unibase.Dependency.DependencyConfig.Resolve<ILobManager>();
                List<InvoiceItem_SAP> InvItemList = Invoice.InvoiceItems;
                IOrderManager orderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
                IDcManager dcManager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();
                IContactManager _ContactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
                IAddressManager addrManager = Unibase.Dependency.DependencyConfig.Resolve<IAddressManager>();
                IPaymentTermManager ptermManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentTermManager>();
                ITaxManager taxManager = Unibase.Dependency.DependencyConfig.Resolve<ITaxManager>();
                ICompanyManager companyManager = Unibase.Dependency.DependencyConfig.Resolve<ICompanyManager>();
                IFormManager formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
                SelectResponse<Galmelio.Transact.Orders.Infos.Order> orderinfo = new SelectResponse<Orders.Infos.Order>();
                IItemManager itemmanager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
                Galmelio.CRM.Contacts.Managers.IOrgContactManager _orgContactManager = Unibase.Dependency.DependencyConfig.Resolve<Galmelio.CRM.Contacts.Managers.IOrgContactManager>();

                // The whole source block is optional. With an empty SourceName no ship-from or
                // bill-from lookup runs, and BranchId keeps whatever value deserialization gave
                // it.
                if (!string.IsNullOrEmpty(Invoice.SourceName)) 
                {
                    var source = await SourceManager.GetContactByUserNameAsync(srequest, Invoice.SourceName);
                    if (source.Result != null)
                    {
                        long sourceid = source.Result.ContactId;
                        if (!string.IsNullOrEmpty(Invoice.ShipFrom))
                        {
                            // The address name is the third comma-separated field, so "a,b,c"
                            // looks up "c". A value with fewer than three fields makes the indexer
                            // throw instead of reaching the error branch below.
                            var SourceaddrInfo = await addrManager.GetAddressByNameAsync(srequest, sourceid, Invoice.ShipFrom.Split(',')[2]);
                            if (SourceaddrInfo.Result != null)
                            {
                                Invoice.ShipFromAddressId = SourceaddrInfo.Result.ContactAddressId;
                            }
                            else
                            {

                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Shipfrom SourceCode " + Invoice.ShipFrom + " not found");
                            }
                        } else
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Shipfrom not found");
                        }  
                        if (!string.IsNullOrEmpty(Invoice.BillFrom))
                        { 
                            var SourceInfo = await addrManager.GetAddressByNameAsync(srequest, sourceid, Invoice.BillFrom.Split(',')[2]);
                            if (SourceInfo.Result != null)
                            {
                                // The bill-from address id is also used as BranchId, which may
                                // later be written into the identity settings.
                                Invoice.BillFromAddressId = SourceInfo.Result.ContactAddressId; Invoice.BranchId = SourceInfo.Result.ContactAddressId;
                            }
                            else
                            {
                                return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Billfrom SourceCode " + Invoice.BillFrom + " not found");
                            }
                        }
                        else 
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Billfrom not found");
                        }
                        
                    }
                    else
                    {

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Source Name " + Invoice.SourceName + " not found");
                    }
                }

                SelectResponse<Dc> dcinfo = new SelectResponse<Dc>();

                if (!string.IsNullOrEmpty(Invoice.BuyerName))
                {
                    var orginfo = await _ContactManager.GetContactByUserNameAsync(srequest, Invoice.BuyerName);
                    if (orginfo.Result != null)
                    {
                        Invoice.OrganizationId = orginfo.Result.ContactId;
                    }
                    else
                    {

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Buyer Name " + Invoice.BuyerName + " not found");
                    }
                    // A missing default org contact is not an error; OrgContactId then keeps its
                    // deserialized value.
                    var spocInfo = await _orgContactManager.GetDefaultOrgContactAsync(srequest,Invoice.OrganizationId);
                    if(spocInfo.Result != null) Invoice.OrgContactId = spocInfo.Result.OrgContactId;

                    if(!string.IsNullOrEmpty(Invoice.BillTo))
                    {
                        // Buyer addresses use the fourth comma field (index 3), unlike the source
                        // addresses. A name that matches nothing is not an error here; it falls
                        // through to the fallback below.
                        var BillToInfo = await addrManager.GetAddressByNameAsync(srequest, Invoice.OrganizationId, Invoice.BillTo.Split(',')[3]);
                        if (BillToInfo.Result != null)
                        {
                            Invoice.BillToAddressId = BillToInfo.Result.ContactAddressId;
                        }
                    }
                    if(!string.IsNullOrEmpty(Invoice.ShipTo))
                    {
                        var ShipToInfo = await addrManager.GetAddressByNameAsync(srequest, Invoice.OrganizationId, Invoice.ShipTo.Split(',')[3]);
                        if (ShipToInfo.Result != null)
                        {
                            Invoice.ShipToAddressId = ShipToInfo.Result.ContactAddressId;
                        }
                    }
                    // If bill-to is still unresolved, the buyer's first address is used for it,
                    // and also for ship-to when ship-to is unset. For example, if ShipTo resolved
                    // to 42 and BillTo failed, BillTo becomes the first address and ShipTo stays
                    // 42. Only a buyer with no addresses at all fails.
                    if(Invoice.BillToAddressId == 0)
                    {
                        var billtoinfo = await addrManager.GetAddressesByContactIdAsync(srequest, Invoice.OrganizationId);
                        if(billtoinfo.Result.Count > 0)
                        {
                            Invoice.BillToAddressId = billtoinfo.Result[0].ContactAddressId;
                            if(Invoice.ShipToAddressId == 0)
                            Invoice.ShipToAddressId = billtoinfo.Result[0].ContactAddressId;
                        }
                        else return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Bill To Address Does Not Exist");
                    }
                }
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Buyer Name not found");
                }


                // branchid is added only when the identity has no settings collection at all.
                // Existing settings are left untouched even if they lack a branchid.
                if (request.Identity.Settings == null)
                {
                    request.Identity.AddSetting("branchid", Invoice.BranchId);
                }
                // Any incoming TaxAmount is overwritten with the CGST and SGST sum, so 9 and 9
                // give 18.
                Invoice.TaxAmount = Invoice.OUTPUTCGST + Invoice.OUTPUTSGST;
                foreach (InvoiceItem_SAP item in Invoice.InvoiceItems)
                {
                    // RowTotal is always recomputed from the item's own fields, so quantity 3 at
                    // unit price 12.5 gives 37.5.
                    item.RowTotal = item.Quantity * item.UnitPrice;
                    //ItemName validation
                    if (!string.IsNullOrEmpty(item.Description))
                    {
                        // Items are matched by Description. An unmatched item gets a null
                        // MaterialCode rather than an error, so an import can succeed with null
                        // material codes.
                        var iteminfo = await itemmanager.GetItembyNameAsync(srequest, item.Description);
                        if (iteminfo.Result != null)
                        {
                            item.MaterialCode = iteminfo.Result.SKU;
                        }
                        else 
                        { 
                            item.MaterialCode = null; 
                        }
                    } else
                    {
                        item.MaterialCode=null;
                    }

                }
 
                // Reflection copies every property GetProperties returns into the expando under
                // its lowercased name, so ShipFromAddressId becomes "shipfromaddressid". The
                // InvoiceItems list goes in as one value.
                foreach (System.Reflection.PropertyInfo propertyInfo in typeof(Galmelio.Transact.Invoices.Requests.Invoice_SAP).GetProperties())
                {
                    var currentValue = propertyInfo.GetValue(Invoice);
                    expando.Add(propertyInfo.Name.ToLower(), currentValue);
                }
                // The flag is added again after the copy so the returned object is still marked as
                // an integration request.
                expando.Add("isintegration", true);
                // Replacing dictObj is what makes the response below carry the enriched expando
                // instead of the original request object.
                dictObj = expando;
            }
            FormActionResponse returnresponse = new FormActionResponse();
            returnresponse.Obj = dictObj as System.Dynamic.ExpandoObject;
            // The primary key is always the provider's DefaultPKValue on both paths; this method
            // saves nothing itself.
            returnresponse.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
        }
    }
}
