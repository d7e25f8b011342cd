/*
 * Loads e-way bill records, turns one bill into printable HTML, and builds the request object sent
 * to the e-way bill service. Printing reads the raw bill row and the status-1 typed record, then
 * the template setting, invoice items, invoice print data and template. It fills generic tokens
 * from the raw row, expands the item row once per item, and then replaces the fixed placeholders.
 * The payload path loads the bill, may redirect to a delivery challan's invoice, then loads items,
 * the GST record, print data and the branch address, splits the tax and assembles the request.
 * Both paths keep setting filters on the one SelectRequest they receive, so those conditions
 * travel into every later call made with it and the order of calls matters.
 */
using System;
using Unibase.Data;
using System.Linq;
using System.Data;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;
using Unibase.Dependency;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Platform.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using System.Net;
using Galmelio.CRM.Places.Managers;
using Galmelio.Transact.Invoices.Managers;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Integrations.GST.Managers;
using Galmelio.Integrations.GST.Infos;
using Unibase.Platform.Templates.Helpers;
using Unibase.Platform.Templates.Infos;
using Unibase.Platform.Templates.Managers;
using Unibase.Helpers.RegexHelper;
using Unibase.Platform.Templates;
using Unibase.Core.Helpers;
using Newtonsoft.Json;
using Galmelio.Transact.Integrations.EwayBill.Infos;
using Galmelio.Transact.Integrations.EwayBill.Requests;


namespace Galmelio.Transact.Integrations.EwayBill.Managers
{
    using Galmelio.Transact;
	using CRM.Places.Managers;
    using CRM.Places.Infos;
	using Newtonsoft.Json.Linq;
    /// <summary>
    /// Reads e-way bill records, renders the printable permit, and builds the request payload for
    /// the government e-way bill service.
    /// </summary>
    public class EwayBillManager : BaseManager, IEwayBillManager
    {
        /// <summary>
        /// Returns one record using only the filter already on the request.
        /// </summary>
        public async Task<SelectResponse<EwayBillInfo>> GetEwayBillAsync(SelectRequest request)
        {
            // The current filter is read and written back unchanged, so the record returned
            // depends only on conditions the caller already set on the request.
            Exp exp = request.Filter();
            #region Enhance_Filter
            request.Filter(exp);
            #endregion
            // GetSingleAsync yields one EwayBillInfo in Result; callers in this class treat a null
            // Result as "not found".
            return await base.GetSingleAsync<EwayBillInfo>(request);
        }

        /// <summary>
        /// The id and status conditions are ANDed onto any filter the caller already set, so an
        /// incoming filter can narrow the match further. The combined filter is written back onto
        /// selectRequest and stays there for later calls that reuse the same request object.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getprintewaybill", PackageName = "galmelio", AppName = "transact", ModuleName = "ewaybill", MethodName = "getewaybill", ParamName1 = "ewaybillid", Description = "getprintewaybill", UniqueName = "galmelio_transact_ewaybill_getewaybill")]
        public async Task<SelectResponse<EwayBillInfo>> GetEwayBillAsync(SelectRequest selectRequest, long EwayBillId)
        {
            Exp exp = selectRequest.Filter();
            #region Enhance_Filter
            exp &= Exp.Eq(EwayBillInfo.Property.EwayBillId.ToString(), EwayBillId);
            // Only status 1 matches. A bill with any other status gives a null Result, and callers
            // turn that into a NotFound error.
            exp &= Exp.Eq(EwayBillInfo.Property.EwaybillStatusId.ToString(), 1);
            selectRequest.Filter(exp);
            #endregion

            return await base.GetSingleAsync<EwayBillInfo>(selectRequest);
        }


        /// <summary>
        /// Builds the printable permit for one bill and returns it as a PrintTemplate holding the
        /// HTML, a file name and the bill id. Each missing bill, template setting, print record or
        /// template stops the method with a NotFound error response and a short message. On success
        /// the response carries a count of 1.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getprintewaybill", PackageName = "galmelio", AppName = "transact", ModuleName = "ewaybill", MethodName = "getprintewaybill", ParamName1 = "ewaybillid", Description = "getprintewaybill", UniqueName = "galmelio_transact_ewaybill_getprintewaybill")]
        public async Task<SelectResponse<PrintTemplate>> PrintEWayBillAsync(SelectRequest srequest, long EwayBillId)
        {
            // Only filled at the very end, once every lookup and replacement has succeeded.
            PrintTemplate Printobj = new PrintTemplate();
            // Both managers are resolved from the dependency container on each call rather than
            // held in fields.
            ITemplateManager TemplateManager = DependencyConfig.Resolve<ITemplateManager>();
            IInvoiceManager InvoiceManager = DependencyConfig.Resolve<IInvoiceManager>();

            // get the e-way bill row
            EwayBillInfo pInfoObj = new EwayBillInfo();
            // The raw row is fetched separately because it is the token source for
            // GetTemplatedText further down. The typed record below is filtered by status 1, so it
            // can still be missing even when this row exists.
            Select sql = pInfoObj.GetQuery().Where("EwayBillId", EwayBillId);
            // The id is passed as a named parameter that goes with the Where clause above.
            List<Parameter> parameters = new List<Parameter>
            {
                new Parameter("EwayBillId", EwayBillId)
            };
            DataTable dt = await GetDataTableAsync(srequest, sql, parameters);
            // An id with no row stops the method here, before any manager is called.
            if (dt.Rows.Count == 0)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Ewaybill Not Found");
            }

            // EwayBill details
            SelectResponse<EwayBillInfo> Ewaybillinfo = await GetEwayBillAsync(srequest, EwayBillId);
            // Stays 0 only until the typed record is read. Every return path that would leave it
            // at 0 exits first.
            long InvoiceId = 0;
            // The typed lookup only matches status 1, so a bill that exists with any other status
            // ends here as not found.
            if (Ewaybillinfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Ewaybill Not Found");
            }
            else
            {
                // The bill's own InvoiceId drives both the item lookup and the print-data lookup
                // below.
                InvoiceId = Ewaybillinfo.Result.InvoiceId;
            }

            ////Template Rule
            SelectResponse<TemplateSetting> templatesettinginfo = await TemplateManager.GetTemplateSettingAsync(srequest
                       , objectTypeId: 0, addtionalId: 0, installedAppId: Ewaybillinfo.Result.InstalledAppId);

            // The setting is picked by the bill's InstalledAppId alone, with object type and
            // additional id both passed as 0.
            if (templatesettinginfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Template Rule Not Found");
            }

            // InvoiceItems details
            SelectResponse<List<Galmelio.Transact.Invoices.Infos.InvoiceItem>> InvoiceItemInfo = await InvoiceManager.GetInvoiceItemsAsync(srequest, InvoiceId);

            // This filter stays on srequest, so it also applies to the template lookup that
            // follows.
            srequest.Filter(Exp.Eq(InvoicePrint.Property.EwaybillId.ToString(), Ewaybillinfo.Result.EwayBillId));
            SelectResponse<Galmelio.Transact.Invoices.Infos.InvoicePrint> InvoiceAddresInfo = await InvoiceManager.GetInvoicePrintAsync(srequest, InvoiceId);

            // The print record supplies the addresses, GST numbers, totals and invoice number for
            // the placeholders below, so a missing record stops the render.
            if (InvoiceAddresInfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Invoice Not Found");
            }
            //template object
            SelectResponse<Template> templateinfo = await TemplateManager.GetTemplateAsync(srequest, templatesettinginfo.Result.TemplateId);
            // The template id comes from the setting found above, so a setting that points at a
            // deleted template ends here.
            if (templateinfo.Result == null)
            {
                return SelectResponse<PrintTemplate>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Template  Not Found");
            }

            // TemplateHelper needs the database context to resolve the generic tokens.
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            TemplateHelper helper = new TemplateHelper(_dbContext);
            // No extra tokens are supplied. The dictionary stays empty, so generic filling depends
            // only on the raw row.
            Dictionary<string, string> DefaultTokens = new Dictionary<string, string>();
            // Template text is stored URL-encoded and must be decoded before any placeholder can
            // match.
            string templateText = System.Web.HttpUtility.UrlDecode(templateinfo.Result.TemplateText);
            // Generic tokens are filled from the raw e-way bill row first. Only the placeholders
            // left after that are handled by the explicit replacements below.
            string template = helper.GetTemplatedText(srequest, templateText, DefaultTokens, dt.Rows[0]);

            //item load
            string itemRowTemplateText = "";
            // Collects the filled rows in item order. The collected text replaces the template's
            // single item row after the loop.
            string ReplacedItemTemp = "";
            // Holds the row being filled for the current item, starting each pass from an
            // untouched copy.
            string tempitemrowTemplateText = "";

            // Stays empty when the template has no item-row marker. In that case the swap after
            // the loop is skipped and the template keeps its single unfilled row.
            string _olditemRowTemplateText = string.Empty;
            // Item Handling start
            int StartRowText = template.IndexOf("<tr id =\"item - row\"");
            // Each pass copies the first item row found in the template, fills in this item's
            // values and appends the result. All rows are built from the untouched copy kept on
            // the first pass, so later items never see earlier values.
            for (int i = 0; i < InvoiceItemInfo.Result.Count; i++)
            {
                // Only the name, HSN code, tariff number, quantity, assessable amount and the
                // three tax fields of each item reach the printed row.
                string itemname = InvoiceItemInfo.Result[i].ItemName;
                string hsncode = InvoiceItemInfo.Result[i].HSNCode;

                decimal sgst = InvoiceItemInfo.Result[i].SGST;
                decimal cgst = InvoiceItemInfo.Result[i].CGST;
                decimal igst = InvoiceItemInfo.Result[i].IGST;

                // Printed rates are fixed, not taken from the item: any nonzero IGST prints as 18,
                // and otherwise SGST and CGST print as 9 each, so a row never shows both IGST and
                // SGST/CGST rates.
                if (igst != 0)
                {
                    // For example, an item with IGST 54.20 prints 18 for IGST, while SGST and CGST
                    // print whatever values the item itself holds.
                    igst = 18;
                }
                else
                {
                    // For example, an item with IGST 0 prints 9 for SGST, 9 for CGST and 0 for
                    // IGST.
                    sgst = 9;
                    cgst = 9;
                }

                string TariffNo = InvoiceItemInfo.Result[i].TariffNo;
                string Quantity = InvoiceItemInfo.Result[i].Quantity.ToString();
                string ItemAssessableAmount = InvoiceItemInfo.Result[i].ItemAssessableAmount.ToString();

                //rows
                int itemRowIndex = template.IndexOf("<tr id=\"item-row\"");
                // The template is not changed inside the loop, so every pass finds the same first
                // row. With no marker the string is empty and the block below is skipped for that
                // item.
                itemRowTemplateText = itemRowIndex >= 0 ? template.Substring(itemRowIndex) : "";

                if (!string.IsNullOrEmpty(itemRowTemplateText))
                {
                    // The row ends at the first "</tr>" after the marker, so the item row markup
                    // must not contain another table row.
                    int trEndIndex = itemRowTemplateText.IndexOf("</tr>");
                    // Adding 5 keeps the closing "</tr>" tag, which is five characters long,
                    // inside the captured row.
                    itemRowTemplateText = itemRowTemplateText.Substring(0, trEndIndex + 5);
                    // StartRowText acts as a "first row seen" marker here. Once it is set to the
                    // loop index it is no longer -1, so later passes reuse the saved row text
                    // instead of searching the template again.
                    if (StartRowText == -1)
                    {
                        // Both copies start as the untouched row. The saved copy is what the final
                        // Replace searches for in the template.
                        _olditemRowTemplateText = itemRowTemplateText;
                        tempitemrowTemplateText = itemRowTemplateText;

                        StartRowText = i;
                    }
                    else
                    {
                        tempitemrowTemplateText = string.Empty;
                        // Later items begin again from the untouched copy, so placeholders already
                        // filled for earlier items are available again.
                        tempitemrowTemplateText = _olditemRowTemplateText;
                    }
                    // Item values are HTML-encoded because they are written into HTML markup. The
                    // rate placeholders below are plain decimals and need no encoding.
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{Item_ItemName}}", System.Net.WebUtility.HtmlEncode(itemname));
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{Quantity}}", System.Net.WebUtility.HtmlEncode(Quantity));
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{TariffNo}}", System.Net.WebUtility.HtmlEncode(TariffNo));
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{ItemAssessableAmount}}", System.Net.WebUtility.HtmlEncode(ItemAssessableAmount));
                    // HtmlEncode returns null for a null input, and String.Replace treats a null
                    // replacement as empty, so a null HSN code leaves the cell blank. An item name
                    // such as "A&B" is written as "A&amp;B".
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{hsncode}}", System.Net.WebUtility.HtmlEncode(hsncode));

                    // decimal.ToString() keeps the value's scale and uses the current culture. The
                    // fixed rate 9 prints as "9", while an item value of 9.00 prints as "9.00".
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{SGST_Rate}}", sgst.ToString());
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{CGST_Rate}}", cgst.ToString());
                    tempitemrowTemplateText = tempitemrowTemplateText.Replace("{{IGST_Rate}}", igst.ToString());

                }
                // With three items, three filled rows build up here one after another.
                ReplacedItemTemp += tempitemrowTemplateText;
            }
            // Item Handling end
            if (!string.IsNullOrEmpty(_olditemRowTemplateText))
            {
                // String.Replace swaps every occurrence of the saved row, so the full list would
                // appear in each copy if the template held the same row twice. With zero items the
                // loop never runs, _olditemRowTemplateText stays empty, and the row keeps its raw
                // placeholders.
                template = template.Replace(_olditemRowTemplateText, ReplacedItemTemp);
            }






            // These three bill values feed the QR text. The number and valid-until values are also
            // printed later.
            string WayBillNo = Ewaybillinfo.Result.ewaybillno;
            string WayBillDate = Ewaybillinfo.Result.ewaybilldate;
            string WayBillValidDate = Ewaybillinfo.Result.validupto;
            // generate qrcode
            string txtQRCode = "ewayBillNo:  " + WayBillNo + " ,ewayBillDate: " + WayBillDate + " ,validUpto: " + WayBillValidDate;
            string qrcode = string.Empty;
            try
            {
                qrcode = QRCodeHelper.GenerateQRCode(txtQRCode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The QR helper's result is used as an image src, which is why it is inserted without
            // HTML encoding.
            string QrCodeImage = "<img src='" + qrcode + "' style='width: 100px;height:100px'>";

            string BillFromAddressLine1 = InvoiceAddresInfo.Result.BillFrom_AddressLine1;
            string BillFromAddressLine2 = InvoiceAddresInfo.Result.BillFrom_AddressLine2;
            string BillingCity = InvoiceAddresInfo.Result.BillFrom_CityName;
            string BillFromStateName = InvoiceAddresInfo.Result.BillFrom_StateName;
            string BillFromZipCode = InvoiceAddresInfo.Result.BillFrom_ZipCode;
            string BillFromGstno = InvoiceAddresInfo.Result.BillFrom_Gstno;

            string ShippingAddressLine1 = InvoiceAddresInfo.Result.Shipping_AddressLine1;
            string ShippingAddressLine2 = InvoiceAddresInfo.Result.Shipping_AddressLine2;
            string ShippingCityName = InvoiceAddresInfo.Result.Shipping_CityName;
            string ShippingStateName = InvoiceAddresInfo.Result.Shipping_StateName;
            string BillToZipCode = InvoiceAddresInfo.Result.BillTo_ZipCode;
            string BillToStateCode = InvoiceAddresInfo.Result.BillTo_StateCode;
            string ShipToGstno = InvoiceAddresInfo.Result.ShipTo_Gstno;

            string InvoiceNo = InvoiceAddresInfo.Result.InvoiceNo;
            string TotalAmount = InvoiceAddresInfo.Result.TotalAmount.ToString();
            // The default DateTime.ToString() formats by the current culture, unlike DocDate
            // below, which always uses a fixed day/month/year pattern.
            string Transporterdocdate = Ewaybillinfo.Result.TransporterDocDate.ToString();
            string EwayBillDate = Ewaybillinfo.Result.ewaybilldate.ToString();
            // validupto can be null, so an empty string is printed instead.
            string EwayBillValidDate = Ewaybillinfo.Result.validupto != null ? Ewaybillinfo.Result.validupto.ToString() : "";
            // This numeric code is mapped to a mode name after the address and date values are
            // read.
            int Transaportmode = Ewaybillinfo.Result.TransMode;

            string ApproxDistance = Ewaybillinfo.Result.ApproxDistance.ToString();
            string SupplyType = Ewaybillinfo.Result.SupplyType.ToString();
            string SubsupplyType = Ewaybillinfo.Result.SubSupplyType.ToString();
            string BillToGstin = InvoiceAddresInfo.Result.BillTo_Gstno.ToString();

            // Never assigned anything else, so the ShipperName placeholder always renders as an
            // empty string.
            string ShipperName = "";
            string TransDocNo = Ewaybillinfo.Result.TransporterDocNo.ToString();
            string TransDocDate = Ewaybillinfo.Result.TransporterDocDate.ToString();
            string VehicleNo = Ewaybillinfo.Result.VehicleNo;
            // TransMode values other than 2, 3 and 4 (including 1 and unknown codes) print as
            // Road.
            string TransaportmodeName = "Road";
            // The invariant culture makes the day/month/year layout the same on any server, with a
            // two-digit day and month and a four-digit year.
            string DocDate = InvoiceAddresInfo.Result.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            string ImgUrl = templateinfo.Result.TemplateImageUrl.ToString();
            // For example, mode 3 prints "Air", and modes 1, 5 or 0 all print "Road".
            if (Transaportmode == 2)
            {
                TransaportmodeName = "Rail";
            }
            else if (Transaportmode == 3)
            {
                TransaportmodeName = "Air";
            }
            else if (Transaportmode == 4)
            {
                TransaportmodeName = "Ship";
            }
            // common template !=pdf replace
            template = template.Replace("{{SGST}}", InvoiceAddresInfo.Result.SGST.ToString());
            template = template.Replace("{{CGST}}", InvoiceAddresInfo.Result.CGST.ToString());
            template = template.Replace("{{IGST}}", InvoiceAddresInfo.Result.IGST.ToString());

            template = template.Replace("{{invoice_no}}", System.Net.WebUtility.HtmlEncode(InvoiceNo));
            template = template.Replace("{{BillFrom_Gstin}}", System.Net.WebUtility.HtmlEncode(BillFromGstno));


            // Eway Bill tags
            template = template.Replace("{{ShipTo_Gstin}}", System.Net.WebUtility.HtmlEncode(ShipToGstno));
            // The supplier name shown on the permit comes from CompanyName, and PrimaryName below
            // is the customer's OrganizationName.
            template = template.Replace("{{PortalGroupName}}", System.Net.WebUtility.HtmlEncode(InvoiceAddresInfo.Result.CompanyName));
            template = template.Replace("{{From_AddressLine1}}", System.Net.WebUtility.HtmlEncode(BillFromAddressLine1));
            template = template.Replace("{{From_AddressLine2}}", System.Net.WebUtility.HtmlEncode(BillFromAddressLine2));
            template = template.Replace("{{From_CityName}}", System.Net.WebUtility.HtmlEncode(BillingCity));
            template = template.Replace("{{BillFrom_StateName}}", System.Net.WebUtility.HtmlEncode(BillFromStateName));
            template = template.Replace("{{BillFromPinCode}}", System.Net.WebUtility.HtmlEncode(BillFromZipCode));

            template = template.Replace("{{PrimaryName}}", System.Net.WebUtility.HtmlEncode(InvoiceAddresInfo.Result.OrganizationName));
            // The bill-to placeholders are filled from the shipping side of the print record. Only
            // the state code and the zip code placeholders come from the BillTo fields.
            template = template.Replace("{{BillTo_AddressLine1}}", System.Net.WebUtility.HtmlEncode(ShippingAddressLine1));
            template = template.Replace("{{BillTo_AddressLine2}}", System.Net.WebUtility.HtmlEncode(ShippingAddressLine2));
            template = template.Replace("{{BillTo_CityName}}", System.Net.WebUtility.HtmlEncode(ShippingCityName));
            template = template.Replace("{{BillTo_StateName}}", System.Net.WebUtility.HtmlEncode(ShippingStateName));
            template = template.Replace("{{ShipToPinCode}}", System.Net.WebUtility.HtmlEncode(InvoiceAddresInfo.Result.Shipping_ZipCode));
            template = template.Replace("{{BillTo_StateCode}}", System.Net.WebUtility.HtmlEncode(BillToStateCode));


            // GrandItemTotal shows the invoice TotalAmount, not a sum of the item rows built
            // above.
            template = template.Replace("{{GrandItemTotal}}", System.Net.WebUtility.HtmlEncode(TotalAmount));
            template = template.Replace("{{transporterdocdate}}", System.Net.WebUtility.HtmlEncode(Transporterdocdate));
            // The image tag is inserted without encoding so that it renders as markup.
            template = template.Replace("{{QrCodeImage}}", QrCodeImage);
            template = template.Replace("{{EWaybillDate}}", System.Net.WebUtility.HtmlEncode(EwayBillDate));
            template = template.Replace("{{EWaybillNo}}", System.Net.WebUtility.HtmlEncode(WayBillNo));
            template = template.Replace("{{EWaybillValidDate}}", System.Net.WebUtility.HtmlEncode(EwayBillValidDate));
            // The mode name is one of four fixed words, so it is inserted without encoding.
            template = template.Replace("{{Transaportmode}}", TransaportmodeName);

            template = template.Replace("{{ApproxDistance}}", System.Net.WebUtility.HtmlEncode(ApproxDistance));
            template = template.Replace("{{SupplyType}}", System.Net.WebUtility.HtmlEncode(SupplyType));
            template = template.Replace("{{SubsupplyType}}", System.Net.WebUtility.HtmlEncode(SubsupplyType));
            // TransportId carries the transporter's GSTIN.
            template = template.Replace("{{TransportId}}", System.Net.WebUtility.HtmlEncode(Ewaybillinfo.Result.TransporterGSTin));
            template = template.Replace("{{BillToGstin}}", System.Net.WebUtility.HtmlEncode(BillToGstin));
            template = template.Replace("{{ShipperName}}", System.Net.WebUtility.HtmlEncode(ShipperName));
            template = template.Replace("{{TransDocNo}}", System.Net.WebUtility.HtmlEncode(TransDocNo));
            template = template.Replace("{{TransDocDate}}", System.Net.WebUtility.HtmlEncode(TransDocDate));
            template = template.Replace("{{VehicleNo}}", System.Net.WebUtility.HtmlEncode(VehicleNo));
            template = template.Replace("{{BillToZipCode}}", System.Net.WebUtility.HtmlEncode(BillToZipCode));
            template = template.Replace("{{docDate}}", System.Net.WebUtility.HtmlEncode(DocDate));
            // The emblem placeholder receives the template's image URL without encoding, so it
            // must already be valid in an HTML attribute.
            template = template.Replace("{{National_emblem_img}}", ImgUrl);

            // These three placeholders are optional in templates and are replaced only when they
            // are present.
            if (template.Contains("{{TransactionTypeName}}"))
            {
                template = template.Replace("{{TransactionTypeName}}", System.Net.WebUtility.HtmlEncode(Ewaybillinfo.Result.TransactionTypeName));
            }
            if (template.Contains("{{OrganizationName}}"))
            {
                template = template.Replace("{{OrganizationName}}", System.Net.WebUtility.HtmlEncode(InvoiceAddresInfo.Result.OrganizationName));
            }
            if (template.Contains("{{TransporterName}}"))
            {
                template = template.Replace("{{TransporterName}}", System.Net.WebUtility.HtmlEncode(Ewaybillinfo.Result.TransporterName));
            }
            // The e-way bill number is used as the print file name, so a bill that has not been
            // generated gets an empty name.
            Printobj.FileName = Ewaybillinfo.Result.ewaybillno;
            // The rendered HTML goes back as text. PkId echoes the requested bill id.
            Printobj.PrintHTML = template;
            Printobj.PkId = EwayBillId;
            return SelectResponse<PrintTemplate>.CreateSuccessResponse("", Printobj, 1);
        }

        /// <summary>
        /// Builds the JSON request for generating a new bill and returns it without sending it.
        /// Errors come back as responses that carry an HTTP status name. Most are NotFound, and an
        /// already generated bill gives Created. The bill is loaded through the container-resolved
        /// IEwayBillManager rather than through this instance.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getewaybillpayload", PackageName = "galmelio", AppName = "transact", ModuleName = "ewaybill", MethodName = "getewaybillpayload", ParamName1 = "ewaybillid", Description = "getewaybillpayload", UniqueName = "galmelio_transact_ewaybill_getewaybillpayload")]
        public async Task<SelectResponse<EwayBillingJsonRequest>> GetEwayBillPayLoadAsync(SelectRequest selectRequest, long EwayBillId)
        {
            //Managers
            IInvoiceManager _invmanager = DependencyConfig.Resolve<IInvoiceManager>();
            Galmelio.Transact.Inventory.Managers.IDcManager _dcmanager = DependencyConfig.Resolve<Galmelio.Transact.Inventory.Managers.IDcManager>();
            IAddressManager _cntmanager = DependencyConfig.Resolve<IAddressManager>();
            IEwayBillManager _ewaybillmanager = DependencyConfig.Resolve<IEwayBillManager>();
            IGSTManager _gstmanager = DependencyConfig.Resolve<IGSTManager>();
            //variables
            long InvoiceId = 0;
            // This call adds the id and status-1 conditions to selectRequest. They stay on the
            // request for the DC lookup until the tax filter further down sets a new filter.
            SelectResponse<EwayBillInfo> waybillinfo = await _ewaybillmanager.GetEwayBillAsync(selectRequest, EwayBillId);
            // A placeholder only, replaced by the loaded record as soon as the lookup succeeds.
            EwayBillInfo ewayinfo = new EwayBillInfo();
            if (waybillinfo.Result == null)
            {
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "E-Way Bill Info not found");
            }
            else
            {
                ewayinfo = waybillinfo.Result;
                // An existing bill number means the bill was already generated, so the call
                // returns Created instead of building a second request.
                if (!string.IsNullOrEmpty(ewayinfo.ewaybillno))
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.Created.ToString(), "E-Way Bill Already generated");
                }
            }
            string Doctype = ewayinfo.DocTypeName;
            string VehicleNo = ewayinfo.VehicleNo;
            string TransporterGstNo = ewayinfo.TransporterGSTin;
            // For a bill raised from an invoice this id is used directly. The DC branch below can
            // replace it.
            InvoiceId = ewayinfo.InvoiceId;

            List<InvoiceItem> invitemsData = new List<InvoiceItem>();
            GSTInvoiceDetails gstinfo = new GSTInvoiceDetails();
            InvoicePrint invoiceprintinfo = new InvoicePrint();

            //Condition For If it's a DC

            if (waybillinfo.Result.IsDc)
            {
                // DC-based bills take their invoice from the challan, so the challan must exist
                // and be linked to an invoice.
                SelectResponse<Galmelio.Transact.Inventory.Infos.Dc> dcinfo = await _dcmanager.GetDcAsync(selectRequest, waybillinfo.Result.DcId);
                if (dcinfo.Result == null)
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Dc details not found");
                }
                if (dcinfo.Result.InvoiceId == 0)
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "We can not generate ewaybill for this DC");
                }
                else
                {
                    // The DC's invoice id overrides whatever InvoiceId the bill record itself
                    // holds.
                    InvoiceId = dcinfo.Result.InvoiceId;
                }
            }


            // get the invoice details
            if (InvoiceId == 0)
            {
                // Reaching here with 0 means neither the bill nor its challan supplied an invoice.
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Invoice details not found");
            }
            List<int> ids = new List<int>();
            // Items whose TaxId is 5, 6 or 7 are left out of the payload. The filter stays on
            // selectRequest, so it also applies to the GST and print lookups that follow.
            ids.Add(7); ids.Add(6); ids.Add(5);
            // The negated In condition keeps only items whose TaxId is outside the list.
            selectRequest.Filter(!Exp.In(Invoices.Infos.InvoiceItem.Property.TaxId.ToString(), ids));
            SelectResponse<List<InvoiceItem>> invitems_Data = await _invmanager.GetInvoiceItemsAsync(selectRequest, InvoiceId);
            invitemsData = invitems_Data.Result;
            //gst invoice details
            SelectResponse<GSTInvoiceDetails> gst_info = await _gstmanager.GetGSTInvoiceAsync(selectRequest, InvoiceId);
            gstinfo = gst_info.Result;
            // The print lookup runs with no invoice type filter, so invoices of every type,
            // including InvoiceTypeId 2, are found.
            SelectResponse<InvoicePrint> invoiceprint_info = await _invmanager.GetInvoicePrintAsync(selectRequest, InvoiceId);
            invoiceprintinfo = invoiceprint_info.Result;

            // The three null checks run only after all three lookups have finished, so every
            // lookup runs even when an earlier one found nothing.
            if (invitemsData == null)
            {
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Invoice Item details not found");
            }
            if (gstinfo == null)
            {
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "GST details not found");
            }
            if (invoiceprintinfo == null)
            {
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Invoice details not found");
            }

            //get from branch address from address Id
            SelectResponse<Address> fromcontaddress_details = await _cntmanager.GetAddressAsync(selectRequest, ewayinfo.BranchId);
            // BranchId is used as an address id. The branch address is the sender for every
            // invoice type except 2.
            Address fromcontaddressdetails = fromcontaddress_details.Result;

            if (fromcontaddressdetails == null)
            {
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Fromcontactaddress details not found");
            }
            //get unitname
            string UnitType = ewayinfo.UnitType;

            // Whichever tax side is not chosen below stays 0 in the payload. For example, an
            // inter-state invoice sends CGST and SGST values of 0.
            decimal cgstValue = 0;
            decimal sgstValue = 0;
            decimal igstValue = 0;

            decimal Cgstrate = 0;
            decimal sgstrate = 0;
            decimal igstrate = 0;

            // total rate
            decimal totCgstrate = 0;
            decimal totsgstrate = 0;
            decimal totigstrate = 0;

            // For InvoiceTypeId 2 the goods flow in reverse, so the destination state is the
            // bill-from side. In that case the tax is always split as IGST, because the condition
            // below excludes type 2.
            string tostatecode = invoiceprintinfo.InvoiceTypeId == 2 ? invoiceprintinfo.BillFrom_StateCode : invoiceprintinfo.BillTo_StateCode;
            // State codes are compared as exact strings, so "7" and "07" count as different states
            // and the tax goes to IGST.
            if (fromcontaddressdetails.StateCode == tostatecode && invoiceprintinfo.InvoiceTypeId != 2)
            {
                // Within one state the invoice rate and tax amount are split evenly. For example,
                // rate 18 and tax 360 become 9 and 9 percent, with 180 and 180 in value.
                sgstrate = gstinfo.Rate / 2;
                // Decimal division is exact and is not rounded here. For example, rate 5 becomes
                // 2.5 and 2.5, and tax 101.01 becomes 50.505 on each side.
                Cgstrate = gstinfo.Rate / 2;
                cgstValue = invoiceprintinfo.TaxAmount / 2;
                sgstValue = invoiceprintinfo.TaxAmount / 2;
            }
            else
            {
                // For example, rate 18 and tax 360 produce IGST 18 percent and 360, with CGST and
                // SGST left at 0.
                igstrate = gstinfo.Rate;
                igstValue = invoiceprintinfo.TaxAmount;
            }

            List<ItemList> Itemlist = new List<ItemList>();
            // Builds one payload line per item that passed the TaxId filter, in the order the
            // items were returned.
            for (int i = 0; i < invitemsData.Count; i++)
            {
                ItemList itemList = new ItemList();
                var item = invitemsData[i];
                itemList.productName = item.ItemName;
                itemList.productDesc = item.ItemName;
                // A null HSN code is sent as an empty string, so the field is never null in the
                // payload.
                itemList.hsnCode = item.HSNCode == null ? "" : item.HSNCode;
                itemList.quantity = item.Quantity;
                // Every line uses the bill's single UnitType, whatever unit each item was sold in.
                itemList.qtyUnit = UnitType;
                // Every item gets the invoice-level rate from the GST record, not its own rate.
                itemList.cgstRate = Cgstrate;
                itemList.sgstRate = sgstrate;
                itemList.igstRate = igstrate;
                // Cess is always sent as zero, both per item and in the total.
                itemList.cessRate = 0;
                itemList.cessAdvol = 0;
                // RowTotal is sent as the taxable amount. The item's own tax amounts are not used.
                itemList.taxableAmount = item.RowTotal;

                // These running totals are accumulated but never go into the payload.
                totCgstrate = totCgstrate + Cgstrate;
                totsgstrate = totsgstrate + sgstrate;
                totigstrate = totigstrate + igstrate;
                Itemlist.Add(itemList);
            }
            //Doc type set as per doc type from ewaybill doctypeName
            if (Doctype == "Tax Invoice")
                Doctype = "INV";
            else if (Doctype == "Bill of Supply")
                Doctype = "BIL";
            else if (Doctype == "Bill of Entry")
                Doctype = "BOE";
            else if (Doctype == "Delivery Challan")
                Doctype = "CHL";
            else if (Doctype == "Others")
                Doctype = "OTH";

            // A '#' in the invoice number marks an invoice that has not been confirmed yet, so no
            // bill is built for it.
            if (invoiceprintinfo.InvoiceNo.Contains("#"))
            {
                // The check runs only after the item list is built, so items are loaded even for
                // invoices that are rejected here.
                return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Please Confirm Invoice");
            }

            // Both dates use the fixed day/month/year pattern with the invariant culture, so the
            // format does not depend on the server culture.
            string DocDate = invoiceprintinfo.InvoiceDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            // LRDate is the transporter document date and is sent as transDocDate.
            string LRDate = ewayinfo.TransporterDocDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            // State codes are checked before the request is built because int.Parse below throws
            // if a code is not purely numeric. HasNumber only checks that a digit is present.
            if (invoiceprintinfo.InvoiceTypeId == 2)
            {
                // Type 2 does not check the branch state code, because the sender's state code is
                // fixed at 99. Only the two invoice state codes are parsed in that branch.
                if (!RegexHelper.HasNumber(invoiceprintinfo.BillTo_StateCode))
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Bill To State Code is in wrong format");
                }
                if (!RegexHelper.HasNumber(invoiceprintinfo.BillFrom_StateCode))
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "From State Code is in wrong format");
                }
            }
            else
            {
                // Other invoice types parse the branch state code as the sender's state and the
                // bill-to state code as the receiver's.
                if (!RegexHelper.HasNumber(fromcontaddressdetails.StateCode))
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "From State Code is in wrong format");
                }
                if (!RegexHelper.HasNumber(invoiceprintinfo.BillTo_StateCode))
                {
                    return SelectResponse<EwayBillingJsonRequest>.CreateErrorResponse(System.Net.HttpStatusCode.NotFound.ToString(), "Bill To State Code is in wrong format");
                }
            }

            // In both branches the invoice total is the assessable amount plus the three tax
            // values, e.g. 2000 + 180 + 180 + 0 = 2360. A null state code is parsed as "0". For
            // types other than 2 the actual and declared state codes are the same value, and the
            // receiver's place is the GST place of supply. The number, distance and type ids are
            // converted to strings with Convert.ToString.
            EwayBillingJsonRequest ewaybilllist = new EwayBillingJsonRequest();
            // InvoiceTypeId 2 swaps the parties. The sender is unregistered ("URP") with state
            // code 99, and the company's bill-from side becomes the receiver.
            if (invoiceprintinfo.InvoiceTypeId == 2)
                ewaybilllist = new EwayBillingJsonRequest
                {
                    supplyType = ewayinfo.SupplyType,
                    subSupplyType = Convert.ToString(ewayinfo.SubSupplyTypeId),
                    subSupplyDesc = Convert.ToString(ewayinfo.SubSupplyType),
                    docType = Doctype,
                    docNo = invoiceprintinfo.InvoiceNo,
                    docDate = DocDate,

                    fromGstin = "URP",
                    fromAddr1 = invoiceprintinfo.BillTo_AddressLine1,
                    fromAddr2 = invoiceprintinfo.BillTo_AddressLine2,
                    fromPlace = invoiceprintinfo.BillTo_AddressName,
                    fromPincode = ewayinfo.FromPinCode,
                    fromTrdName = invoiceprintinfo.OrganizationName,
                    actFromStateCode = int.Parse(invoiceprintinfo.BillTo_StateCode == null ? "0" : invoiceprintinfo.BillTo_StateCode),
                    fromStateCode = 99,

                    toGstin = invoiceprintinfo.ShipFrom_Gstno,
                    toTrdName = invoiceprintinfo.CompanyName,
                    toAddr1 = invoiceprintinfo.BillFrom_AddressLine1,
                    toAddr2 = invoiceprintinfo.BillFrom_AddressLine2,
                    toPlace = invoiceprintinfo.InvoiceTypeId == 2 ? invoiceprintinfo.BillFrom_AddressName : gstinfo.PlaceOfSupply,
                    toPincode = ewayinfo.ToPinCode,
                    actToStateCode = int.Parse(invoiceprintinfo.BillFrom_StateCode == null ? "0" : invoiceprintinfo.BillFrom_StateCode),
                    toStateCode = int.Parse(invoiceprintinfo.BillFrom_StateCode == null ? "0" : invoiceprintinfo.BillFrom_StateCode),

                    totalValue = invoiceprintinfo.AssessableAmount,
                    cgstValue = cgstValue,
                    sgstValue = sgstValue,
                    igstValue = igstValue,
                    cessValue = 0,
                    totInvValue = invoiceprintinfo.AssessableAmount + cgstValue + sgstValue + igstValue,
                    transporterId = TransporterGstNo,
                    transporterName = ewayinfo.TransporterName,
                    transDocNo = ewayinfo.TransporterDocNo,
                    transMode = Convert.ToString(ewayinfo.TransMode),
                    transDistance = Convert.ToString(ewayinfo.ApproxDistance),
                    transDocDate = LRDate,
                    vehicleNo = VehicleNo,
                    vehicleType = ewayinfo.VehicleType,
                    transactionType = Convert.ToString(ewayinfo.TransactionTypeId),
                    dispatchFromGSTIN = "URP",
                    dispatchFromTradeName = invoiceprintinfo.OrganizationName,
                    shipToGSTIN = invoiceprintinfo.ShipFrom_Gstno,
                    shipToTradeName = invoiceprintinfo.CompanyName,
                    itemList = Itemlist
                };
            else
                ewaybilllist = new EwayBillingJsonRequest
                {
                    supplyType = ewayinfo.SupplyType,
                    subSupplyType = Convert.ToString(ewayinfo.SubSupplyTypeId),
                    subSupplyDesc = Convert.ToString(ewayinfo.SubSupplyType),
                    docType = Doctype,
                    docNo = invoiceprintinfo.InvoiceNo,
                    docDate = DocDate,

                    fromGstin = fromcontaddressdetails.GSTNO,
                    fromAddr1 = fromcontaddressdetails.Addressline1,
                    fromAddr2 = fromcontaddressdetails.Addressline2,
                    fromPlace = fromcontaddressdetails.AddressName, //Branch Name            
                    fromPincode = ewayinfo.FromPinCode,
                    fromTrdName = invoiceprintinfo.CompanyName,
                    actFromStateCode = int.Parse(fromcontaddressdetails.StateCode == null ? "0" : fromcontaddressdetails.StateCode),
                    fromStateCode = int.Parse(fromcontaddressdetails.StateCode == null ? "0" : fromcontaddressdetails.StateCode),

                    toGstin = invoiceprintinfo.ShipTo_Gstno,
                    toTrdName = invoiceprintinfo.OrganizationName,
                    toAddr1 = invoiceprintinfo.BillTo_AddressLine1,
                    toAddr2 = invoiceprintinfo.BillTo_AddressLine2,

                    toPlace = gstinfo.PlaceOfSupply,
                    toPincode = ewayinfo.ToPinCode,
                    actToStateCode = int.Parse(invoiceprintinfo.BillTo_StateCode == null ? "0" : invoiceprintinfo.BillTo_StateCode),
                    toStateCode = int.Parse(invoiceprintinfo.BillTo_StateCode == null ? "0" : invoiceprintinfo.BillTo_StateCode),

                    totalValue = invoiceprintinfo.AssessableAmount,
                    cgstValue = cgstValue,
                    sgstValue = sgstValue,
                    igstValue = igstValue,
                    cessValue = 0,
                    totInvValue = invoiceprintinfo.AssessableAmount + cgstValue + sgstValue + igstValue,
                    transporterId = TransporterGstNo,
                    transporterName = ewayinfo.TransporterName,
                    transDocNo = ewayinfo.TransporterDocNo,
                    transMode = Convert.ToString(ewayinfo.TransMode),
                    transDistance = Convert.ToString(ewayinfo.ApproxDistance),
                    transDocDate = LRDate,
                    vehicleNo = VehicleNo,
                    vehicleType = ewayinfo.VehicleType,
                    transactionType = Convert.ToString(ewayinfo.TransactionTypeId),
                    dispatchFromGSTIN = invoiceprintinfo.ShipFrom_Gstno,
                    dispatchFromTradeName = invoiceprintinfo.CompanyName,
                    shipToGSTIN = invoiceprintinfo.ShipTo_Gstno,
                    shipToTradeName = invoiceprintinfo.OrganizationName,
                    itemList = Itemlist
                };

            // On success the request object is returned with the message "success" and no count
            // argument.
            return SelectResponse<EwayBillingJsonRequest>.CreateSuccessResponse("success", ewaybilllist);
        }


        /// <summary>
        /// Returns the status-1 e-way bill linked to the given invoice id, if one exists.
        /// </summary>
        [SelectMethodAttribute(ApiName = "getewaybill", PackageName = "galmelio", AppName = "transact", ModuleName = "ewaybill", MethodName = "getewaybillbyinvoiceid", ParamName1 = "ewaybillinvoiceid", Description = "getewaybill", UniqueName = "galmelio_transact_ewaybill_getewaybillbyinvoiceid")]
        public async Task<SelectResponse<EwayBillInfo>> GetEwayBillByInvoiceIdAsync(SelectRequest selectRequest, long Invoiceid)
        {

            // The invoice id and status-1 conditions are ANDed onto the caller's filter and
            // written back. They remain on selectRequest for any later call that uses it.
            Exp exp = selectRequest.Filter();
            #region Enhance_Filter
            exp &= Exp.Eq(EwayBillInfo.Property.InvoiceId.ToString(), Invoiceid);
            exp &= Exp.Eq(EwayBillInfo.Property.EwaybillStatusId.ToString(), 1);
            selectRequest.Filter(exp);
            #endregion

            return await base.GetSingleAsync<EwayBillInfo>(selectRequest);
        }

    }
}
