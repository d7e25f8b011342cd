/*
 * Builds a GST e-invoice document from a stored invoice, sends it through the integration manager
 * and stores the returned IRN, acknowledgement and signed data. GenerateEinvoiceAsync loads the
 * invoice, its print view, its line items and its GST details, and checks them. It builds per-line
 * assessable and tax amounts, using each line's share of the journal's overall discount from a SQL
 * query, and rounds the invoice total to a whole unit. The reply is read as a normal result or,
 * failing that, as a duplicate-IRN reply, and both paths store through UpdateEInvoiceAsync, which
 * updates an existing e-invoice row or inserts a new one. ExecuteAsync runs this as a form action,
 * and OnChangedAsync runs it when a document moves to a stage whose reference status is 3.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Integrations.GST.Infos;
using Galmelio.Integrations.GST.Managers;
using Galmelio.Transact.Integrations.EInvoice.Requests;
using Galmelio.Transact.Integrations.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Managers;
using Unibase.Core.Helpers;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Keys;

namespace Galmelio.Transact.Integrations.Actionproviders;

/// <summary>
/// Registered both as a form action and as a document-property action for invoices; the catalog
/// members below describe it, and the work happens in GenerateEinvoiceAsync.
/// </summary>
internal class AdaequareEInvoiceActionProvider : BaseFormActionProvider, IFormActionProvider, IDocPropertyActionProvider
{
    /// <summary>
    /// Provides catalog ActionProvider Controller path
    /// </summary>
    public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.AdaequareEInvoiceActionProvider";

    /// <summary>
    /// Provides catalog ActionProvider Name
    /// </summary>
    public string FormActionName => "E-Invoice";

    /// <summary>
    /// Provides catalog ActionProvider Description
    /// </summary>
    public string Description => "E-Invoice Post ActionProvider";

    /// <summary>
    /// Provides catalog ActionProvider ActionType which is pre/post
    /// </summary>
    public int ActionType => 1;

    /// <summary>
    /// Provides catalog UniqueKey
    /// </summary>
    public UniqueKey UniqueId => Actions.EInvoice;

    /// <summary>
    /// Restricts the action to the invoice app key alone.
    /// </summary>
    public override List<UniqueKey> AppliedApps =>
        new List<UniqueKey>
        {
            Actions.Invoice
        };

    /// <summary>
    /// Escapes text for the hand-built insert by doubling single quotes, so O'Neil becomes O''Neil;
    /// null stays null, and concatenating a null string adds nothing to the SQL text.
    /// </summary>
    private static string SqlText(string value) => value?.Replace("'", "''");

    /// <summary>
    /// Blocking form of GetAddldiscountAsync: it runs the same query and returns the same one-row
    /// table, waiting on the task through Result.
    /// </summary>
    private DataTable GetAddldiscount(SelectRequest selectRequest, long journalitemid)
    {
        var query = "select galmeliotransact_journalentries.journalid, galmeliotransact_journalitems.journalitemid, galmeliotransact_journalitems.rowtotal" +
            ",galmeliotransact_journalitems.quantity,tp.overaldiscountamount, " +
            "case when (overaldiscountamount<>0 and galmeliotransact_journalitems.rowtotal>0) then cast(galmeliotransact_journalitems.rowtotal/tp.totatlamount*overaldiscountamount as decimal (18,2)) else 0 end as addldiscount from galmeliotransact_invoiceitems inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid inner join (select galmeliotransact_journalentries.journalid , sum(case when galmeliotransact_products.inventorytypeid in (1,2) then (case when galmeliotransact_journalitems.rowtotal=0 then 0 else galmeliotransact_journalitems.rowtotal end) else 0 end) totatlamount, sum(case when galmeliotransact_products.inventorytypeid not in (1,2,5,7) then galmeliotransact_journalitems.rowdiscount else 0 end) as overaldiscountamount from galmeliotransact_invoiceitems inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid group by galmeliotransact_journalentries.journalid ) tp on tp.journalid= galmeliotransact_journalentries.journalid where galmeliotransact_journalitems.journalitemid=" + journalitemid;
        var _dbContext = DependencyConfig.Resolve<IDbContext>();
        var parameters = new List<Parameter>();
        var dt = _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), query, InstructionType.SQLText, parameters).Result;
        return dt;
    }
    private async Task<DataTable> GetAddldiscountAsync(SelectRequest selectRequest, long journalitemid)
    {
        // The tp subquery totals two amounts per journal: the rowtotal of products with inventory
        // type 1 or 2, and the rowdiscount of products whose type is not 1, 2, 5 or 7. The outer
        // row then gets addldiscount = rowtotal / total * overall discount, cast to two decimals,
        // or 0 when there is no overall discount or the row total is not positive. Example:
        // rowtotal 600, journal total 1000 and overall discount 50 give 30.00. The join treats the
        // journal item id and the invoice item id as the same key.
        var sql = "select galmeliotransact_journalentries.journalid, galmeliotransact_journalitems.journalitemid, galmeliotransact_journalitems.rowtotal" +
            ",galmeliotransact_journalitems.quantity,tp.overaldiscountamount, " +
            "case when (overaldiscountamount<>0 and galmeliotransact_journalitems.rowtotal>0) then cast(galmeliotransact_journalitems.rowtotal/tp.totatlamount*overaldiscountamount as decimal (18,2)) else 0 end as addldiscount from galmeliotransact_invoiceitems inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid inner join (select galmeliotransact_journalentries.journalid , sum(case when galmeliotransact_products.inventorytypeid in (1,2) then (case when galmeliotransact_journalitems.rowtotal=0 then 0 else galmeliotransact_journalitems.rowtotal end) else 0 end) totatlamount, sum(case when galmeliotransact_products.inventorytypeid not in (1,2,5,7) then galmeliotransact_journalitems.rowdiscount else 0 end) as overaldiscountamount from galmeliotransact_invoiceitems inner join galmeliotransact_journalitems on galmeliotransact_journalitems.journalitemid = galmeliotransact_invoiceitems.invoiceitemid inner join galmeliotransact_journalentries on galmeliotransact_journalitems.journalentryid = galmeliotransact_journalentries.journalentryid inner join galmeliotransact_items on galmeliotransact_journalitems.itemid = galmeliotransact_items.itemid inner join galmeliotransact_products on galmeliotransact_products.productid = galmeliotransact_items.productid group by galmeliotransact_journalentries.journalid ) tp on tp.journalid= galmeliotransact_journalentries.journalid where galmeliotransact_journalitems.journalitemid=" + journalitemid;
        var _dbContext = DependencyConfig.Resolve<IDbContext>();
        var parameters = new List<Parameter>();
        var dt = await _dbContext.GetTableAsync(GetConnectionAsync(selectRequest), sql, InstructionType.SQLText, parameters);
        return dt;
    }
    /// <summary>
    /// Checks, builds and posts the e-invoice for one invoice, returning an error response at the
    /// first failed check; the remote call is made only after every check has passed.
    /// </summary>
    public async Task<ActionResponse> GenerateEinvoiceAsync(ActionRequest request, long InvoiceId, long GSTInvoiceTypeId)
    {
        var selectRequest = SelectRequest.FromRequest(request);
        var manager = DependencyConfig.Resolve<IInvoiceManager>();
        long _invoiceid = InvoiceId;
        // The invoice and its print view are both fetched before either is checked; the print view
        // supplies addresses, state codes, credentials and the tax classification.
        var _invoiceinfo = await manager.GetInvoiceAsync(selectRequest, _invoiceid);
        var invoiceprint_info = await manager.GetInvoicePrintAsync(selectRequest, _invoiceid);
        var invoiceprintinfo = invoiceprint_info.Result;

        if (_invoiceinfo is null)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
        }
        var invoiceinfo = _invoiceinfo.Result;

        if (invoiceprintinfo is null)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice not found");
        }
        // A zero tax classification id blocks generation.
        if (invoiceprintinfo.TaxClassificationId == 0)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Tax Classification missing");
        }
        // Invoice numbers starting with '#' are treated as not yet confirmed and rejected.
        if (invoiceinfo.InvoiceNo.StartsWith('#'))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Please Confirm the Invoice and Process e-Invoice");
        }
        // With an IRN on file, status 1 or any status other than 2 stops generation; only an IRN
        // with status 2, or no IRN at all, lets the request go ahead.
        if (!string.IsNullOrEmpty(invoiceinfo.IRN) && invoiceinfo.EInvoiceStatusId == 1)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Already e-Invoice Generated");
        }
        else if (!string.IsNullOrEmpty(invoiceinfo.IRN) && invoiceinfo.EInvoiceStatusId != 2)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Already Generated IRN for this Invoice");
        }
        // One batch object and one attribute list holding a single empty entry are shared by every
        // item line.
        BchDtls bchDtls = new BchDtls() { Nm = "No Batch", Expdt = null, wrDt = null };
        List<AttribDtls> attribDtls = new List<AttribDtls>();
        AttribDtls attrib = new AttribDtls();
        attribDtls.Add(attrib);
        var iteminfo = await manager.GetInvoiceItemsAsync(selectRequest, invoiceinfo.InvoiceId);
        var itemsdtls = new List<ItemList>();
        // Serial numbers count only the lines that are sent, so items of types 1, 5 and 2 get SlNo
        // 1 and 2.
        int id = 0;
        foreach (var item in iteminfo.Result)
        {
            // Only inventory types 1 and 2 become e-invoice lines, and type 2 is flagged as a
            // service with IsServc set to Y.
            if (item.InventoryTypeId == 1 || item.InventoryTypeId == 2)
            {

                id++;
                string iserv = "N";
                if (item.InventoryTypeId == 2)
                    iserv = "Y";

                // TotAmt is the gross line value before any discount.
                decimal TotAmt = RoundHelper.AwayFromZero(selectRequest, item.UnitPrice * item.Quantity);
                decimal cgst = 0;
                decimal sgst = 0;
                decimal igst = 0;
                DataTable dt = await GetAddldiscountAsync(selectRequest, item.InvoiceItemId);
                // The query is expected to return a row for this item; only its first row is read.
                decimal addldiscount = Convert.ToDecimal(dt.Rows[0]["addldiscount"]);
                // The assessable amount is the rounded gross minus the row's own discount and its
                // share of the overall discount. Example, with two-place rounding: price 100,
                // quantity 3, row discount 10 and share 5 give 300 - 15 = 285.
                decimal _itemassamt = RoundHelper.AwayFromZero(selectRequest, RoundHelper.AwayFromZero(selectRequest, item.UnitPrice * item.Quantity) - (item.RowDiscount + addldiscount));
                // Tax is rounded to three places first, so the later half-split rounds from a
                // finer value: 285 at rate 18 gives 51.300.
                decimal _itemtaxamt = RoundHelper.AwayFromZero(_itemassamt * item.Rate / 100, 3);
                decimal _discountamt = RoundHelper.AwayFromZero(selectRequest, item.RowDiscount + addldiscount);
                // When buyer and seller share a state and the GST type is not 3 or 4, tax is split
                // into equal CGST and SGST halves; otherwise the whole tax is IGST. In the
                // example, each half is 25.65.
                if (invoiceprintinfo.BillTo_StateCode == invoiceprintinfo.BillFrom_StateCode && GSTInvoiceTypeId != 3 && GSTInvoiceTypeId != 4)
                {
                    cgst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt / 2);
                    sgst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt / 2);
                }
                else
                {
                    igst = RoundHelper.AwayFromZero(selectRequest, _itemtaxamt);
                }
                // Tax is re-summed from the rounded parts so that line totals agree with the
                // reported components; a tax of 51.305 splits into 25.65 + 25.65 = 51.30.
                _itemtaxamt = cgst + sgst + igst;
                // Line total in the example: 285 + 51.30 = 336.30.
                decimal _itemtotalamt = RoundHelper.AwayFromZero(selectRequest, _itemassamt + _itemtaxamt);
                var itemobj = new ItemList()
                {
                    AssAmt = _itemassamt,
                    TotAmt = TotAmt,
                    Qty = RoundHelper.AwayFromZero(selectRequest, item.Quantity),
                    Barcde = null,
                    GstRt = item.Rate,
                    UnitPrice = RoundHelper.AwayFromZero(selectRequest, item.UnitPrice),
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
                // Units are cut to their first three characters, so a unit named BOXES is sent as
                // BOX.
                if (item.UnitName.Length >= 3)
                    itemobj.Unit = item.UnitName.Substring(0, 3);
                itemsdtls.Add(itemobj);
            }
        }
        // Invoice-level sums come only from the built lines, so excluded inventory types add
        // nothing to them.
        var itemsum = itemsdtls.Sum(x => x.TotItemVal);
        var itemAsssum = itemsdtls.Sum(x => x.AssAmt);
        var itemigst = itemsdtls.Sum(x => x.IgstAmt);
        var itemcgst = itemsdtls.Sum(x => x.CgstAmt);
        var itemsgst = itemsdtls.Sum(x => x.SgstAmt);
        string invoiceTypeName = "INV";
        // Invoice types 7 and 3 are sent as CRN, types 6 and 4 as DBN, and every other type as
        // INV.
        if (invoiceinfo.InvoiceTypeId == 7 || invoiceinfo.InvoiceTypeId == 3)
            invoiceTypeName = "CRN";
        else if (invoiceinfo.InvoiceTypeId == 6 || invoiceinfo.InvoiceTypeId == 4)
            invoiceTypeName = "DBN";

        // Dates are written as day/month/year using the invariant culture.
        DocDtls docDtls = new DocDtls() { Typ = invoiceTypeName, Dt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), No = invoiceinfo.InvoiceNo };
        var _gstmanager = DependencyConfig.Resolve<IGSTManager>();
        // GST details are required, and their FromStateCode later becomes the dispatch state code.
        var gst_info = await _gstmanager.GetGSTInvoiceAsync(selectRequest, invoiceinfo.InvoiceId);
        var gstinfo = gst_info.Result;
        if (gstinfo is null)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "GST details not found");
        }
        if (string.IsNullOrEmpty(invoiceprintinfo.BillFrom_ZipCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Seller Pin Code is Mandatory");
        }
        if (string.IsNullOrEmpty(invoiceprintinfo.BillFrom_StateCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Seller State Code is Mandatory");
        }
        string sellerDtlsAddr1 = invoiceprintinfo.BillFrom_AddressLine1;
        // An address of 100 characters or more is cut to its first 99 characters, and shorter ones
        // pass unchanged; the buyer, dispatch and ship addresses follow the same rule. An empty
        // AddressLine2 is sent as null.
        if (invoiceprintinfo.BillFrom_AddressLine1.Length >= 100)
            sellerDtlsAddr1 = invoiceprintinfo.BillFrom_AddressLine1.Substring(0, 99);
        // Spaces are stripped before the pin is parsed, so "12 34" becomes 1234; any other
        // non-digit character makes Convert.ToInt64 throw.
        SellerDtls sellerDtls = new SellerDtls()
        {
            Gstin = invoiceprintinfo.BillFrom_Gstno,
            TrdNm = invoiceprintinfo.CompanyName,
            Addr1 = sellerDtlsAddr1,
            Addr2 = invoiceprintinfo.BillFrom_AddressLine2 == "" ? null : invoiceprintinfo.BillFrom_AddressLine2,
            LglNm = invoiceprintinfo.CompanyName,
            Em = null,
            Ph = null,
            Pin = Convert.ToInt64(invoiceprintinfo.BillFrom_ZipCode.Replace(" ", string.Empty)),
            Stcd = invoiceprintinfo.BillFrom_StateCode,
            Loc = invoiceprintinfo.BillFrom_CityName
        };

        if (string.IsNullOrEmpty(invoiceprintinfo.BillTo_ZipCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Buyer Pin Code is Mandatory");
        }
        if (string.IsNullOrEmpty(invoiceprintinfo.BillTo_StateCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Buyer State Code is Mandatory");
        }
        string sbuyerDtlsAddr1 = invoiceprintinfo.BillTo_AddressLine1;
        if (invoiceprintinfo.BillTo_AddressLine1.Length >= 100)
            sbuyerDtlsAddr1 = invoiceprintinfo.BillTo_AddressLine1.Substring(0, 99);
        // The trade name comes from the print view and the legal name from the invoice record; the
        // place of supply is the buyer's state code.
        BuyerDtls buyerDtls = new BuyerDtls()
        {
            Gstin = invoiceprintinfo.BillTo_Gstno,
            Addr1 = sbuyerDtlsAddr1,
            Addr2 = invoiceprintinfo.BillTo_AddressLine2 == "" ? null : invoiceprintinfo.BillTo_AddressLine2,
            TrdNm = invoiceprintinfo.OrganizationName,
            LglNm = invoiceinfo.OrganizationName,
            Em = null,
            Loc = invoiceprintinfo.BillTo_CityName,
            Ph = null,
            Pin = Convert.ToInt64(invoiceprintinfo.BillTo_ZipCode.Replace(" ", string.Empty)),
            Stcd = invoiceprintinfo.BillTo_StateCode,
            Pos = invoiceprintinfo.BillTo_StateCode
        };

        var TotInvVal = RoundHelper.AwayFromZero(selectRequest, itemsum);

        // The total is rounded to a whole unit by reading its two-digit fraction as a number. For
        // 1234.56 the fraction is 56, which is 50 or more, so 0.44 is added to reach 1235.00. For
        // 1234.30 the fraction is 30, so 0.30 is subtracted to reach 1234.00. A zero fraction
        // leaves both the total and the adjustment unchanged.
        string[] splitTotal = TotInvVal.ToString("0.00", CultureInfo.InvariantCulture).Split('.');
        decimal newdecmalval = Convert.ToDecimal(splitTotal[1]);
        decimal AdjustmentValue = 0;
        decimal value = (decimal)100;
        if (Convert.ToDecimal(splitTotal[1]) > Convert.ToDecimal(0.00))
        {
            decimal splitedAdjestment;
            if (newdecmalval >= 50)
            {
                splitedAdjestment = ((value - newdecmalval) / value);
                AdjustmentValue = (decimal)((AdjustmentValue) + (splitedAdjestment));
            }
            else
            {
                splitedAdjestment = (newdecmalval / value);
                AdjustmentValue = (decimal)((AdjustmentValue) - (splitedAdjestment));
            }

            TotInvVal = (decimal)(TotInvVal + (AdjustmentValue));
        }
        // The round-off found above is reported as RndOffAmt; the invoice-level Discount is 0
        // because discounts already sit inside each line's assessable amount.
        ValDtls valDtls = new ValDtls()
        {
            AssVal = itemAsssum,
            TotInvVal = TotInvVal,
            Discount = 0,
            CgstVal = itemcgst,
            SgstVal = itemsgst,
            IgstVal = itemigst,
            RndOffAmt = (decimal)(AdjustmentValue)
        };

        // The payment, export, additional-document and contract sections are sent empty.
        PayDtls payDtls = new PayDtls();
        List<PrecDocDtls> listprecDocDtls = new List<PrecDocDtls>();
        // The invoice itself is listed as the preceding document, and an empty reference number is
        // sent as null.
        PrecDocDtls precDocDtls = new PrecDocDtls()
        {
            InvDt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            InvNo = invoiceinfo.InvoiceNo,
            OthRefNo = invoiceinfo.RefNo == "" ? null : invoiceinfo.RefNo
        };
        listprecDocDtls.Add(precDocDtls);

        // The document period runs from the invoice date to the due date.
        DocPerdDtls docPerdDtls = new DocPerdDtls()
        {
            InvEndDt = invoiceinfo.DueDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
            InvStDt = invoiceinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
        };
        List<ContrDtls> contrDtls = new List<ContrDtls>();

        RefDtls refDtls = new RefDtls()
        {
            InvRm = invoiceinfo.SystemNotes == "" ? null : invoiceinfo.SystemNotes,
            PrecDocDtls = listprecDocDtls,
            DocPerdDtls = docPerdDtls,
            ContrDtls = contrDtls
        };

        List<AddlDocDtls> addlDocDtls = new List<AddlDocDtls>();
        ExpDtls expDtls = new ExpDtls();
        // Both the ship-from and the shipping pin codes are required here, although the message
        // names only the dispatch pin.
        if (string.IsNullOrEmpty(invoiceprintinfo.ShipFrom_ZipCode) || string.IsNullOrEmpty(invoiceprintinfo.Shipping_ZipCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Dispatch Pin Code Should not be empty....");
        }
        string dispDtlsAddr1 = invoiceprintinfo.ShipFrom_AddressLine1;
        if (!string.IsNullOrEmpty(invoiceprintinfo.ShipFrom_AddressLine1))
        {
            if (invoiceprintinfo.ShipFrom_AddressLine1.Length >= 100)
                dispDtlsAddr1 = invoiceprintinfo.ShipFrom_AddressLine1.Substring(0, 99);
        }
        // ShipStateCode is checked here, but the dispatch section takes its state from the GST
        // details; ShipStateCode is used in the ship section.
        if (string.IsNullOrEmpty(invoiceprintinfo.ShipStateCode))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Ship from State Code Should not be empty....");
        }
        DispDtls dispDtls = new DispDtls()
        {
            Addr1 = dispDtlsAddr1,
            Loc = invoiceprintinfo.ShipFrom_CityName,
            Nm = invoiceprintinfo.BranchName,
            Pin = Convert.ToInt64(invoiceprintinfo.ShipFrom_ZipCode.Replace(" ", string.Empty)),
            Stcd = gstinfo.FromStateCode,
        };

        string shipDtlsAddr1 = invoiceprintinfo.Shipping_AddressLine1;
        if (invoiceprintinfo.Shipping_AddressLine1.Count() >= 100)
            shipDtlsAddr1 = invoiceprintinfo.Shipping_AddressLine1.Substring(0, 99);

        ShipDtls shipDtls = new ShipDtls()
        {
            Addr1 = shipDtlsAddr1,
            Addr2 = invoiceprintinfo.Shipping_AddressLine2 == "" ? null : invoiceprintinfo.Shipping_AddressLine2,
            LglNm = invoiceinfo.OrganizationName,
            Pin = Convert.ToInt64(invoiceprintinfo.Shipping_ZipCode.Replace(" ", string.Empty)),
            Stcd = invoiceprintinfo.ShipStateCode,
            TrdNm = invoiceprintinfo.Shipping_AddressName,
            Loc = invoiceprintinfo.Shipping_CityName
        };
        // GST types 2, 3, 4, 7 and 8 map to DEXP, SEZWP, SEZWOP, EXPWP and EXPWOP; type 6 and any
        // other value send B2B.
        string SupTyp = "B2B";
        if (GSTInvoiceTypeId == 6)
            SupTyp = "B2B";
        else if (GSTInvoiceTypeId == 2)
            SupTyp = "DEXP";
        else if (GSTInvoiceTypeId == 3)
            SupTyp = "SEZWP";
        else if (GSTInvoiceTypeId == 4)
            SupTyp = "SEZWOP";
        else if (GSTInvoiceTypeId == 7)
            SupTyp = "EXPWP";
        else if (GSTInvoiceTypeId == 8)
            SupTyp = "EXPWOP";
        else
        {
            SupTyp = "B2B";
        }

        // The tax scheme is fixed to GST, with reverse charge and IGST-on-intra both set to N.
        TranDtls tranDtls = new TranDtls()
        {
            TaxSch = "GST",
            SupTyp = SupTyp,
            EcmGstin = null,
            IgstOnIntra = "N",
            RegRev = "N"
        };

        EInvoiceJsonObject eInvoiceObj = new EInvoiceJsonObject()
        {
            Version = "1.1",
            AddlDocDtls = addlDocDtls,
            BuyerDtls = buyerDtls,
            DispDtls = dispDtls,
            DocDtls = docDtls,
            ExpDtls = expDtls,
            ItemList = itemsdtls,
            SellerDtls = sellerDtls,
            PayDtls = payDtls,
            RefDtls = refDtls,
            ShipDtls = shipDtls,
            TranDtls = tranDtls,
            ValDtls = valDtls
        };

        // The typed document is serialized and read back as an ExpandoObject so that it can serve
        // as the dynamic payload of the service call.
        var jsonstring = JsonSerializer.Serialize(eInvoiceObj);
        dynamic expObj = JsonHelper.DeserializeJson(jsonstring, typeof(ExpandoObject)) as ExpandoObject;

        var _integrationmgr = DependencyConfig.Resolve<IIntegratorManager>();
        ExecuteService executeService = new ExecuteService();

        executeService.PayLoad = expObj;

        // A fresh GUID on each call makes every request id distinct.
        var requestid = "GalmeLio_e-Invoice-" + Guid.NewGuid().ToString();
        // The request is rejected only when both the username and the password are empty; if
        // either is present, the call goes out.
        if (string.IsNullOrEmpty(invoiceprintinfo.EInvGstUserName) && string.IsNullOrEmpty(invoiceprintinfo.EInvGstPassword))
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Username and Password details are not found for this GSTINO:" + invoiceprintinfo.BillFrom_Gstno);
        }
        // Credentials, the seller GSTIN and the request id travel as headers of the service
        // request.
        Dictionary<string, object> headers = new Dictionary<string, object>();
        headers.Add("user_name", invoiceprintinfo.EInvGstUserName);
        headers.Add("password", invoiceprintinfo.EInvGstPassword);
        headers.Add("gstin", invoiceprintinfo.BillFrom_Gstno);
        headers.Add("requestid", requestid);
        executeService.Headers = headers;
        // The service code selects the configured integration; an error status returns its message
        // without touching stored data.
        var result = await _integrationmgr.ExecuteRequestByServiceCodeAsync(request, "e-invoice_generateeinvoice", executeService);
        if (result.Status == ResponseStatus.Error)
        {
            return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), result.Message);
        }
        IRNResult resultset = null;
        IRNDupResult dupresultset;
        // A normal reply carries a result and is stored; a reply whose result is null returns code
        // 407 with its message. A reply that cannot be read as IRNResult, or that leaves resultset
        // null, throws into the catch.
        try
        {
            resultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNResult)) as IRNResult;
            if (resultset.result != null)
                await UpdateEInvoiceAsync(request, InvoiceId, resultset, GSTInvoiceTypeId);
            else
                return ActionResponse.CreateErrorResponse("407", resultset.message);
        }
        catch (Exception ex)
        {
            // A non-null result here means the store step threw after a good reply, so that
            // exception's message is returned instead of reparsing the reply.
            if (resultset?.result != null)
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), ex.Message);
            // Otherwise the same text is read in the duplicate shape, and only its first entry is
            // examined.
            dupresultset = JsonHelper.DeserializeJson(result.Result.ToString(), typeof(IRNDupResult)) as IRNDupResult;
            // Only a DUPIRN code is handled. Any other code in the duplicate shape is returned
            // as an error.
            if (dupresultset.result[0].InfCd.ToUpper() == "DUPIRN")
            {
                // The invoice is reloaded with a filter on status 1 added to the select request.
                var exp = Exp.Eq("einvoicestatusid", 1);
                selectRequest.Filter(exp);
                var inv_info = await manager.GetInvoiceAsync(selectRequest, _invoiceid);
                if (inv_info.Result != null)
                {
                    var invinfo = inv_info.Result;
                    // A matching invoice that already has an IRN is left alone. Only an empty IRN
                    // is filled from the duplicate reply, which supplies the IRN, acknowledgement
                    // number and acknowledgement date but no signed invoice or QR code.
                    if (string.IsNullOrEmpty(invinfo.IRN))
                    {
                        var reqobj = new IRNResult();
                        reqobj.result = new();
                        reqobj.result.Irn = dupresultset.result[0].Desc.Irn;
                        reqobj.result.AckNo = dupresultset.result[0].Desc.AckNo;
                        reqobj.result.AckDt = dupresultset.result[0].Desc.AckDt;
                        await UpdateEInvoiceAsync(request, InvoiceId, reqobj, GSTInvoiceTypeId);
                    }
                }
                else
                {
                    // When the filtered lookup finds nothing, the duplicate's IRN is stored
                    // anyway; unless the store result reads 0, the e-invoice manager then
                    // refreshes the records for that IRN.
                    var reqobj = new IRNResult();
                    reqobj.result = new();
                    reqobj.result.Irn = dupresultset.result[0].Desc.Irn;
                    reqobj.result.AckNo = dupresultset.result[0].Desc.AckNo;
                    reqobj.result.AckDt = dupresultset.result[0].Desc.AckDt;
                    var Einvoiceres = await UpdateEInvoiceAsync(request, InvoiceId, reqobj, GSTInvoiceTypeId);
                    if (Einvoiceres.Result.ToString() != "0")
                    {
                        var Emanager = DependencyConfig.Resolve<IEInvoiceManager>();
                        await Emanager.RefresheInvoicesAsync(request, dupresultset.result[0].Desc.Irn);
                    }
                }
            }
            else
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "e-Invoice not generated: " + dupresultset.result[0].InfCd);
            }
        }
        // Reached after a stored result and after every handled duplicate reply.
        return ActionResponse.CreateSuccessResponse("E-Invoice Saved Successully", result.Message);
    }
    /// <summary>
    /// Stores one generation result for an invoice by updating the existing e-invoice row or
    /// inserting a new one, and returns the store's response. AckDt is parsed with the invariant
    /// culture, so an unparsable value throws before any write.
    /// </summary>
    public async Task<ActionResponse> UpdateEInvoiceAsync(ActionRequest request, long InvoiceId, IRNResult ResultSet, long GSTInvoiceTypeId)
    {
        DateTime acdt = Convert.ToDateTime(ResultSet.result.AckDt, CultureInfo.InvariantCulture);
        var manager = DependencyConfig.Resolve<IEInvoiceManager>();
        SelectRequest selectRequest = SelectRequest.FromRequest(request);
        var einvoiceinfo = await manager.GetEInvoiceByInvoiceIdAsync(selectRequest, InvoiceId);
        if (einvoiceinfo.Result != null)
        {
            var dict = new Dictionary<string, object>();
            dict.Add("irn", ResultSet.result.Irn);
            dict.Add("ackdt", acdt);
            dict.Add("ackno", ResultSet.result.AckNo);
            dict.Add("lastupdatedby", request.Identity.UserId);
            dict.Add("lastupdateddate", DateTime.UtcNow);
            dict.Add("signedinvoice", ResultSet.result.SignedInvoice);
            dict.Add("signedqrCode", ResultSet.result.SignedQRCode);

            // Only a row that is in status 1 and has this einvoiceid is updated; a row in any
            // other status stays unchanged, yet a success response is still returned.
            var e = Exp.Eq("einvoicestatusid", 1);
            e &= Exp.Eq("einvoiceid", einvoiceinfo.Result.EInvoiceId);

            var p = new Update("galmeliotransact_einvoice").Values(dict).Where(e);
            var res = await _repository.ExecuteAsync(request, p);
            return ActionResponse.CreateSuccessResponse(res.Message, res);

        }
        else
        {
            // With no existing row, the installed e-invoice app is looked up by its unique name,
            // and its id is written into the new row.
            var AppUniqueName = "Galmelio_Extension_Transact_e-Invoice_App_e-Invoice";
            var _appManager = DependencyConfig.Resolve<IAppManager>();
            var installedappInfo = await _appManager.GetInstalledAppAsync(selectRequest, AppUniqueName);

            var guidvalue = new Guid();
            // Each value is spliced into the SQL text inside quotes. Text fields pass through
            // SqlText, while numbers and dates use their default ToString form. A new row starts
            // in status 1, with the calling user recorded as both creator and updater.
            string sql = " insert into galmeliotransact_einvoice"
                     + "(irn,ackdt,ackno,lastupdatedby,lastupdateddate,signedinvoice,signedqrCode,invoiceid,einvoicestatusid,createdby,createddate,versionguid,installedappid) values ('"
                     + SqlText(ResultSet.result.Irn) + "','"
                     + acdt + "','"
                     + SqlText(Convert.ToString(ResultSet.result.AckNo)) + "','"
                     + request.Identity.UserId + "','"
                     + DateTime.UtcNow + "', '"
                     + SqlText(ResultSet.result.SignedInvoice) + "','"
                     + SqlText(ResultSet.result.SignedQRCode) + "','"
                     + InvoiceId + "','"
                     + 1 + "','"
                     + request.Identity.UserId + "','"
                     + DateTime.UtcNow + "','"
                     + guidvalue + "','" + installedappInfo.Result.InstalledAppId + "') ";

            // Runs through the base class's database context on the request's connection.
            var connection = GetConnectionAsync(request);
            {
                var res = await _dbContext.ExecuteAsync(connection, sql, InstructionType.SQLText, null);
                return ActionResponse.CreateSuccessResponse("saved", res);
            }

        }
    }
    /// <summary>
    /// Executes the catalog actionprovider..
    /// </summary>
    /// <param name="request">request.</param>
    /// <returns>formaction object response.</returns>
    public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
    {
        // The request object must hold both journalid and gstinvoicetypeid, and both are parsed as
        // longs.
        var obj = providerObject.RequestObject;
        var paramFormId = providerObject.DefaultPKValue;
        IDictionary<string, object> requestData = obj;
        long journalId = Convert.ToInt64(requestData["journalid"].ToString());
        long gstInvoiceTypeId = Convert.ToInt64(requestData["gstinvoicetypeid"].ToString());

        // The form's primary key picks the invoice; journalid is used only when that key is 0.
        var x = await GenerateEinvoiceAsync(request, paramFormId == 0 ? journalId : paramFormId, gstInvoiceTypeId);
        // Success returns an empty form response, with PkValue echoing the form key, which stays 0
        // when the journal id was used; any failure is returned under code 401 with the generation
        // message.
        if (x.Status == ResponseStatus.Success)
        {
            FormActionResponse finalResult = new FormActionResponse();
            finalResult.Obj = null;
            finalResult.PkValue = paramFormId;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse(x.Message, finalResult);
        }
        else
            return ActionResponse<FormActionResponse>.CreateErrorResponse("401", x.Message);
    }


    //--Pre-Actions -DocPropertyActionProvider
    public Task<ActionResponse> OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
    {

        // Nothing runs before a property change, and the method returns null rather than a task.
        return null;
    }
    /// <summary>
    /// Runs after a document property changes: NewId is read as a stage id, and only a stage whose
    /// reference status is 3 triggers generation. The invoice is found by its version guid and
    /// generated with its own GST type.
    /// </summary>
    public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
    {
        var Versionguid = obj.Versionguid;
        var NewId = obj.NewId;
        var _stagemamager = DependencyConfig.Resolve<IStageManager>();
        var sRequest = SelectRequest.FromRequest(request);
        var stageinfo = await _stagemamager.GetStageAsync(sRequest, NewId);

        var manager = DependencyConfig.Resolve<IInvoiceManager>();
        if (stageinfo.Result.RefStatusId == 3)
        {
            var invresult = await manager.GetInvoiceByGuidAsync(sRequest, Versionguid);
            if (invresult.Result == null)
            {
                return ActionResponse.CreateErrorResponse(HttpStatusCode.ExpectationFailed.ToString(), "Invoice Data Not found");
            }
            long invoiceId = invresult.Result.InvoiceId;
            var result = await GenerateEinvoiceAsync(request, invoiceId, invresult.Result.GSTInvoiceTypeId);
            return result;
        }
        // Any other stage returns a success response without generating anything.
        return ActionResponse.CreateSuccessResponse(HttpStatusCode.ExpectationFailed.ToString(), "success");
    }
}
