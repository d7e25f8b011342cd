/*
 * Builds an invoice request from a form action's parameters and the order they point at, then
 * returns it in the action response. ExecuteAsync reads the InvoiceParams dictionary and loads the
 * order named by its OrderKey. It then fills a new Invoice: amounts, dates and currency keys come
 * from the dictionary, while organization, contact and LOB values come from the order, and for
 * those fields the dictionary keys act only as switches. Tax rows that _AllocateTotalDocumentTax
 * derives from the same parameters become InvoiceTaxAlloc entries on the invoice. The method also
 * writes back into the incoming request: it sets PostingDate before tax allocation and replaces an
 * Unknown actor key with Unassigned.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Inventory.Constants;
using Galmelio.Transact.Invoices.Constants;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Galmelio.CRM.Places.Managers;
using System.Data.Common;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.CRM.Contacts.Infos;
using Unibase.Platform.Forms.Requests;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Series.Infos;
using Galmelio.Transact.Accounting;
using Unibase.Platform.Core.Constants;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.CRM.Places.Infos;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Inventory.Requests;
using Galmelio.Transact.Taxes;
using Galmelio.Transact.Accounting.Requests;

using Galmelio.Transact.Taxes.Infos;
using IoC = Unibase.Dependency.DependencyConfig;
using Invoice = Galmelio.Transact.Invoices.Requests.Invoice;
using InvoiceItem = Galmelio.Transact.Invoices.Requests.InvoiceItem;
using InvoiceCharge = Galmelio.Transact.Invoices.Requests.InvoiceCharge;
using InvoiceTaxAlloc = Galmelio.Transact.Invoices.Requests.InvoiceTaxAlloc;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public partial class CreditDebitNoteInvoiceActionProvider:BaseFormActionProvider,IFormActionProvider
    {
        public String ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Invoices.CreditDebitNoteInvoiceActionProvider";

        public String FormActionName => "Credit Debit Note Invoice";

        public string Description => "GalmelioTransact_CreditDebit_Note Integration Invoice ActionProvider";

        /// <summary>
        /// Uses the same Actions.CreditDebitNoteInvoice key as the single entry in AppliedApps, so
        /// changing one without the other makes the two disagree.
        /// </summary>
        public UniqueKey UniqueId => Actions.CreditDebitNoteInvoice;

        public int ActionType => 1;
        #region Public
        /// <summary>
        /// Returns a response that wraps the assembled invoice. The caller's request object and its
        /// Parameters are modified along the way.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request,FormActionProviderObject providerObject)
        {
            // Parameters is used as dynamic, so every member read from it below is bound at run
            // time and not checked by the compiler. This variable refers to request.Parameters
            // itself, so assignments through it are visible to anything that later reads
            // request.Parameters.
            dynamic Credit_Debit_Note_Inv = request.Parameters;
           
            dynamic oActionParams = new ExpandoObject();
            // Holds the Unassigned key that the invoice receives when the FormLobKey parameter is
            // present.
            oActionParams.FormLobKey = Unibase.Platform.Core.Constants.UniqueKeys.Unassigned;
            List<DocParameter> DocParameters = Credit_Debit_Note_Inv.DocParameters;
            long formkey = Credit_Debit_Note_Inv.FormKey as long? ?? 0;
            // Every invoice field below is read from this dictionary through KeyVal.
            var Invoice = Credit_Debit_Note_Inv.InvoiceParams as IDictionary<string, object>;
            
            IInvoiceManager iInvoiceManager = IoC.Resolve<IInvoiceManager>();
            IItemManager iItemManager = IoC.Resolve<IItemManager>();
            IOrderManager iOrderManager = IoC.Resolve<IOrderManager>();
            IDcManager iIDcManager = IoC.Resolve<IDcManager>();
            IContactManager iContactManager = IoC.Resolve<IContactManager>();
            IOrgContactManager iOrgContactManager = IoC.Resolve<IOrgContactManager>();
           
            IOrganizationManager iOrganizationManager = IoC.Resolve<IOrganizationManager>();
            IAddressManager iAddressManager = IoC.Resolve<IAddressManager>();
            IPaymentTermManager iPaymentTermManager = IoC.Resolve<IPaymentTermManager>();
            ITaxManager iTaxManager = IoC.Resolve<ITaxManager>();
            ICompanyManager iCompanyManager = IoC.Resolve<ICompanyManager>();
            IFormManager iFormManager = IoC.Resolve<IFormManager>();
            IAppManager iAppManager = IoC.Resolve<IAppManager>();
            ISeriesManager iSeriesManager = IoC.Resolve<ISeriesManager>();
            ILobManager iLobManager = IoC.Resolve<ILobManager>();
            var Invoice1Res = new Invoice();
            var ExecuteDraftOrderToInvoiceRes = ActionResponse<FormActionResponse>.Return(Invoice1Res);
          
            // An absent or non-long OrderKey becomes 0. For example, a boxed int 5 fails the `as
            // long?` test, yields null and falls back to 0. SelectRequest.FromRequest carries the
            // incoming request's context into the lookup. The resulting order supplies the
            // organization, contact and LOB values used further down.
            var Orderres = (await iOrderManager.GetOrderAsync(SelectRequest.FromRequest(request), Invoice.KeyVal("OrderKey") as long? ?? 0)).Result;
          var iVoucherManager = IoC.Resolve<IVoucherManager>();

            var pInvoices = new SelectResponse<Galmelio.Transact.Invoices.Infos.Invoice>();
                    // Repeats the conversion used for the order lookup, so the invoice's OrderKey
                    // matches the order that was fetched.
                    var OrderKeyFrmReq = Invoice.KeyVal("OrderKey") as long? ??  0;

                    Invoice invoice = new Invoice();
                    // Starts Tags as an empty list rather than null.
                    invoice.Tags = new List<Unibase.Platform.Objects.Tags>();
                    invoice.OrderKey = OrderKeyFrmReq;

                    if (Invoice.KeyVal("ItemKeysInOrder") != null && Invoice.KeyVal("ItemKeysInOrder") != "")
                    {
                        invoice.ItemKeysInOrder = (string)Invoice.KeyVal("ItemKeysInOrder");
                    }

                    // Only the presence of OrganizationKey is tested here. Its value is ignored
                    // and the key is taken from the fetched order.
                    if (Invoice.KeyVal("OrganizationKey") != null && Invoice.KeyVal("OrganizationKey") != "")
                    {
                        invoice.OrganizationKey = Orderres.OrganizationId;
                    }

                    if (Invoice.KeyVal("FormLobKey") != null && Invoice.KeyVal("FormLobKey") != "")
                    {
                        // oActionParams.FormLobKey is always Unassigned at this point, so the
                        // invoice gets Unassigned whatever value the parameter held.
                        invoice.FormLobKey = oActionParams.FormLobKey;
                    }

                    if (Invoice.KeyVal("OrganizationName") != null && Invoice.KeyVal("OrganizationName") != "")
                    {
                        invoice.OrganizationName = Orderres.OrganizationName;
                    }

                    // Fields guarded by both a null check and an empty-string check skip an empty
                    // string. Fields guarded by a null check alone, such as TotalTaxExemptAmount
                    // below, attempt the cast on any non-null value.
                    if (Invoice.KeyVal("TotalChargeTaxExemptAmount") != null && Invoice.KeyVal("TotalChargeTaxExemptAmount") != "")
                    {
                        invoice.TotalChargeTaxExemptAmount = (decimal)Invoice.KeyVal("TotalChargeTaxExemptAmount");
                    }

                    if (Invoice.KeyVal("TotalTaxExemptAmount") != null  )
                    {
                        invoice.TotalTaxExemptAmount = (decimal)Invoice.KeyVal("TotalTaxExemptAmount");
                    }

                    if (Invoice.KeyVal("Status") != null && Invoice.KeyVal("Status") != "")
                    {
                        // Status arrives as a string and is converted to the invoice's integer
                        // State through ToStateInt.
                        invoice.State = ((string)Invoice.KeyVal("Status")).ToStateInt();
                    }

                    if (Invoice.KeyVal("TransactionCurrencyKey") != null )
                    {
                        invoice.TransactionCurrencyKey = (long)Invoice.KeyVal("TransactionCurrencyKey");
                    }

                    if (Invoice.KeyVal("ExchangeRate") != null && Invoice.KeyVal("ExchangeRate") != "")
                    {
                        invoice.ExchangeRate = (decimal)Invoice.KeyVal("ExchangeRate");
                    }

                    if (Invoice.KeyVal("OrganizationCurrencyKey") != null && Invoice.KeyVal("OrganizationCurrencyKey") != "")
                    {
                        invoice.OrganizationCurrencyKey = (long)Invoice.KeyVal("OrganizationCurrencyKey");
                    }

                    if (Invoice.KeyVal("DocumentNumber") != null && Invoice.KeyVal("DocumentNumber") != "")
                    {
                        invoice.DocumentFormNumber = (string)Invoice.KeyVal("DocumentNumberFormatted");
                    }

                    if (Invoice.KeyVal("PaymentTermsKey") != null )
                    {
                        invoice.PaymentTermKey = (long)Invoice.KeyVal("PaymentTermsKey");
                    }

                    if (Invoice.KeyVal("InvoiceDate") != null && Invoice.KeyVal("InvoiceDate") != "")
                    {
                        invoice.InvoiceDate = (DateTime)Invoice.KeyVal("InvoiceDate");
                    }

                    // Parameter names map onto differently named invoice fields: BasicPrice to
                    // TotalItemAmount, SubtotalExcludingChargesandTax to TotalChargeAmount,
                    // TotalOrderTimeTax to TotalItemTaxAmount and TotalOrderTimeCharges to
                    // TotalChargeTaxAmount. Each has a Currency-prefixed twin that fills the
                    // matching ...Currency field.
                    if (Invoice.KeyVal("BasicPrice") != null )
                    {
                        invoice.TotalItemAmount = (decimal)Invoice.KeyVal("BasicPrice");
                    }

                    if (Invoice.KeyVal("CurrencyBasicPrice") != null )
                    {
                        invoice.TotalItemAmountCurrency = (decimal)Invoice.KeyVal("CurrencyBasicPrice");
                    }

                    if (Invoice.KeyVal("SubtotalExcludingChargesandTax") != null )
                    {
                        invoice.TotalChargeAmount = (decimal)Invoice.KeyVal("SubtotalExcludingChargesandTax");
                    }

                    if (Invoice.KeyVal("CurrencySubtotalExcludingChargesandTax") != null && Invoice.KeyVal("CurrencySubtotalExcludingChargesandTax") != "")
                    {
                        invoice.TotalChargeAmountCurrency = (decimal)Invoice.KeyVal("CurrencySubtotalExcludingChargesandTax");
                    }

                    if (Invoice.KeyVal("TotalOrderTimeTax") != null && Invoice.KeyVal("TotalOrderTimeTax") != "")
                    {
                        invoice.TotalItemTaxAmount = (decimal)Invoice.KeyVal("TotalOrderTimeTax");
                    }

                    if (Invoice.KeyVal("CurrencyTotalOrderTimeTax") != null )
                    {
                        invoice.TotalItemTaxAmountCurrency = (decimal)Invoice.KeyVal("CurrencyTotalOrderTimeTax");
                    }

                    if (Invoice.KeyVal("TotalOrderTimeCharges") != null )
                    {
                        invoice.TotalChargeTaxAmount = (decimal)Invoice.KeyVal("TotalOrderTimeCharges");
                    }

                    if (Invoice.KeyVal("CurrencyTotalOrderTimeCharges") != null && Invoice.KeyVal("CurrencyTotalOrderTimeCharges") != "")
                    {
                        invoice.TotalChargeTaxAmountCurrency = (decimal)(Invoice.KeyVal("CurrencyTotalOrderTimeCharges"));
                    }

                    if (Invoice.KeyVal("DiscountAmount") != null )
                    {
                        invoice.DiscountAmount = (decimal)Invoice.KeyVal("DiscountAmount");
                    }

                    if (Invoice.KeyVal("CurrencyDiscountAmount") != null && Invoice.KeyVal("CurrencyDiscountAmount") != "")
                    {
                        invoice.DiscountAmountCurrency = (decimal)Invoice.KeyVal("CurrencyDiscountAmount");
                    }

                    // SubTotal and CurrencySubTotal fill the invoice totals TotalAmount and
                    // TotalAmountCurrency.
                    if (Invoice.KeyVal("SubTotal") != null && Invoice.KeyVal("SubTotal") != "")
                    {
                        invoice.TotalAmount = (decimal)Invoice.KeyVal("SubTotal");
                    }

                if (Invoice.KeyVal("CurrencySubTotal") != null && Invoice.KeyVal("CurrencySubTotal") != "")
                    {
                        invoice.TotalAmountCurrency = (decimal)Invoice.KeyVal("CurrencySubTotal");
                    }

                    if (Invoice.KeyVal("ContactKey") != null && Invoice.KeyVal("ContactKey") != "")
                    {
                        // Contact.Key and ContactKey are both set from the order's OrgContactId,
                        // so the link and the plain key always agree.
                        invoice.Contact = new Unibase.Platform.Objects.Model.ObjLink();
                        invoice.Contact.Key = Orderres.OrgContactId;
                        invoice.ContactKey = Orderres.OrgContactId;
                    }
                    if (Invoice.KeyVal("LOBKey") != null && Invoice.KeyVal("LOBKey") != "")
                    {
                        // The LOB link and LOBKey are filled the same way, both from the order's
                        // LobId.
                        invoice.LOB = new Unibase.Platform.Objects.Model.ObjLink();
                        invoice.LOB.Key = Orderres.LobId;
                        invoice.LOBKey = Orderres.LobId;
                    }



                // Writes through to request.Parameters, so the tax allocation call, which is
                // passed that same object, sees PostingDate equal to DocumentDate.
                Credit_Debit_Note_Inv.PostingDate = Credit_Debit_Note_Inv.DocumentDate;
                    var Items = new List<InvoiceItem>();
                    var Charges = new List<InvoiceCharge>();
                    // This instance serves only as an initial value, because each tax row below
                    // gets its own new object.
                    var Tax = new InvoiceTaxAlloc();
                    // The allocation receives the raw request parameters and the provider's
                    // company key. A null result leaves the invoice with an empty tax adjustment
                    // list.
                    dynamic InvoiceTaxParams = _AllocateTotalDocumentTax(request, request.Parameters, providerObject.CompanyKey);
                    var InvoiceTaxAllocs = new List<InvoiceTaxAlloc>();
                    if (InvoiceTaxParams != null)
                    {
                        foreach (dynamic taxParam in InvoiceTaxParams.InvoiceTaxRequests)
                        {
                            // A fresh object is needed for each row. Reusing one instance would
                            // make every list entry point to the same allocation, all holding the
                            // last row's values.
                            Tax = new InvoiceTaxAlloc();

                            // TaxKey and Amount are copied only when the row has them, so a
                            // missing value leaves the InvoiceTaxAlloc default in place.
                            if (taxParam.KeyVal("TaxKey") != null)
                            {
                                Tax.TaxKey = taxParam.TaxKey;
                            }

                            if (taxParam.KeyVal("InvoicedAmount") != null)
                            {
                                Tax.Amount = taxParam.InvoicedAmount;
                            }
                            // The document-level keys come from the top-level parameters and are
                            // the same on every tax row.
                            Tax.TransactDctKey = Credit_Debit_Note_Inv.TransactDctKey;
                            Tax.TransactDocHeaderKey = Credit_Debit_Note_Inv.TransactDocHeaderKey;
                            Tax.DctOrderKey = Credit_Debit_Note_Inv.DctOrderKey;
                            InvoiceTaxAllocs.Add(Tax);
                        }

                    }
                    // Changes the caller's request: an Unknown actor key is replaced with
                    // Unassigned, and any other actor key is left as it is.
                    if (request.ActorKey == Unibase.Platform.Core.Constants.UniqueKeys.Unknown)
                        request.ActorKey = Unibase.Platform.Core.Constants.UniqueKeys.Unassigned;

                        // Always assigned, so the invoice carries a list even when no tax rows
                        // were produced.
                        invoice.InvItemTaxAdjustments = InvoiceTaxAllocs;
                        // Replaces the initial response, which wrapped an empty Invoice, with one
                        // that wraps the populated invoice.
                        ExecuteDraftOrderToInvoiceRes = ActionResponse<FormActionResponse>.Return(invoice);

            return ExecuteDraftOrderToInvoiceRes;
        }
        #endregion

        /// <summary>
        /// A new single-entry list is built on each read, so callers that change it do not affect
        /// later reads.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.CreditDebitNoteInvoice };
    }
}
