/*
 * Builds GST e-invoice payloads for transaction invoices and refreshes stored e-invoice data from
 * the integration service. The refresh paths load invoices through the invoice manager and call
 * the service code "e-invoice_geteinvoice" once per invoice, passing its IRN and GST credentials.
 * They write the returned acknowledgement and signed data into either the e-invoice table or the
 * invoices table, and log failures for each invoice through the rule manager. The payload path
 * checks the invoice and builds an EInvoiceJsonObject with items, parties, values and e-way bill
 * details. Lookup helpers add their conditions to the caller's SelectRequest, so filters set
 * earlier stay in force for later calls that use the same request.
 */
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Managers;
using Galmelio.Transact.Integrations.EInvoice;
using Galmelio.Transact.Integrations.EInvoice.Entities;
using Galmelio.Transact.Integrations.EInvoice.Enums;
using Galmelio.Transact.Integrations.EInvoice.Requests;
using Galmelio.Transact.Integrations.EwayBill.Infos;
using Galmelio.Transact.Integrations.EwayBill.Requests;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using InvoiceInvoiceType = Galmelio.Transact.Invoices.Enums.InvoiceType;
using InventoryType = Galmelio.Transact.Inventory.Enums.InventoryType;
using ItemList = Galmelio.Transact.Integrations.EInvoice.Requests.ItemList;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Automation.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Helpers;
using Unibase.Platform.Integrations.Enums;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;

namespace Galmelio.Transact.Integrations.Managers
{
    /// <summary>
    /// Holds no fields of its own: each method resolves its managers from DependencyConfig when it
    /// runs, and writes to the database through the inherited _repository.
    /// </summary>
    internal class EInvoiceManager : BaseManager, IEInvoiceManager
    {
        /// <summary>
        /// Exposed as the "refreshEinvoices" action, with its single parameter bound from "irn".
        /// </summary>
        [ActionMethodAttribute(ApiName = "RefresheInvoices", ParamName1 = "irn", AppName = "transactintegrations", Description = "refresh e-invoices", UniqueName = "galmelio_transactintegraion_refresheinvoice", MethodName = "refresheinvoices", ModuleName = "einvoice", PackageName = "galmelio")]
        public async Task<ActionResponse> RefresheInvoicesAsync(ActionRequest request, string IRN)
        {
            // "0" is turned into an empty string, so a caller that sends 0 gets the same lookup as
            // one that sends no IRN.
            if (IRN == "0")
                IRN = string.Empty;
            // This path writes its results to the e-invoice table, not the invoices table.
            return await _RefreshEInvoicAsync(request, IRN);


        }

        /// <summary>
        /// Refreshes the e-invoice rows for each invoice that GeteInvoiceDataByIRNAsync returns.
        /// The first service error ends the whole call with a 417 response. Invoices handled before
        /// that point keep their updates. A response whose body reports failure, or a database
        /// update that fails, is only logged, and the loop goes on to the next invoice.
        /// </summary>
        private async Task<ActionResponse> _RefreshEInvoicAsync(ActionRequest request, string IRN)
        {
            //Get transact invoice api manager
            var invmanager = DependencyConfig.Resolve<IInvoiceManager>();
            //Get select request from action request
            var srequest = SelectRequest.FromRequest(request);
            //GET EINVOICE DATA BY IRN
            var invoicelist = await invmanager.GeteInvoiceDataByIRNAsync(srequest, IRN);

            // An empty result from the invoice manager ends the call before any service request is
            // made.
            if (invoicelist.Result.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("401", "Data not found");
            }

            //GET INTEGRATED AUTHENTICATION API MANAGER
            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();

            foreach (var item in invoicelist.Result)
            {

                // The IRN comes from the invoice row. The IRN argument only selects which rows are
                // loaded.
                string irn = item.IRN;

                var executeService = new ExecuteService();
                // A new GUID suffix gives each service call its own request id, including repeated
                // calls for the same invoice.
                var requestid = "GalmeLio_get_e-Invoice-" + Guid.NewGuid().ToString();

                // The payload is an ExpandoObject whose single member "irn" is added through its
                // dictionary view.
                dynamic payload = new System.Dynamic.ExpandoObject();
                var dictObj = payload as IDictionary<string, object>;
                dictObj.Add("irn", irn);
                executeService.PayLoad = payload as System.Dynamic.ExpandoObject;


                // The credentials and GSTIN come from each invoice row, so invoices from different
                // sellers are sent with their own headers.
                var headers = new Dictionary<string, object>();
                headers.Add("user_name", item.EInvGstUserName);
                headers.Add("password", item.EInvGstPassword);
                headers.Add("gstin", item.BillFrom_Gstno);
                headers.Add("requestid", requestid);
                executeService.Headers = headers;

                // The service code names the integration endpoint. Which URL and authentication it
                // uses is decided inside the integrator manager.
                var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-invoice_geteinvoice", executeService);

                // Returning here inside the foreach stops the refresh for every invoice that
                // remains.
                if (result.Status == ResponseStatus.Error)
                {
                    return ActionResponse.CreateErrorResponse("417", result.Message);
                }

                // The raw service result is turned into text and deserialized into IRNResult. Its
                // success flag and message are separate from the transport status checked above.
                var IRNResult = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNResult)) as IRNResult;
                //IF SUCCESS RESULT SAVE DATA TO EINVOICE TABLE
                if (result.Status == ResponseStatus.Success)
                {
                    // Only a body that reports success leads to a database write. Otherwise its
                    // message is logged against the invoice number.
                    if (IRNResult.success == true)
                    {
                        // The IRN filter is put on the shared srequest. The lookup below passes id
                        // 0, which adds no id condition, so the row is found by IRN alone.
                        srequest.Filter(Exp.Eq("irn", irn));
                        var einvoiceinfo = await GetEInvoiceByEInvoiceIdAsync(srequest, 0);
                        // When no e-invoice row matches the IRN, nothing is written and nothing is
                        // logged for this invoice.
                        if (einvoiceinfo.Result != null)
                        {

                            var dict = new Dictionary<string, object>();
                            // AckDt is parsed with the invariant culture, so the server's locale
                            // does not change how the date text is read.
                            dict.Add("ackdt", Convert.ToDateTime(IRNResult.result.AckDt, CultureInfo.InvariantCulture));
                            dict.Add("ackno", IRNResult.result.AckNo);
                            dict.Add("lastupdatedby", request.Identity.UserId);
                            dict.Add("lastupdateddate", DateTime.UtcNow);
                            dict.Add("signedinvoice", IRNResult.result.SignedInvoice);
                            dict.Add("signedqrCode", IRNResult.result.SignedQRCode);

                            // The update touches the row only while its einvoicestatusid is 1. A
                            // row in any other status is left unchanged, and the call still counts
                            // as a success.
                            var e = Exp.Eq("einvoicestatusid", 1);
                            e &= Exp.Eq("einvoiceid", einvoiceinfo.Result.EInvoiceId);
                            var p = new Update(Galmelio.Transact.Integrations.EInvoice.Entities.EInvoice._Table).Values(dict).Where(e);
                            //save updated result to eInvoice table

                            var res = await _repository.ExecuteAsync(request, p);
                            if (res.Status == ResponseStatus.Error)
                            {
                                // The log message is the invoice number, a hyphen and the
                                // repository message. Example: "INV-12-timeout" for invoice
                                // "INV-12".
                                var rulemanager = DependencyConfig.Resolve<IRuleManager>();
                                await rulemanager.SaveErrorLogAsync(request, null, item.InvoiceNo + "-" + res.Message, "get_einvoice", "", 0);

                            }

                        }

                    }
                    else
                    {
                        var rulemanager = DependencyConfig.Resolve<IRuleManager>();
                        await rulemanager.SaveErrorLogAsync(request, null, item.InvoiceNo + "-" + IRNResult.message, "get_einvoice", "", 0);

                    }
                }

            }
            // Reaching this point means no service call returned an error status. Database
            // failures and failed bodies may still have been logged along the way.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        /// <summary>
        /// Follows the same fetch-and-call loop as _RefreshEInvoicAsync, but writes the returned
        /// status, signed QR code and signed invoice straight to the invoices row, matched by
        /// invoiceid. It does not look up an e-invoice record first.
        /// </summary>
        private async Task<ActionResponse> _RefresheInvoicAsync(ActionRequest request, string IRN)
        {

            //Get transact invoice api manager
            var invmanager = DependencyConfig.Resolve<IInvoiceManager>();
            //Get select request from action request
            var srequest = SelectRequest.FromRequest(request);
            //GET EINVOICE DATA BY IRN
            var invoicelist = await invmanager.GeteInvoiceDataByIRNAsync(srequest, IRN);

            if (invoicelist.Result.Count == 0)
            {
                return ActionResponse.CreateErrorResponse("401", "Data not found");
            }

            //GET INTEGRATED AUTHENTICATION API MANAGER
            var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();

            foreach (var item in invoicelist.Result)
            {

                string irn = item.IRN;

                var executeService = new ExecuteService();
                var requestid = "GalmeLio_get_e-Invoice-" + Guid.NewGuid().ToString();

                dynamic payload = new System.Dynamic.ExpandoObject();
                // Here the irn member is set through dynamic member access instead of the
                // dictionary view. The payload that results is the same.
                payload.irn = irn;
                executeService.PayLoad = payload;


                var headers = new Dictionary<string, object>();
                headers.Add("user_name", item.EInvGstUserName);
                headers.Add("password", item.EInvGstPassword);
                headers.Add("gstin", item.BillFrom_Gstno);
                headers.Add("requestid", requestid);
                executeService.Headers = headers;

                var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-invoice_geteinvoice", executeService);

                if (result.Status == ResponseStatus.Error)
                {
                    // As in the other refresh, a service error stops processing of the invoices
                    // that remain.
                    return ActionResponse.CreateErrorResponse("417", result.Message);
                }

                var IRNResult = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNResult)) as IRNResult;
                //IF SUCCESS RESULT SAVE DATA TO INVOICE TABLE
                if (result.Status == ResponseStatus.Success)
                {
                    if (IRNResult.success == true)
                    {

                        // Column names here belong to galmeliotransact_invoices, whose names
                        // differ from those of the e-invoice table updated by the other refresh.
                        var _values = new Dictionary<string, object>();

                        _values.Add("einvoicetatus", IRNResult.result.Status);
                        _values.Add("lastupdatedby", request.Identity.UserId);
                        _values.Add("lastupdateddate", DateTime.UtcNow);
                        _values.Add("signedqrcode", IRNResult.result.SignedQRCode);
                        _values.Add("signedinvoice", IRNResult.result.SignedInvoice);


                        // save to invoice table
                        var einvoice = new Update("galmeliotransact_invoices").Values(_values).Where(Exp.Eq("invoiceid", item.InvoiceId));
                        // No status condition is applied, so every matched invoice row is
                        // overwritten with the latest service values.
                        var res = await _repository.ExecuteAsync(request, einvoice);
                        if (res.Status == ResponseStatus.Error)
                        {
                            var rulemanager = DependencyConfig.Resolve<IRuleManager>();
                            await rulemanager.SaveErrorLogAsync(request, null, item.InvoiceNo + "-" + res.Message, "get_einvoice", "", 0);

                        }

                    }
                    else
                    {
                        var rulemanager = DependencyConfig.Resolve<IRuleManager>();
                        await rulemanager.SaveErrorLogAsync(request, null, item.InvoiceNo + "-" + IRNResult.message, "get_einvoice", "", 0);

                    }
                }

            }
            return ActionResponse.CreateSuccessResponse("Success");
        }
        /// <summary>
        /// Exposed as the "refreshalleinvoices" action, which takes no parameter and passes an
        /// empty IRN to the invoice-table refresh.
        /// </summary>
        [ActionMethodAttribute(ApiName = "RefresheAllInvoices", AppName = "transactintegrations", Description = "refresh all tenant e-invoices", UniqueName = "galmelio_transactintegraion_refreshalleinvoice", MethodName = "refreshalleinvoices", ModuleName = "einvoice", PackageName = "galmelio")]
        public async Task<ActionResponse> RefresheInvoicesAsync(ActionRequest request)
        {
            return await _RefresheInvoicAsync(request, string.Empty);
           
        }

        /// <summary>
        /// Returns the extra discount share for one invoice item. The argument is matched against
        /// journalitemid, which the query joins to invoiceitemid, so callers pass an invoice item
        /// id.
        /// </summary>
        public async Task<DataTable> GetAddldiscountAsync(SelectRequest selectRequest, long journalitemid)
        {
            // The subquery totals, for each journal, the rowtotal of products with inventory type
            // ids 1 and 2 (totatlamount) and the rowdiscount of products whose type id is not 1,
            // 2, 5 or 7 (overaldiscountamount). The item's share is rowtotal / totatlamount *
            // overaldiscountamount, cast to two decimals. Example: rowtotal 300, total 1000,
            // discount 50 gives 15.00. It is 0 when the discount is zero or the rowtotal is not
            // positive.
            var sql = "select galmeliotransact_journalentries.journalid," +
                " galmeliotransact_journalitems.journalitemid, galmeliotransact_journalitems.rowtotal," +
                "galmeliotransact_journalitems.quantity,tp.overaldiscountamount, case when (overaldiscountamount<>0 and galmeliotransact_journalitems.rowtotal>0) then cast(galmeliotransact_journalitems.rowtotal/tp.totatlamount*overaldiscountamount as decimal (18,2)) else 0 end as addldiscount from galmeliotransact_invoiceitems" +
                " inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid" +
                " inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid" +
                " inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid" +
                " inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid" +
                " inner join (select galmeliotransact_journalentries.journalid ," +
                " sum(case when galmeliotransact_products.inventorytypeid in (1,2) then (case when galmeliotransact_journalitems.rowtotal=0 then 0 else galmeliotransact_journalitems.rowtotal end) else 0 end) totatlamount," +
                " sum(case when galmeliotransact_products.inventorytypeid not in (1,2,5,7) then galmeliotransact_journalitems.rowdiscount else 0 end) as overaldiscountamount" +
                " from galmeliotransact_invoiceitems inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid" +
                " inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid" +
                " inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid" +
                " inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid group by galmeliotransact_journalentries.journalid" +
                " ) tp on tp.journalid= galmeliotransact_journalentries.journalid" +
                " where galmeliotransact_journalitems.journalitemid=" + journalitemid.ToString();
                

            // The statement goes directly to the DbContext as raw text. The id is already written
            // into the SQL, so the parameter list stays empty.
            var _dbContext = DependencyConfig.Resolve<IDbContext>();

            var parameters = new List<Unibase.Data.Parameter>();

            // The connection comes from the select request, so the query runs against that
            // request's database.
            var dt = await _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sql, InstructionType.Text, parameters);



            return dt;


        }
        #region Generate e-Invoice 


        /// <summary>
        /// Builds the combined IRN and e-way bill payload for one invoice. It runs a series of
        /// checks that each return an ExpectationFailed error, then builds each payload section. It
        /// reads from the invoice manager, the GST manager, the e-way bill lookup and
        /// GetAddldiscountAsync.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getirnwithwaybillpayload", AppName = "transactintegrations", Description = "getirnwithwaybillpayload", UniqueName = "galmelio_transactintegraion_getirnwithwaybillpayload", MethodName = "getirnwithwaybillpayload", ModuleName = "einvoice", PackageName = "galmelio", ParamName1 = "invoiceid")]
        public async Task<SelectResponse<EInvoiceJsonObject>> GenerateIRNwithEwayBillPayLoadAsync(SelectRequest selectRequest, long InvoiceId)
        {
            var manager = DependencyConfig.Resolve<IInvoiceManager>();
            // The draft exclusion is added to selectRequest itself. A draft invoice therefore
            // comes back as "Invoice not found", and every later call that reuses this request
            // carries the same filter.
            selectRequest.Filter(!Exp.Eq(Invoices.Infos.Invoice.Property.InvoiceStatusId.ToString(), (int)Galmelio.Transact.Invoices.Enums.InvoiceStatus.Draft));
            var invoice = await manager.GetInvoiceAsync(selectRequest, InvoiceId);

            if (invoice.Result == null)
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
            }
            var invoiceinfo = invoice.Result;

            // The print view supplies the bill-from, bill-to, ship-from and shipping addresses and
            // state codes used below. The invoice entity supplies numbers, dates and party names.
            var invoiceprint_info = await manager.GetInvoicePrintAsync(selectRequest, InvoiceId);
            var invoiceprintinfo = invoiceprint_info.Result;
            if (invoiceprintinfo == null)
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
            }
            if (invoiceprintinfo.TaxClassificationId == 0)
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Tax Classification missing");
            }
            // An invoice number that begins with '#' is refused with a request to confirm the
            // invoice first.
            if (invoiceinfo.InvoiceNo.StartsWith('#'))
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Please Confirm the Invoice and Process e-Invoice");
            }
            // An IRN that is empty or exactly "NA" counts as not yet generated. Any other value
            // ends the call.
            if (!string.IsNullOrEmpty(invoiceinfo.IRN) && invoiceinfo.IRN != "NA")
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Already e-Invoice Generated");

            }
            if (!string.IsNullOrEmpty(invoiceinfo.IRN) && invoiceinfo.EInvoiceStatusId != (int)EInvoiceStatus.Cancelled  && invoiceinfo.IRN!="NA")
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Already Generated IRN for this Invoice");

            }

            // One batch object and one attribute list are shared by reference across every line
            // item.
            var bchDtls = new BchDtls { Nm = "No Batch", Expdt = null, wrDt = null };

            var attribDtls = new List<AttribDtls>();
            var attrib = new AttribDtls();
           
            attribDtls.Add(attrib);

            var GSTInvoiceTypeId = invoiceinfo.GSTInvoiceTypeId;

            // Line items are read through the same filtered selectRequest as the invoice.
            var iteminfo = await manager.GetInvoiceItemsAsync(selectRequest, invoiceinfo.InvoiceId);
            #region Adding disount 
            var itemdiscountSum = 0.0M;
            if (iteminfo.Result.Count > 0)
                itemdiscountSum = iteminfo.Result.Sum(x => x.DiscountAmount * x.Quantity);

            var disamt = invoiceinfo.DiscountAmount - itemdiscountSum;
            #endregion
            var itemsdtls = new List<ItemList>();

            var id = 0;
            foreach (var item in iteminfo.Result)
            {
                // Only items whose inventory type is Item or Service become e-invoice lines. The
                // counter id rises only for these, so SlNo runs 1, 2, 3 with no gaps even when
                // other lines are skipped.
                if (item.InventoryTypeId == (int)InventoryType.Item || item.InventoryTypeId == (int)InventoryType.Service)
                {
                    id++;
                    var iserv = "N";
                    var discountamt = item.DiscountAmount;
                    if (item.InventoryTypeId == (int)InventoryType.Service)
                        iserv = "Y";

                    if (item.DiscountAmount == 0.00M)
                    {
                        discountamt = 0.00M;
                    }
                    else
                    {
                        discountamt = RoundHelper.AwayFromZero(item.DiscountAmount * item.Quantity);
                    }
                    // TotAmt is the gross amount before any discount: unit price times quantity,
                    // rounded with the request-aware helper.
                    var TotAmt = RoundHelper.AwayFromZero(selectRequest, item.UnitPrice * item.Quantity);


                    var cgst = 0.0M;
                    var sgst = 0.0M;
                    var igst = 0.0M;
                    // The discount query is expected to return a row for every included item,
                    // because Rows[0] is read with no row check.
                    var dt = await GetAddldiscountAsync(selectRequest, item.InvoiceItemId);
                    var addldiscount = Convert.ToDecimal(dt.Rows[0]["addldiscount"]);

                    // Assessable amount is gross minus the row discount and the prorated extra
                    // discount. Example: 2 × 500 = 1000, row discount 50, extra 15 gives 935. At
                    // rate 18 the tax on the next line is 935 × 18 / 100 = 168.3, rounded to three
                    // places.
                    var _itemassamt = RoundHelper.AwayFromZero(selectRequest, item.UnitPrice * item.Quantity - (item.RowDiscount + addldiscount));
                    var _itemtaxamt = RoundHelper.AwayFromZero((_itemassamt * item.Rate / 100), 3);
                    var _discountamt = RoundHelper.AwayFromZero(selectRequest, item.RowDiscount + addldiscount);





                    // Equal bill-to and bill-from state codes, with a GST invoice type id other
                    // than 3 or 4, split the tax evenly into CGST and SGST. Every other case puts
                    // the whole tax in IGST. Example: 168.3 gives halves of 84.15 each, rounded by
                    // the request helper.
                    if (invoiceprintinfo.BillTo_StateCode == invoiceprintinfo.BillFrom_StateCode && GSTInvoiceTypeId != 3 && GSTInvoiceTypeId != 4)
                    {
                        cgst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt / 2);
                        sgst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt / 2);
                    }
                    else
                    {
                        igst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt);
                    }
                    // Tax is summed again from the rounded parts, so the line total matches CGST +
                    // SGST + IGST exactly, even after each half has been rounded.
                    _itemtaxamt = cgst + sgst + igst;
                    var _itemtotalamt = RoundHelper.AwayFromZero(selectRequest, _itemassamt + _itemtaxamt);
                    var TotItemVal = RoundHelper.AwayFromZero(selectRequest, item.ItemAssessableAmount + _itemtaxamt);
                    var addldiscAmt = 0.0M;
                    #region ItemDiscount
                    #region total Amount Not Zero
                    if (invoiceinfo.TotalAmount != decimal.Zero)
                        if (iteminfo.Result.Count > 1)
                            addldiscAmt = RoundHelper.AwayFromZero(selectRequest, item.ItemAssessableAmount * item.DiscountPercent / 100);
                        else
                        {
                            addldiscAmt = disamt;
                        }
                    #endregion
                    discountamt = RoundHelper.AwayFromZero(selectRequest, discountamt + addldiscAmt);
                    TotItemVal = RoundHelper.AwayFromZero(selectRequest, item.ItemAssessableAmount + item.TaxAmount - addldiscAmt);
                    var AssAmt = RoundHelper.AwayFromZero(selectRequest, item.RowTotal - item.DiscountAmount * item.Quantity);
                    AssAmt = RoundHelper.AwayFromZero(selectRequest, AssAmt - addldiscAmt);
                    #endregion

                    // The line uses the values from the assessable-amount block above:
                    // _itemassamt, _discountamt, _itemtotalamt and the tax split, with the country
                    // fixed to "IN".
                    var itemobj = new ItemList()
                    {

                        AssAmt = _itemassamt,
                        TotAmt = TotAmt,
                        Qty = RoundHelper.AwayFromZero(item.Quantity),
                        Barcde = null,
                        GstRt = item.Rate,
                        UnitPrice = RoundHelper.AwayFromZero(item.UnitPrice),
                        Unit = item.UnitName,
                        PrdDesc = item.ItemName,
                        CgstAmt = cgst,
                        SgstAmt = sgst,
                        IgstAmt = igst,
                        HsnCd = item.HSNCode,
                        Discount = _discountamt,
                        TotItemVal = _itemtotalamt,
                        IsServc = iserv,
                        SlNo = id.ToString(),
                        BchDtls = bchDtls,
                        AttribDtls = attribDtls,
                        OrgCntry = "IN"
                    };

                    // Unit names of three or more characters are cut to their first three. Shorter
                    // names are kept as they are.
                    if (item.UnitName.Length >= 3)
                        itemobj.Unit = item.UnitName.Substring(0, 3);

                    itemsdtls.Add(itemobj);

                }

            }

            // Header totals are summed from the built lines, so ValDtls agrees with the item list
            // line by line.
            var itemsum = itemsdtls.Sum(x => x.TotItemVal);
            var itemAsssum = itemsdtls.Sum(x => x.AssAmt);
            var itemigst = itemsdtls.Sum(x => x.IgstAmt);
            var itemcgst = itemsdtls.Sum(x => x.CgstAmt);
            var itemsgst = itemsdtls.Sum(x => x.SgstAmt);

            #region eInvoice TypeName by eInvoice Type Id 

            // Credit notes and bill-to-bill invoices map to "CRN". Debit notes and service
            // purchase invoices map to "DBN". Every other invoice type keeps "INV".
            var invoiceTypeName = "INV";
            if (invoiceinfo.InvoiceTypeId == (int)InvoiceInvoiceType.CreditNote || invoiceinfo.InvoiceTypeId == (int)InvoiceInvoiceType.BillToBill)
                invoiceTypeName = "CRN";
            else if (invoiceinfo.InvoiceTypeId == (int)InvoiceInvoiceType.DebitNote || invoiceinfo.InvoiceTypeId == (int)InvoiceInvoiceType.ServicePurchaseInvoice)
                invoiceTypeName = "DBN";
            #endregion

            var docDtls = new DocDtls()
            {
                Typ = invoiceTypeName,
                Dt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                No = invoiceinfo.InvoiceNo
            };

            var _gstmanager = DependencyConfig.Resolve<IGSTManager>();
            // A missing GST record stops the build. Its FromStateCode later becomes the dispatch
            // state code.
            var gst_info = await _gstmanager.GetGSTInvoiceAsync(selectRequest, invoiceinfo.InvoiceId);
            var gstinfo = gst_info.Result;

            if (gstinfo == null)
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "GST details not found");
            }

            if (string.IsNullOrEmpty(invoiceprintinfo.BillFrom_ZipCode))
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Seller Pin Code is Mandatory");
            }
            string sellerDtlsAddr1 = invoiceprintinfo.BillFrom_AddressLine1;
            // Address lines of 100 characters or more are cut to their first 99 characters.
            // Example: a 120-character line keeps 99.
            if (invoiceprintinfo.BillFrom_AddressLine1.Length >= 100)
                sellerDtlsAddr1 = invoiceprintinfo.BillFrom_AddressLine1.Substring(0, 99);



            var sellerDtls = new SellerDtls()
            {
                Gstin = invoiceprintinfo.BillFrom_Gstno,
                TrdNm = invoiceprintinfo.CompanyName,
                Addr1 = sellerDtlsAddr1,
                Addr2 = invoiceprintinfo.BillFrom_AddressLine2 == "" ? null : invoiceprintinfo.BillFrom_AddressLine2,
                LglNm = invoiceprintinfo.CompanyName,
                Em = null,
                Ph = null,
                Pin = Convert.ToInt64(invoiceprintinfo.BillFrom_ZipCode.Replace(" ", String.Empty)),
                Stcd = invoiceprintinfo.BillFrom_StateCode,
                Loc = invoiceprintinfo.BillFrom_CityName



            };
            if (string.IsNullOrEmpty(invoiceprintinfo.BillTo_ZipCode))
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Buyer Pin Code is Mandatory");
            }

            string sbuyerDtlsAddr1 = invoiceprintinfo.BillTo_AddressLine1;
            if (invoiceprintinfo.BillTo_AddressLine1.Length >= 100)
                sbuyerDtlsAddr1 = invoiceprintinfo.BillTo_AddressLine1.Substring(0, 99);

            // Place of supply (Pos) is set to the buyer's state code. Trade and legal names both
            // come from the invoice's organization name.
            var buyerDtls = new BuyerDtls()
            {
                Gstin = invoiceprintinfo.BillTo_Gstno,
                Addr1 = sbuyerDtlsAddr1,
                Addr2 = invoiceprintinfo.BillTo_AddressLine2 == "" ? null : invoiceprintinfo.BillTo_AddressLine2,
                TrdNm = invoiceinfo.OrganizationName,
                LglNm = invoiceinfo.OrganizationName,
                Em = null,
                Loc = invoiceprintinfo.BillTo_CityName,
                Ph = null,
                Pin = Convert.ToInt64(invoiceprintinfo.BillTo_ZipCode.Replace(" ", String.Empty)),
                Stcd = invoiceprintinfo.BillTo_StateCode,
                Pos = invoiceprintinfo.BillTo_StateCode
            };



            // The invoice total is the rounded sum of the line totals. No header-level discount is
            // taken off, which is why Discount below is 0.
            var TotInvVal = RoundHelper.AwayFromZero(selectRequest, itemsum);


            // TotInvVal is written with two decimals in invariant text, split on '.', and the
            // fraction digits are read as a whole number. Example: 1234.56 gives "56".
            var splitTotal = TotInvVal.ToString("0.00", CultureInfo.InvariantCulture).Split('.');
            var newdecmalval = Convert.ToDecimal(splitTotal[1]);
            var AdjustmentValue = 0.0M;
            var value = 100.00M;

            // Fraction digits of 50 or more give a positive adjustment up to the next whole unit.
            // Smaller fractions give a negative one down to the whole unit. Example: .56 gives
            // (100 - 56) / 100 = +0.44, and .20 gives -0.20. A zero fraction leaves 0. Only
            // RndOffAmt carries this value, and TotInvVal itself is not changed.
            if (Convert.ToDecimal(splitTotal[1]) > 0.00M)
            {
                if (newdecmalval >= 50.00M)
                {
                    var splitedAdjestment = ((value - newdecmalval) / value);
                    AdjustmentValue += splitedAdjestment;
                }
                else
                {
                    var splitedAdjestment = (newdecmalval / value);
                    AdjustmentValue -= splitedAdjestment;

                }

            }


            var valDtls = new ValDtls
            {
                AssVal = itemAsssum,
                TotInvVal = TotInvVal,
                Discount = 0.00M,
                CgstVal = itemcgst,
                SgstVal = itemsgst,
                IgstVal = itemigst,
                RndOffAmt = AdjustmentValue
            };
            // Payment, export and additional-document sections are sent empty.
            var payDtls = new PayDtls();

            var listprecDocDtls = new List<PrecDocDtls>();

            // The preceding document refers to this same invoice's number and date. An empty RefNo
            // is sent as null.
            var precDocDtls = new PrecDocDtls()
            {

                InvDt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                InvNo = invoiceinfo.InvoiceNo,
                OthRefNo = invoiceinfo.RefNo == "" ? null : invoiceinfo.RefNo
            };
            listprecDocDtls.Add(precDocDtls);

            // The document period runs from the invoice date to the due date.
            var docPerdDtls = new DocPerdDtls()
            {
                InvEndDt = invoiceinfo.DueDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                InvStDt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
            };

            var contrDtls = new List<ContrDtls>();
            var refDtls = new RefDtls()
            {
                InvRm = invoiceinfo.SystemNotes == "" ? null : invoiceinfo.SystemNotes,
                PrecDocDtls = listprecDocDtls,
                DocPerdDtls = docPerdDtls,
                ContrDtls = contrDtls
            };

            var addlDocDtls = new List<AddlDocDtls>();

            var expDtls = new ExpDtls();
            // This check covers the shipping pin and the dispatch pin, which is parsed below from
            // ShipFrom_ZipCode.
            if (string.IsNullOrEmpty(invoiceprintinfo.Shipping_ZipCode) || string.IsNullOrEmpty(invoiceprintinfo.ShipFrom_ZipCode))
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Dispatch Pin Code Should not be empty....");
            }

            // The dispatch address is cut only when it is present. Null or empty lines pass
            // through unchanged.
            string dispDtlsAddr1 = invoiceprintinfo.ShipFrom_AddressLine1;
            if (!string.IsNullOrEmpty(invoiceprintinfo.ShipFrom_AddressLine1))
                if (invoiceprintinfo.ShipFrom_AddressLine1.Length >= 100)
                    dispDtlsAddr1 = invoiceprintinfo.ShipFrom_AddressLine1.Substring(0, 99);

            // ShipStateCode must be present, because the shipping section below uses it.
            if (string.IsNullOrEmpty(invoiceprintinfo.ShipStateCode))
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Ship from State Code Should not be empty....");
            }

            // The dispatch name is the branch name, and the dispatch state comes from the GST
            // record, not from the print view.
            var dispDtls = new DispDtls()
            {
                Addr1 = dispDtlsAddr1,
                Loc = invoiceprintinfo.ShipFrom_CityName,
                Nm = invoiceprintinfo.BranchName,
                Pin = Convert.ToInt64(invoiceprintinfo.ShipFrom_ZipCode.Replace(" ", String.Empty)),
                Stcd = gstinfo.FromStateCode
            };




            string shipDtlsAddr1 = invoiceprintinfo.Shipping_AddressLine1;
            // Count() on a string counts its characters, so this truncation rule is the same as
            // the Length checks above.
            if (invoiceprintinfo.Shipping_AddressLine1.Count() >= 100)
                shipDtlsAddr1 = invoiceprintinfo.Shipping_AddressLine1.Substring(0, 99);


            var shipDtls = new ShipDtls()
            {
                Addr1 = shipDtlsAddr1,
                Addr2 = invoiceprintinfo.Shipping_AddressLine2 == "" ? null : invoiceprintinfo.Shipping_AddressLine2,
                LglNm = invoiceinfo.OrganizationName,
                Pin = Convert.ToInt64(invoiceprintinfo.Shipping_ZipCode.Replace(" ", String.Empty)),
                Stcd = invoiceprintinfo.ShipStateCode,
                TrdNm = invoiceprintinfo.Shipping_AddressLine1,
                Loc = invoiceprintinfo.Shipping_CityName
            };
            // GST invoice type ids not listed below keep the "B2B" default.
            var SupTyp = "B2B";
            #region eInvoice TypeName by eInvoice Type Id 
            if (GSTInvoiceTypeId == (int)GSTInvoiceType.B2B)
                SupTyp = "B2B";
            else if (GSTInvoiceTypeId == (int)GSTInvoiceType.Export)
                SupTyp = "DEXP";
            else if (GSTInvoiceTypeId == (int)GSTInvoiceType.SEZWithPayment)
                SupTyp = "SEZWP";
            else if (GSTInvoiceTypeId == (int)GSTInvoiceType.SEZWithoutPayment)
                SupTyp = "SEZWOP";
            else if (GSTInvoiceTypeId == (int)GSTInvoiceType.ExportWithPayment)
                SupTyp = "EXPWP";
            else if (GSTInvoiceTypeId == (int)GSTInvoiceType.ExportwithoutPayment)
                SupTyp = "EXPWOP";
            #endregion


            var tranDtls = new TranDtls();
            // Tax scheme is fixed to GST, with no e-commerce GSTIN and the IGST-on-intrastate and
            // reverse-charge flags both set to "N".
            tranDtls.TaxSch = "GST";
            tranDtls.SupTyp = SupTyp;
            tranDtls.EcmGstin = null;
            tranDtls.IgstOnIntra = "N";
            tranDtls.RegRev = "N";

            // An e-way bill record for the invoice is required. The lookup adds the invoice-id
            // condition on top of the filters already on selectRequest.
            var EWayBillDetails = await GetEwayBillDetailsByInvoiceIdAsync(selectRequest, InvoiceId);
            if (EWayBillDetails.Result == null)
            {
                return SelectResponse<EInvoiceJsonObject>.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "e-way bill details are not found");
            }

            var TransporterDocDate = string.Empty;
            // 01-01-1901 is treated as "no document date" and sent as null. Day and month are both
            // 01, so the text parses to the same date under either day-first or month-first
            // cultures.
            if (EWayBillDetails.Result.TransporterDocDate != Convert.ToDateTime("01-01-1901 00:00:00")) // default value
                TransporterDocDate = EWayBillDetails.Result.TransporterDocDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            // The two display names are replaced with the codes "R" and "O" on the loaded record.
            // Any other value is passed through unchanged.
            if (EWayBillDetails.Result.VehicleType == "Regular")
            {
                EWayBillDetails.Result.VehicleType = "R";
            }
            else if (EWayBillDetails.Result.VehicleType == "Over Dimensional Cargo")
            {
                EWayBillDetails.Result.VehicleType = "O";
            }
            // A zero pin on the e-way bill record falls back to the seller's pin for the origin
            // and the buyer's pin for the destination.
            if(EWayBillDetails.Result.FromPinCode == 0)
                EWayBillDetails.Result.FromPinCode = sellerDtls.Pin;
            if(EWayBillDetails.Result.ToPinCode == 0)
            EWayBillDetails.Result.ToPinCode = buyerDtls.Pin;
            // Every empty string field is sent as null. Distance and ApproxDistance both carry the
            // same approximate distance, and TransMode is sent as the text form of its value.
            var ewbDtls = new EwbDtls
            {
                Transname = EWayBillDetails.Result.TransporterName == "" ? null : EWayBillDetails.Result.TransporterName,
                Distance = EWayBillDetails.Result.ApproxDistance,
                ApproxDistance = EWayBillDetails.Result.ApproxDistance,
                FromPinCode=EWayBillDetails.Result.FromPinCode,
                ToPinCode=EWayBillDetails.Result.ToPinCode,
                Vehtype = EWayBillDetails.Result.VehicleType == "" ? null : EWayBillDetails.Result.VehicleType,
                Vehno = EWayBillDetails.Result.VehicleNo == "" ? null : EWayBillDetails.Result.VehicleNo,
                TransdocDt = TransporterDocDate == "" ? null : TransporterDocDate,
                Transdocno = EWayBillDetails.Result.TransporterDocNo == "" ? null : EWayBillDetails.Result.TransporterDocNo,
                TransporterGstIn = EWayBillDetails.Result.TransporterGSTin == "" ? null : EWayBillDetails.Result.TransporterGSTin,
                TransMode = EWayBillDetails.Result.TransMode.ToString()
            };
            // The sections are joined under schema version "1.1".
            EInvoiceJsonObject eInvoiceObj = new EInvoiceJsonObject()
            {
                Version = "1.1",
                AddlDocDtls = addlDocDtls,
                BuyerDtls = buyerDtls,
                DispDtls = dispDtls,
                DocDtls = docDtls,
                ExpDtls=expDtls,
                ItemList = itemsdtls,
                SellerDtls = sellerDtls,
                PayDtls = payDtls,
                RefDtls = refDtls,
                ShipDtls = shipDtls,
                TranDtls = tranDtls,
                ValDtls = valDtls,
                EwbDtls = ewbDtls
            };

            return SelectResponse<EInvoiceJsonObject>.CreateSuccessResponse("success", eInvoiceObj);
        }

        [SelectMethodAttribute(ApiName = "getirnwithwaybillpayload", AppName = "transactintegrations", Description = "getirnwithwaybillpayload", UniqueName = "galmelio_transactintegraion_getirnwithwaybillpayload", MethodName = "getirnwithwayinvoicepayload", ModuleName = "einvoice", PackageName = "galmelio", ParamName1 = "invoiceid")]
        public async Task<SelectResponse<EInvoiceJsonObject>> GetEInvoiceDataAsyc(SelectRequest srequest, long eInvoiceId)

        {
            //get EInvoice jsonobject by eInvoice id
            var select = new Select(EInvoice.Entities.EInvoice._Table)
                .AllColumns()
             .Where(EInvoice.Entities.EInvoice._Table + ".einvoiceid", eInvoiceId);

            var dt = await GetDataTableAsync(srequest, select, select.GetParameters());

            var invoiceId = 0L;
            var payloadResponse = new SelectResponse<EInvoiceJsonObject>();

            if (dt.Rows.Count > 0)
            {
                invoiceId = Convert.ToInt64(dt.Rows[0]["invoiceid"]);
                payloadResponse = await GenerateIRNwithEwayBillPayLoadAsync(srequest, invoiceId);

                var output = Newtonsoft.Json.JsonConvert.SerializeObject(payloadResponse.Result);

                var response = new SelectResponse<EInvoiceJsonObject>()
                {
                    Result = payloadResponse.Result
                };
                return response;
            }
            return null;
        }

        [SelectMethodAttribute(ApiName = "savingeinvoiceitems", AppName = "transactintegrations", Description = "savingeinvoiceitems", UniqueName = "galmelio_transactintegraion_savingeinvoiceitems", MethodName = "savingeinvoiceitems", ModuleName = "einvoice", PackageName = "galmelio", ParamName1 = "einvoiceid")]
        public async Task<SelectResponse<EInvoiceItemEntity>> SaveEInvoiceItemsAsync(SelectRequest srequest, long eInvoiceId)
        {
            // The save needs an ActionRequest, which is created from the incoming select request.
            var aRequest = ActionRequest.FromRequest(srequest);

            var select = new Select(EInvoice.Entities.EInvoice._Table)
                .AllColumns()
                .Where(EInvoice.Entities.EInvoice._Table + ".einvoiceid", eInvoiceId);

            var dt = await GetDataTableAsync(srequest, select, select.GetParameters());

            EInvoiceItemEntity entity = new EInvoiceItemEntity();
            if (dt.Rows.Count > 0)
                entity = new EInvoiceItemEntity()
                {
                    AssAmt = Convert.ToDecimal(dt.Rows[0]["assamt"]),
                    BarCode = Convert.ToString(dt.Rows[0]["barcde"]),
                    CesAmt = Convert.ToDecimal(dt.Rows[0]["cesamt"]),
                    CesnonAdvlAmt = Convert.ToDecimal(dt.Rows[0]["cesnonadvlamt"]),
                    Cesrt = Convert.ToInt32(dt.Rows[0]["cesrt"]),
                    CgstAmt = Convert.ToDecimal(dt.Rows[0]["cgstamt"]),
                    Discount = Convert.ToDecimal(dt.Rows[0]["discount"]),
                    FreeQty = Convert.ToInt32(dt.Rows[0]["freeqty"])

                };

            var einvoiceresult = await _repository.SaveAsync<EInvoiceItemEntity>(aRequest, entity);

            return null;
        }



        /// <summary>
        /// The invoice-id condition is ANDed with whatever filter srequest already holds, and the
        /// result is written back into srequest. Later calls that use the same request therefore
        /// also carry this condition.
        /// </summary>
        public async Task<SelectResponse<EwayBillInfo>> GetEwayBillDetailsByInvoiceIdAsync(SelectRequest srequest, long invoiceId)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(EwayBillInfo.Property.InvoiceId.ToString(), invoiceId);
            srequest.Filter(exp);
            return await base.GetSingleAsync<EwayBillInfo>(srequest);
        }


        [SelectMethodAttribute(ApiName = "geteinvoice", AppName = "transactintegrations", Description = "geteinvoicebyeinvoiceid", UniqueName = "galmelio_transactintegraion_geteinvoicebyeinvoiceid", MethodName = "geteinvoicebyeinvoiceid", ModuleName = "einvoice", PackageName = "galmelio", ParamName1 = "einvoiceid")]
        public async Task<SelectResponse<EInvoice.Infos.EInvoice>> GetEInvoiceByEInvoiceIdAsync(SelectRequest srequest, long EinvoiceId)
        {
            var exp = srequest.Filter();
            if (EinvoiceId != 0)
                exp &= Exp.Eq(EInvoice.Infos.EInvoice.Property.einvoiceid.ToString(), EinvoiceId);
            srequest.Filter(exp);
            return await base.GetSingleAsync<EInvoice.Infos.EInvoice>(srequest);
        }

        [SelectMethodAttribute(ApiName = "geteinvoice", AppName = "transactintegrations", Description = "geteinvoicebyinvoiceid", UniqueName = "galmelio_transactintegraion_geteinvoicebyinvoiceid", MethodName = "geteinvoicebyinvoiceid", ModuleName = "einvoice", PackageName = "galmelio", ParamName1 = "invoiceid")]
        public async Task<SelectResponse<EInvoice.Infos.EInvoice>> GetEInvoiceByInvoiceIdAsync(SelectRequest srequest, long invoiceid)
        {
            var exp = srequest.Filter();
            exp &= Exp.Eq(EInvoice.Infos.EInvoice.Property.invoiceid.ToString(), invoiceid);
            exp &= Exp.Eq(EInvoice.Infos.EInvoice.Property.EInvoiceStatusId.ToString(), (int)EInvoiceStatus.Generated);
            srequest.Filter(exp);
            return await base.GetSingleAsync<EInvoice.Infos.EInvoice>(srequest);
        }
        #endregion

    }
}
