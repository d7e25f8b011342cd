/*
 * Adds reporting, printing and cost-of-goods operations to the invoice manager, most of them by
 * building a filter expression, setting it on the request and reading invoices through
 * GetListAsync. The line-of-business summary runs a stored procedure first and then reads the
 * breakup table once per line of business. Bulk printing starts a worker without awaiting it; the
 * worker joins the HTML of every matching invoice into one PDF and always ends by sending the user
 * a reminder, pointing to the file or carrying the error text. The two COG operations select
 * invoices and pass each one to SaveCOGAsync: one does it in a queued task, the other inline for a
 * given list of invoice numbers.
 */
using Unibase.Data.Sql;
using Galmelio.CRM.Companies.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.DataSources.Attributes;
using System.Text;
using System.Text.Json;
using System.Dynamic;
using Unibase.Platform.Automation.Enums;
using Unibase.Core.Helpers.Files.Infos;
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Invoices.Infos;
using Unibase.Core.Helpers;
using System.Data;
using Unibase.Data;
namespace Galmelio.Transact.Invoices.Managers;

internal partial class InvoiceManager : BaseManager, IInvoiceManager
{
     #region Grid		

    [SelectMethod(
        ApiName = "Lob Outstanding Summary",
        AppName = "transact",
        Description = "LobOutstandingSummary",
        ModuleName = "invoices",
        MethodName = "loboutstandingsummary",
        PackageName = "galmelio",
          UniqueName = "galmelio_transact_invoice_LobOutstandingSummary"
    )]
    public async Task<SelectResponse<object>> LobOutstandingSummaryAsync(SelectRequest srequest)

    {
        // Collects one serialized JSON string per line of business, in the order GetLobsAsync
        // returned them.
        List<string> tables = new List<string>();       
        try
        {
            var request = ActionRequest.FromRequest(srequest);
            ILobManager lobManager = Unibase.Dependency.DependencyConfig.Resolve<ILobManager>();
            var lobsinfo = await lobManager.GetLobsAsync(srequest);
              // With a null result or no lines of business, the procedure is skipped and a success
              // response with an empty list is returned.
              if(lobsinfo != null && lobsinfo.Result.Count > 0)
            {
              // Runs once before any reading, so every per-LOB query below sees the table this
              // procedure has just filled.
              var proc_result = await _repository.ExecuteProcedureAsync(request, "sp_update_lobbreakup");
			if (proc_result.Status == ResponseStatus.Error)
				return SelectResponse<object>.CreateErrorResponse("1", proc_result.Message);
            foreach (var lob in lobsinfo.Result)
            {
                // Each pass starts again from the request's own filter, so the lobid condition
                // from one pass never builds up into the next.
                Unibase.Data.Expressions.Exp exp = srequest.Filter();
                exp &= Unibase.Data.Expressions.Exp.Eq("lobid",lob.LobId);      
                List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                parameters.Add(new Unibase.Data.Parameter("lobid", lob.LobId));
                var sql = new Select("galmeliotransact_lobbreakup").Where(exp).ToString();
                var Loboutstandingjsondata = await _dbContext.GetJsonAsync(GetConnectionAsync(srequest), sql, Unibase.Data.Enums.InstructionType.Text, parameters);
                // The JSON from each query is serialized again, so the caller receives a list of
                // strings rather than objects.
                tables.Add(JsonSerializer.Serialize(Loboutstandingjsondata));         
            }
            }
            return SelectResponse<object>.CreateSuccessResponse("Success", tables);
        }
        catch (Exception ex)
        {
            // Any exception yields an error response carrying its message.
            return SelectResponse<object>.CreateErrorResponse("1", ex.Message);
        }
    }
	#endregion Actions	

    #region Invoice Print Pdf

    public async Task<SelectResponse<List<InvoicePrint>>> GeteInvoiceDataByIRNAsync(SelectRequest srequest,string Irn)
    {
        // When an IRN is given, the result is narrowed to that IRN; otherwise invoices are picked
        // that have an IRN but lack QR code data.
        Unibase.Data.Expressions.Exp exp = srequest.Filter();
        if (!string.IsNullOrEmpty(Irn))
            exp &= Unibase.Data.Expressions.Exp.Eq(InvoicePrint.Property.IRN.ToString(), Irn);
        else
        {
            // Both OR groups start from the request's existing filter and are then widened with
            // the empty-or-null checks on the QR code fields.
            Unibase.Data.Expressions.Exp filter1 = srequest.Filter();
            Unibase.Data.Expressions.Exp filter2= srequest.Filter();

            filter1 |= Unibase.Data.Expressions.Exp.Eq(InvoicePrint.Property.Qrcodeage.ToString(), "");
            filter1 |= Unibase.Data.Expressions.Exp.Null(InvoicePrint.Property.Qrcodeage.ToString());

            filter2 |= Unibase.Data.Expressions.Exp.Eq(InvoicePrint.Property.Qrcodeirn.ToString(), "");
            filter2 |= Unibase.Data.Expressions.Exp.Null(InvoicePrint.Property.Qrcodeirn.ToString());

            // Both the IRN and the e-invoice status must be non-empty strings, and the QR code age
            // and the QR code IRN must each be empty or null.
            exp &= !Unibase.Data.Expressions.Exp.Eq(InvoicePrint.Property.IRN.ToString(), "");
            exp &= !Unibase.Data.Expressions.Exp.Eq(InvoicePrint.Property.EinvoiceStatus.ToString(), "");
            exp &= filter1;
            exp &= filter2;
        }
        srequest.Filter(exp);
        return await GetListAsync<InvoicePrint>(srequest);
    }

	#endregion Invoice Print Pdf

    #region Bulk Invoice Print
    [SelectMethod(
        UniqueName = "galmelio_transact_invoice_BulkInvoicePrint",
        ApiName = "get   Bulk Invoice Print",
        AppName = "transact",
        Description = "get  Bulk Invoice Print",
        ModuleName = "invoices",
        MethodName = "getbulkinvoiceprint",
        PackageName = "galmelio",
        ParamName1 = "organizationid",
        ParamName2 = "salespersonid",
        ParamName3 = "fromdate",
        ParamName4 = "todate",
        ParamName5 = "invoicetype"
    )]
    public async Task<SelectResponse> BulkInvoicePrintAsync(SelectRequest srequest, long OrganizationId, long SalesPersonId, DateTime FromDate, DateTime ToDate, int InvoiceType)
    {
        await DoNothingAsync();
        // The returned task is not awaited, so the caller gets the notice below at once while the
        // PDF is built in the background; any result or exception from that task is not seen here.
        var result = Bulk_InvoicePrintAsync(srequest, OrganizationId, SalesPersonId, FromDate, ToDate, InvoiceType);
        SelectResponse i = new SelectResponse{Message="You will receive a notification once your report is ready to download!"};
        return i;    
    }

    public async Task<SelectResponse> Bulk_InvoicePrintAsync(SelectRequest srequest, long OrganizationId, long SalesPersonId, DateTime FromDate, DateTime ToDate, int InvoiceType)
    {
          // Stays null unless a PDF is made and found on disk; the finally block uses that to send
          // a fallback reminder.
          Unibase.Platform.Reminders.Requests.Reminder remobj = null;
          List<string> errorMessages = new List<string>();
          Unibase.Platform.Reminders.Managers.IReminderManager reminderyManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
          ActionRequest request = ActionRequest.FromRequest(srequest);
          string filePath = string.Empty;
          try
          {
            Unibase.Data.Expressions.Exp exp = srequest.Filter();
            string templateText = "";
            Unibase.Core.Helpers.IFileHelper _fileHelper = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Core.Helpers.IFileHelper>();

            // An organization or salesperson id of zero means no filter on that field; the date
            // range and invoice type are always applied.
            if (OrganizationId != 0)
                exp &= Unibase.Data.Expressions.Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.OrganizationId.ToString(), OrganizationId);

            if (SalesPersonId != 0)
                exp &= Unibase.Data.Expressions.Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.SalesPersonId.ToString(), SalesPersonId);

                exp &= Unibase.Data.Expressions.Exp.Between(Galmelio.Transact.Invoices.Infos.Invoice.Property.InvoiceDate.ToString(), FromDate, ToDate);
            exp &= Unibase.Data.Expressions.Exp.Eq(Galmelio.Transact.Invoices.Infos.Invoice.Property.InvoiceTypeId.ToString(), InvoiceType);

            srequest.Filter(exp);
            Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
            // Sorting by invoice date orders the PDF pages by date, earliest first.
            sl.Add(new Unibase.Data.Sorting.Sort(Galmelio.Transact.Invoices.Infos.Invoice.Property.InvoiceDate.ToString(), Unibase.Data.Enums.SortOrder.Asce));
            srequest.SortBy(sl);
            var invoicelist = await GetListAsync<Invoice>(srequest);
            if (invoicelist.Result.Count > 0)
            {
             for (var i = 0; i < invoicelist.Result.Count; i++)
             {
              // Each invoice's HTML is followed by a page-break paragraph, the last one included,
              // so every invoice starts on a new page.
              string pagebreak = "<p style='page-break-after: always'></p>";
              // Blocks until the HTML for this invoice is ready; invoices whose template renders
              // to an empty string are left out.
              var invoicetemplateText = GetVatInvoiceHtmlAsync(srequest, invoicelist.Result[i].InvoiceId, invoicelist.Result[i].TemplateId).Result;
             if (!string.IsNullOrEmpty(invoicetemplateText))
                templateText += invoicetemplateText + pagebreak;
             }

                // The working path is a temp location for the tenant; the PDF file name is
                // appended only when at least one invoice produced HTML.
                filePath = _fileHelper.CreateTempPath(srequest.Identity.TenantId);
                if (!string.IsNullOrEmpty(templateText))
                {
                    filePath += "invoice_builkprint.pdf";
                }
                    
                if(! await _fileHelper.IsDirectoryExistAsync(filePath))
                    await _fileHelper.CreateDirectoryAsync(filePath);
                // Bare and empty-styled br tags are rewritten as self-closing br/ before
                // URL-decoding and PDF conversion.
                var htmlTxt = templateText.Replace("<br style=\"\">", "<br/>").Replace("<br>", "<br/>");
                htmlTxt = System.Web.HttpUtility.UrlDecode(htmlTxt);
                await PdfHelper.CreateFromFileAsync(filePath, htmlTxt);
                string strUrl = filePath;
                Unibase.Core.Helpers.Files.Infos.File fileinfo = await _fileHelper.GetFileInfoAsync(strUrl);
                // From here on, filePath holds the full name the file helper reports, which
                // becomes the reminder link and the returned result.
                filePath = fileinfo.FullName;
                // The success reminder is built only if the PDF exists on disk. Otherwise the
                // error response below is returned, and the finally block still runs and sends the
                // fallback reminder with an empty message.
                if (await _fileHelper.IsFileExistsAsync(filePath))
                    remobj = new Unibase.Platform.Reminders.Requests.Reminder()
                    {
                        Subject = "Bulk Invoice Print",
                        Message = "Click here to download report",
                        ReminderUrl = filePath,
                        ToUserId = srequest.Identity.UserId,
                        FromUserId = srequest.Identity.UserId,
                        ReminderTypeId = 6,
                        ReminderDate = DateTime.UtcNow,
                        UrlType = Unibase.Platform.Reminders.Managers.NotificationType.Blob.ToString()
                    };
                else
                {
                    return SelectResponse.CreateErrorResponse("1", "File does not exists to download");
                }
            }
            else
            {
                // With no matching invoices, no PDF is made and this text becomes the fallback
                // reminder's message.
                errorMessages.Add("No data Found !");
            }
          }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; their message goes into the fallback reminder
                // instead.
                errorMessages.Add(ex.Message);
            }
            finally
            {
                // The fallback is used for the no-data, exception and missing-file cases; its
                // message joins all collected errors with commas.
                if (remobj == null)
                    remobj = new Unibase.Platform.Reminders.Requests.Reminder()
                    {
                        Subject = "No Data Found..!",
                        Message = string.Join(", ", errorMessages),
                        ReminderUrl = filePath,
                        ToUserId = srequest.Identity.UserId,
                        FromUserId = srequest.Identity.UserId,
                        ReminderDate = DateTime.UtcNow,
                        ReminderTypeId = 6,
                    
                    };
                // Sent from the finally block, so the user gets exactly one reminder, whether the
                // run succeeded or failed.
                await reminderyManager.SendReminderAsync(request, remobj);
            }
            // Returns the PDF's full name on success; after no data or an exception it returns the
            // temp path, or an empty string if the error came before that path was built.
            return new SelectResponse{Result=filePath};
        }
        #endregion

    #region Refresh COG


    [ActionMethod(UniqueName = "galmelio_transact_invoices_ResaveCOG", ApiName = "ResaveCOG",
        AppName = "transact",Description = "ResaveCOG", MethodName = "ResaveCOG", ModuleName = "invoice", PackageName = "galmelio", ParamName1 = "FromDate",
        ParamName2 = "ToDate", ParamName3 = "InvoiceTypeId")]
    public async Task<ActionResponse<Invoice>> ResaveCOG(ActionRequest request, DateTime FromDate, DateTime ToDate,int InvoiceTypeId)
    {
        SelectRequest srequest = SelectRequest.FromRequest(request);

        var invoice = new List<int>();
        // A type id of zero selects two types, 1 and 3, at once; any other value selects only that
        // type.
        if (InvoiceTypeId != 0)
        {
            invoice.Add(InvoiceTypeId);
        }
        else
        {
            invoice.Add(1);
            invoice.Add(3);
        }
    

        var status = new List<int>();
        status.Add(2);
        status.Add(1);
        status.Add(6);

        Unibase.Data.Expressions.Exp exp = Unibase.Data.Expressions.Exp.In(Invoice.Property.InvoiceTypeId.ToString(), invoice);
        // Invoices whose status id is 2, 1 or 6 are excluded.
        exp &= !Unibase.Data.Expressions.Exp.In(Invoice.Property.InvoiceStatusId.ToString(), status);
        exp &= Unibase.Data.Expressions.Exp.Between(Invoice.Property.InvoiceDate.ToString(), FromDate, ToDate);
        srequest.Filter(exp);
        Unibase.Data.Sorting.SortList sl = new Unibase.Data.Sorting.SortList();
        // Sorting by date, then by id, fixes the order in which RefreshCOG later saves COG, so
        // invoices on the same date are always saved in the same order.
        sl.Add(new Unibase.Data.Sorting.Sort("InvoiceDate", Unibase.Data.Enums.SortOrder.Asce));
        sl.Add(new Unibase.Data.Sorting.Sort("InvoiceId", Unibase.Data.Enums.SortOrder.Asce));
        srequest.SortBy(sl);

        var invoceinfos = await GetInvoicesAsync(srequest);
        var Appuniquename = "";
        if (invoceinfos.Result.Count > 0)
        {
            // The app is chosen from the first invoice only. For example, with type id 0, if the
            // earliest invoice is type 3, the SalesReturn app is used for the whole batch even if
            // it also holds type 1 invoices; unlisted types fall back to the SalesInvoice app.
            switch (invoceinfos.Result[0].InvoiceTypeId)
            {
                case 1:
                    Appuniquename = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
                case 2:
                    Appuniquename = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                    break;
                case 3:
                    Appuniquename = "Galmelio_Extension_Transact_SalesReturn_App_SalesReturn";
                    break;
                case 4:
                    Appuniquename = "Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn";
                    break;
                case 7:
                    Appuniquename = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";
                    break;
                case 6:
                    Appuniquename = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                    break;
                default:
                    Appuniquename = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
            }
            IAppManager appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            SelectResponse<InstalledApp> InstalledAppInfo = await appManager.GetInstalledAppAsync(srequest, Appuniquename);

            Unibase.Platform.Reminders.Managers.IReminderManager _reminderManager = Unibase.Dependency.DependencyConfig.Resolve<Unibase.Platform.Reminders.Managers.IReminderManager>();
            // The deferred work gets a fresh request that carries only the caller's identity.
            ActionRequest newactionRequest = new ActionRequest { Identity = request.Identity };

            // COG saving runs through the reminder manager's task runner under the installed app's
            // id, not inline in this call.
            await _reminderManager.RunUnibaseTaskAsync(request, "Refresh COG ", () => RefreshCOG(newactionRequest,invoceinfos.Result), true, InstalledAppInfo.Result.InstalledAppId);


        }
        // The same success text is returned whether or not any invoices matched, and before the
        // queued task has finished.
        return ActionResponse<Invoice>.CreateSuccessResponse("COG Saved Successfully");
    }

    public async Task<ActionResponse<Invoice>> RefreshCOG(ActionRequest request, List<Galmelio.Transact.Invoices.Infos.Invoice>? InvoiceList)
    {
        // The result of each save is not checked, so a failure on one invoice doesn't stop the
        // ones after it.
        foreach (var invoice in InvoiceList)
        {
            var req = new SelectResponse<Invoice> { Result = invoice };
            // An empty item list is passed with each invoice, and each is saved in the order of
            // the list it was given.
            var res = await SaveCOGAsync(request, invoice.ToRequest(req), new List<InvoiceItem>());
        }

        return ActionResponse<Invoice>.CreateSuccessResponse("COG Saved Successfully");
    }

    public async Task<SelectResponse<List<Invoice>>> GetInvoicesAsync(SelectRequest srequest)
    {
        SelectResponse<List<Invoice>> infoList = await GetListAsync<Invoice>(srequest);
        return infoList;
    }
    #endregion



#region UpdateCOGs


    [ActionMethod(UniqueName = "galmelio_transact_invoices_UpdateCOG", ApiName = "UpdateCOG",
        AppName = "transact", Description = "UpdateCOG", MethodName = "UpdateCOG", ModuleName = "invoice", PackageName = "galmelio")]
    public async Task<ActionResponse<Invoice>> UpdateCOGsForInvoice(ActionRequest request, ExpandoObject InvoiceObj)
    {

        IDictionary<string, object> dict = InvoiceObj;
        // The body must have an InvoiceList key whose value is a JSON array of strings; a missing
        // key or any other shape throws here.
        JsonElement invoiceListElement = (JsonElement)dict["InvoiceList"];
        List<string> invoiceList = invoiceListElement.EnumerateArray().Select(x => x.GetString()).ToList();


        SelectRequest srequest = SelectRequest.FromRequest(request);
        if ((invoiceList != null) & (invoiceList!.Count > 0))
        {
            foreach (var item in invoiceList)
            {
                // Invoices are looked up by number one at a time, and numbers that match nothing
                // are skipped without error.
                var invoceinfo = await GetInvoiceByInvoiceNoAsync(srequest, item);
                if (invoceinfo.Result != null)
                {
                    var req = new SelectResponse<Invoice> { Result = invoceinfo.Result };
                    var res = await SaveCOGAsync(request, invoceinfo.Result.ToRequest(req), new List<InvoiceItem>());
                    // The first failed save stops the loop and returns code 407 with the message
                    // prefixed by "item_". Invoices saved before it stay saved, and later numbers
                    // are not processed.
                    if (res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<Invoice>.CreateErrorResponse("407", "item_" + res.Message);
                    }
                }
            }
        }
        return ActionResponse<Invoice>.CreateSuccessResponse("COG Updated Successfully");
    }
    #endregion
    #region  GetActiveInvoices  
    [SelectMethod(UniqueName = "galmelio_transact_invoices_getactiveinvoices", ApiName = "GetActiveInvoices",
        AppName = "transact", Description = "get active invoices", MethodName = "getactiveinvoices", ModuleName = "invoice", PackageName = "galmelio")
        ]

    public async Task<SelectResponse<List<Invoice>>> GetActiveInvoices(SelectRequest request, long organizatonid, long lobid)
    {
        SelectRequest srequest = SelectRequest.FromRequest(request);
        // Unlike the other methods here, this filter does not start from the request's own filter;
        // it matches the given organization and LOB, type 1 and status 2.
        Unibase.Data.Expressions.Exp exp = Unibase.Data.Expressions.Exp.Eq(Invoice.Property.OrganizationId.ToString(), organizatonid);
        exp &= Unibase.Data.Expressions.Exp.Eq(Invoice.Property.LobId.ToString(), lobid);
        exp &= Unibase.Data.Expressions.Exp.Eq(Invoice.Property.InvoiceTypeId.ToString(), 1);
        exp &= Unibase.Data.Expressions.Exp.Eq(Invoice.Property.InvoiceStatusId.ToString(), 2);

        // The filter is set on the incoming request, which is also the one passed to GetListAsync.
        request.Filter(exp);

        return await GetListAsync<Invoice>(request);
    }
    #endregion
}
