/*
 * Creates a single-line credit or debit note from posted request values, then returns those values
 * with the saved journal's details added. It reads optional lowercase keys from the request
 * dictionary and resolves the managers it needs. It then loads the create form by its code; if
 * that form is missing, nothing is saved and the parameters go back as posted. Otherwise it
 * checks, in order, the series, the contact's organization, that organization's first address, a
 * sales person and the item, and returns an error response at the first one that fails. It builds
 * an Invoice and a dynamic field object, saves them through the form manager, and writes the new
 * key and journal fields back into the same dictionary it returns.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Contacts.Infos;
using Galmelio.CRM.Contacts.Managers;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Taxes.Managers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Series.Managers;

namespace Galmelio.Transact.Invoices.ActionProviders
{
    public partial class CreditDebitNoteInvoiceActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Takes no arguments; its input comes from providerObject and request. Each failure
        /// returns early through CreateErrorResponse, with code "1" for failed lookups and "417"
        /// for a failed save.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> PerformAction()
        {
            var id = providerObject.IdValue;
            var parametersObject = providerObject.RequestObject;
            var parametersHashTable = providerObject.DocParametersList;
            // Starts as the provider's default key and is replaced by the key that
            // SaveDynFormAsync returns.
            var pkValue = providerObject.DefaultPKValue;

            // The request object is used as a string-keyed dictionary, so the reads below, the
            // later write-backs and the returned object all refer to this same instance.
            var parameters = parametersObject as IDictionary<string, dynamic>;
            dynamic obj = new ExpandoObject();
            // Set on the shared request, which is also passed straight to SaveDynFormAsync further
            // down.
            request.DisableEventLog = true;
            var selectRequest = SelectRequest.FromRequest(request);
            var invoice = new Invoice();
            // Serialized before any write-back, so json and the journalObject built from it hold
            // the values exactly as posted.
            var json = System.Text.Json.JsonSerializer.Serialize(parameters);
            var journalNo = "";
            var refNo = "";
            var journalDate = "";
            DateTime? refDate = null;
            long lobId = 0;
            long contactId = 0;
            long parameterOrgContactId = 0;
            decimal totalAmount = 0.00M;
            long branchId = 0;
            long itemId = 0;
            long seriesId = 0;
            long journalId = 0;
            int journalTypeId = 0;
            int journalStatusId = 0;
            long organizationId = 0;
            long journalEntryId = 0;
            long salesPersonId = 0;
            int invoiceTyypeId = 0;
            long orgContactId = 0;
            string orgName = string.Empty;
            long paymentTermItemId = 0;
            long taxGroupId = 0;
            long paymentTermId = 0;
            long ledgerId = 0;
            string systemNotes = "";

            ActionResponse<FormActionResponse> returnObject = new ActionResponse<FormActionResponse>();
            returnObject.Result = new FormActionResponse();
            // Each key is read only if present; a missing key keeps the default above. Numeric
            // values go through ToString and then Convert, so a posted 12 or "12" both give 12,
            // while non-numeric text throws FormatException and ends the action.
            if (parameters.ContainsKey("journalno"))
                journalNo = parameters["journalno"].ToString();
            if (parameters.ContainsKey("journalid"))
                journalId = Convert.ToInt64(parameters["journalid"].ToString());
            if (parameters.ContainsKey("refno"))
                refNo = parameters["refno"].ToString();
            // Parsed with Convert.ToDateTime under the current culture; when the key is absent,
            // refDate stays null, which decides the refdate field set further down.
            if (parameters.ContainsKey("refdate"))
                refDate = Convert.ToDateTime(parameters["refdate"].ToString());
            // Kept as the raw posted string and never parsed in this method.
            if (parameters.ContainsKey("journaldate"))
                journalDate = parameters["journaldate"].ToString();
            // This single amount becomes the item's unit price and total, the invoice total and
            // the assessable amount.
            if (parameters.ContainsKey("totalamount"))
                totalAmount = Convert.ToDecimal(parameters["totalamount"].ToString());
            if (parameters.ContainsKey("journaltypeid"))
                journalTypeId = Convert.ToInt32(parameters["journaltypeid"].ToString());
            if (parameters.ContainsKey("journalstatusid"))
                journalStatusId = Convert.ToInt32(parameters["journalstatusid"].ToString());
            if (parameters.ContainsKey("seriesid"))
                seriesId = Convert.ToInt64(parameters["seriesid"].ToString());
            if (parameters.ContainsKey("organizationid"))
                organizationId = Convert.ToInt64(parameters["organizationid"].ToString());
            if (parameters.ContainsKey("organizationid_contactname"))
                orgName = parameters["organizationid_contactname"].ToString();
            if (parameters.ContainsKey("journalentryid"))
                journalEntryId = Convert.ToInt64(parameters["journalentryid"].ToString());
            if (parameters.ContainsKey("lobid"))
                lobId = Convert.ToInt64(parameters["lobid"].ToString());
            // 6 selects the debit-note app code and the debit-note ledger lookup, and 7 selects
            // the credit-note app code. Every type, including 6, still saves through the
            // credit-note create form named below.
            if (parameters.ContainsKey("invoicetypeid"))
                invoiceTyypeId = Convert.ToInt32(parameters["invoicetypeid"].ToString());
            // In effect required: a zero or absent contactid ends the action with an error, and a
            // nonzero one is the key used to load the organization.
            if (parameters.ContainsKey("contactid"))
                contactId = Convert.ToInt64(parameters["contactid"].ToString());
            if (parameters.ContainsKey("orgcontactid"))
                parameterOrgContactId = Convert.ToInt64(parameters["orgcontactid"].ToString());
            if (parameters.ContainsKey("salespersonid"))
                salesPersonId = Convert.ToInt64(parameters["salespersonid"].ToString());
            if (parameters.ContainsKey("itemid"))
                itemId = Convert.ToInt64(parameters["itemid"].ToString());
            if (parameters.ContainsKey("branchid"))
                branchId = Convert.ToInt64(parameters["branchid"].ToString());
            if (parameters.ContainsKey("taxgroupid"))
                taxGroupId = Convert.ToInt64(parameters["taxgroupid"].ToString());
            if (parameters.ContainsKey("ledgerid"))
                ledgerId = Convert.ToInt64(parameters["ledgerid"].ToString());
            if (parameters.ContainsKey("systemnotes"))
                systemNotes = parameters["systemnotes"].ToString();
            var journalObject = Unibase.Core.Helpers.JsonHelper.DeserializeJson<ExpandoObject>(json);
            // Managers are resolved from the dependency container on every call.
            var invoiceManager = Unibase.Dependency.DependencyConfig.Resolve<IInvoiceManager>();
            var itemManager = Unibase.Dependency.DependencyConfig.Resolve<IItemManager>();
            var orderManager = Unibase.Dependency.DependencyConfig.Resolve<IOrderManager>();
            var dcManager = Unibase.Dependency.DependencyConfig.Resolve<IDcManager>();
            var contactManager = Unibase.Dependency.DependencyConfig.Resolve<IContactManager>();
            var orgContactManager = Unibase.Dependency.DependencyConfig.Resolve<IOrgContactManager>();
            var organizationManager = Unibase.Dependency.DependencyConfig.Resolve<IOrganizationManager>();
            var addressManager = Unibase.Dependency.DependencyConfig.Resolve<IAddressManager>();
            var paymentTermManager = Unibase.Dependency.DependencyConfig.Resolve<IPaymentTermManager>();
            var taxManager = Unibase.Dependency.DependencyConfig.Resolve<ITaxManager>();
            var companyManager = Unibase.Dependency.DependencyConfig.Resolve<ICompanyManager>();
            var formManager = Unibase.Dependency.DependencyConfig.Resolve<IFormManager>();
            var appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            var seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();
            var lobManager = Unibase.Dependency.DependencyConfig.Resolve<ILobManager>();
            var journalManager = Unibase.Dependency.DependencyConfig.Resolve<IVoucherManager>();
            var invoiceChargeRequests = new List<InvoiceCharge>();
            var invoiceTaxAllocRequests = new List<InvoiceTaxAlloc>();
            var journalAllocationRequests = new List<Galmelio.Transact.Accounting.Requests.JournalAlloc>();
            // Code of the create form that receives the save; it does not change with
            // invoicetypeid.
            var frmCode = "Galmelio_Extension_Transact_CreditNote_App_CreditNote_CreateCreditNote";

            var form1 = await formManager.GetFormAsync(selectRequest, frmCode);

            // When this form is not found, the method skips to the end and returns the parameters
            // as posted, with PkValue 0 and no error response.
            if (form1.Result != null)
            {
                long installedAppId = 0;
                // A second select request built from the same request; the lookups inside this
                // block use selectReq, while the form, ledger and journal lookups use
                // selectRequest.
                var selectReq = SelectRequest.FromRequest(request);
                var frmCode1 = "";
                // Any type other than 6 or 7 leaves the code empty, so the installed-app lookup
                // then runs with an empty code.
                if (invoiceTyypeId == 6)
                    frmCode1 = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                else if (invoiceTyypeId == 7)
                    frmCode1 = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";

                var installedApp = await appManager.GetInstalledAppAsync(selectReq, frmCode1);
                if (installedApp.Result != null)
                    installedAppId = Convert.ToInt64(installedApp.Result.InstalledAppId);

                // A series that cannot be found stops the action before any contact lookup.
                var series = await seriesManager.GetSeriesAsync(selectReq, seriesId);
                if (series.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Series Name Does Not Exist");
                }

                var lobName = string.Empty;
                // A line of business that cannot be found is not an error; lobId is still passed
                // on as posted.
                var lob = await lobManager.GetLobAsync(selectReq, lobId);
                if (lob.Result != null)
                    lobName = lob.Result.LobName;

                var organization = new SelectResponse<Organization>();
                long organiztionContactId = 0;
                // contactid is looked up as an organization. A posted organizationid or
                // organization name takes precedence; only empty ones are filled from the lookup
                // and written back into parameters, so the returned dictionary carries them.
                if (contactId != 0)
                {
                    organization = await organizationManager.GetOrganizationAsync(selectReq, contactId);
                    if (organization.Result != null)
                    {
                        organiztionContactId = organization.Result.OrganizationId;
                        if (organizationId == 0)
                        {
                            organizationId = organiztionContactId;
                            parameters["organizationid"] = organizationId;
                        }

                        if (string.IsNullOrEmpty(orgName))
                        {
                            orgName = organization.Result.OrganizationName;
                            parameters["organizationid_contactname"] = orgName;
                        }
                        // Example: DefaultOrgContactId 0 with OrganizationId 42 gives orgContactId
                        // 42, while DefaultOrgContactId 57 gives 57.
                        if (organization.Result.DefaultOrgContactId != 0)
                            orgContactId = organization.Result.DefaultOrgContactId;
                        else
                            orgContactId = organization.Result.OrganizationId;
                    }
                    else
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "CIN does not exists");
                    }
                }
                // A posted contactid of 0 fails here; a nonzero one that finds no organization has
                // already returned from the block above.
                if (contactId == 0)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "CIN does not exists");
                }

                // Addresses are fetched by the organization's id, not the posted contactid, and
                // the first address returned is used as the contact's side of the note.
                var addressResponse = await addressManager.GetAddressesByContactIdAsync(selectReq, organiztionContactId);
                var addressId = 0L;
                if (addressResponse.Result.Count != 0)
                    addressId = addressResponse.Result[0].ContactAddressId;
                else
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", organization.Result.ContactName + " has No Address");
                }
                // A posted sales person must exist as an employee and is replaced by that
                // employee's EmployeeId. With none posted, the manager assigned to this line of
                // business and address is used, and finding neither is an error.
                if (salesPersonId != 0)
                {
                    var employee = await contactManager.GetEmployeeAsync(selectReq, salesPersonId);
                    if (employee.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Sales Person doesn't exist");
                    }
                    salesPersonId = employee.Result.EmployeeId;
                }
                else
                {
                    var getManager = await contactManager.GetManagerAsync(selectReq, lobId, addressId);
                    if (getManager.Result == null)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "Assign sales person for this address and lob.");
                    }
                    salesPersonId = getManager.Result.EmployeeId;
                }

                // Optional: when no term is found for this organization and line of business, both
                // ids stay 0 in the saved fields.
                var paymentTerrms = await paymentTermManager.GetPaymentTermByOrgAsync(selectReq, organizationId, lobId);
                if (paymentTerrms.Result != null)
                {
                    paymentTermId = paymentTerrms.Result.PaymentTermId;
                    paymentTermItemId = paymentTerrms.Result.PaymentTermItemId;
                }
                var invoiceItemRequestList = new List<InvoiceItem>();
                // The item is checked before the ledger lookup, so an unknown item fails even when
                // a ledger was posted.
                var item = await itemManager.GetItemAsync(selectReq, itemId);
                if (item.Result == null)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("1", "item doesn't exist");
                }

                // When no ledger is posted, one is looked up by tax group, for a debit note (type 6)
                // as a debit note and otherwise as a credit note, always Indirect. If that lookup
                // finds nothing, ledgerId stays 0 and the item's AccountId is 0.
                if (ledgerId == 0)
                {
                    var ledgerResponse = await invoiceManager.GetLedgerByTaxGroupAsync(selectRequest, invoiceTyypeId == 6 ? InvoiceType.DebitNote : InvoiceType.CreditNote, InvoiceMode.Indirect, lobId, taxGroupId);
                    if (ledgerResponse.Result != null)
                    {
                        ledgerId = ledgerResponse.Result.LedgerId;
                    }
                }

                // Always true here, because a null item has already returned. The note has one
                // line at quantity 1 and the full amount: for example, totalamount 1500 gives
                // UnitPrice 1500 and TotalAmount 1500, posted to ledgerId with no row discount.
                if (item.Result != null)
                {
                    var invoiceItemRequest = new InvoiceItem()
                    {
                        InvoiceItemId = 0,
                        OrderItemId = 0,
                        InvoiceItemStatusId = 1,
                        Description = "",
                        RefNo = refNo,
                        UnitPrice = totalAmount,
                        ItemId = item.Result.ItemId,
                        TaxGroupId = taxGroupId,
                        TotalAmount = totalAmount,
                        AccountId = ledgerId,
                        RowDiscount = 0,
                        Quantity = 1
                    };
                    invoiceItemRequestList.Add(invoiceItemRequest);

                }

                // The charge, tax-allocation and journal-allocation lists all stay empty, and
                // AutoAdjustment and AutoDc are both off.
                invoice.TotalAmount = totalAmount;
                invoice.InvoiceItems = invoiceItemRequestList;
                invoice.InvoiceCharges = invoiceChargeRequests;
                invoice.AutoAdjustment = false;
                invoice.AutoDc = false;
                invoice.InvItemTaxAdjustments = invoiceTaxAllocRequests;
                invoice.JournalAlloc = journalAllocationRequests;
                invoice.AdjustmentAccountId = 0;
                invoice.InvoiceId = 0;
                invoice.SystemNotes = systemNotes;
                invoice.RefInvoiceId = 0;
                invoice.OrgContactId = orgContactId;
                invoice.OrganizationId = organizationId;
                // billTo is the contact's address and returnedTo is the posted branch id. Below,
                // the branch fills the bill-to and ship-to fields, while the contact address fills
                // bill-from and ship-from.
                var billTo = addressId;
                var returnedTo = branchId;


                // Field values for the dynamic form, keyed by field name. Most are fixed at 0,
                // false or null; only those taken from variables depend on the request.
                obj.invoiceid = 0;
                obj.invoiceno = null;
                obj.tempjournalno = null;
                obj.invoicetypeid = invoiceTyypeId;
                obj.systemnotes = systemNotes;
                obj.branchid = branchId;
                obj.orderid = 0;
                obj.refinvoiceid = 0;
                obj.journalid = 0;
                obj.adjustment = 0;
                obj.taxamount = 0;
                obj.assessableamount = totalAmount;
                obj.assessableadjustment = 0;
                obj.consumedwallet = 0;
                obj.isseperateexcise = false;
                obj.includeincampaign = false;
                obj.autodc = false;
                obj.adjustmentaccountid = 0;
                obj.autoadjustment = false;
                obj.organizationid = organizationId;
                obj.taxadjustment = 0;
                obj.journalno = 0;
                obj.hidebomitems = false;
                obj.gstnoapplied = false;
                obj.excisetotal = 0;
                obj.aftertaxdiscount = 0;
                obj.aftertaxexpense = 0;
                obj.templateid = 0;
                obj.expenseamount = 0;
                obj.clearanceamount = 0;
                obj.paidamount = 0;
                obj.cformdate = 0;
                // The issue date is taken from the server clock in UTC. Duedate reuses the submitted
                // journaldate string unchanged, and so does refdate when no refdate is posted.
                obj.issuedate = DateTime.UtcNow;
                obj.exchangerate = 0;
                obj.currencyid = 0;
                obj.additionalinfo = 0;
                obj.dcid = 0;
                obj.stageid = 0;
                // Every note is saved with status 3. journalno stays 0 here, and the real number
                // is read back from the saved journal afterwards.
                obj.InvoiceStatusId = 3;
                obj.paymenttermitemid = paymentTermItemId;
                obj.discountamount = 0;
                obj.isobinvoice = false;
                obj.isseperatediscountaccount = false;
                obj.tcstaxcodeid = 0;
                obj.tcstaxcodeaccountid = 0;
                obj.dueamount = 0;
                obj.grossamount = 0;
                obj.invoice_seriesid = 0;
                obj.orgcontactid = orgContactId;
                obj.journaldate = journalDate;
                obj.duedate = journalDate;
                // The object cast lets a DateTime? and a string share one ?? expression; a null
                // refDate boxes to null, so the journaldate string is used instead.
                obj.refdate = (object)refDate ?? journalDate;
                obj.seriesid = seriesId;
                obj.refno = refNo;
                // Fixed text that is not read from the organization.
                obj.gstno = "GSTIN not Assigned";
                obj.excludefromcampaign = false;
                obj.waybillno = "";
                obj.billtoaddressid = returnedTo;
                obj.billfromaddressid = billTo;
                obj.shiptoaddressid = returnedTo;
                obj.shipfromaddressid = billTo;
                obj.lobid = lobId;
                obj.salespersonid = salesPersonId;
                obj.paymenttermid = paymentTermId;
                obj.paymentmethodid = 0;
                obj.istaxinclusive = false;
                // The whole Invoice built above, including its single item, travels in this one
                // field.
                obj.invoiceitem = invoice;
                obj.tcsapplied = false;
                obj.tcstaxrate = 0;
                obj.tcsadjustment = 0;
                obj.tcsamount = 0;

                // Saved with the original request and the form's id. An error status returns code
                // 417 with the form manager's message, and nothing is written back to parameters.
                var frmData = await formManager.SaveDynFormAsync(request, form1.Result.FormId, obj);
                if (frmData.Status == ResponseStatus.Error)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", frmData.Message.ToString());
                }

                // The returned key is treated as a journal id: it is stored as text under
                // journalid and used to load the journal.
                pkValue = frmData.Result;
                parameters["journalid"] = pkValue.ToString();
                var journalResponse = await journalManager.GetJournalAsync(selectRequest, pkValue);

                // If the journal is not found, only journalid is added. firstledgerid reports the
                // ledger used on the item line, which can be 0, while secondledgerid comes from
                // the saved journal.
                if (journalResponse.Result != null)
                {
                    parameters["journalno"] = journalResponse.Result.JournalNo.ToString();
                    parameters["journalstatusid"] = journalResponse.Result.JournalStatusId.ToString();
                    parameters["journaltypeid"] = journalResponse.Result.JournalTypeId.ToString();
                    parameters["firstledgerid"] = ledgerId.ToString();
                    parameters["secondledgerid"] = journalResponse.Result.SecondLedgerId.ToString();
                }
            }

            // The as cast gives null if the request object is not an ExpandoObject. PkValue is
            // always 0, so callers find the saved key only in the journalid entry.
            returnObject.Result.Obj = parameters as ExpandoObject;
            returnObject.Result.PkValue = 0;
            return returnObject;
        }

    }


}
