/*
 * Works out a customer's TCS position for an invoice: whether TCS is enabled, the running sales
 * turnover, the tax rate, the tax code and the ledger account. It also deletes invoice items,
 * saves the TCS declaration for each partition and reads a tenant name. GetCustomerTurnoverAsync
 * gathers the contact's PAN, the TCS contact record and the partition declaration. It gets
 * turnover from GetCustomerTotalSalesAmountAsync, which sums rows returned by GetTCSTurnOverAsync,
 * and then looks up the matching TCS tax. Every lookup here narrows results by setting the filter
 * on the SelectRequest it receives, so the same request object carries a new filter into each call
 * in sequence.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Invoices.Entities;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Taxes.Managers;
using Unibase.Dependency;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Common.Infos;
using Unibase.Platform.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Platform.DataSources.Attributes;
using EO = Unibase.Platform.Data.EntityOptions;
using System.Globalization;

namespace Galmelio.Transact.Invoices.Managers
{
    partial class InvoiceManager
    {
        [SelectMethod(ModuleName = "invoices", AppName = "transact", PackageName = "galmelio", ParamName1 = "organizationid", ParamName2 = "excludeinvoiceid", ParamName3 = "invoicedate", ParamName4 = "applytype", UniqueName = "galmelio_transact_invoices_getcustomerturnover", MethodName = "getcustomerturnover", Description = "getcustomerturnover", ApiName = "getcustomerturnover")]
        public async Task<SelectResponse<TCSContact>> GetCustomerTurnoverAsync(SelectRequest srequest, long OrganizationId, long ExcludeInvoiceId, string invoicedate, string applytype)
        {
            var tmanager = DependencyConfig.Resolve<ITaxManager>();
            var cmanager = DependencyConfig.Resolve<IContactDetailManager>();
            var companymanager = DependencyConfig.Resolve<ICompanyManager>();
            string dateFormat = "yyyy-MM-dd";
            // ParseExact throws FormatException unless the text is exactly year-month-day with
            // zero-padded parts, so a single-digit month or day is rejected.
            DateTime Invoicedate = DateTime.ParseExact(invoicedate, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            var contactpan = await cmanager.GetContactDetailAsync(srequest, OrganizationId);
            var TcsContact = await GetTCSContactbyContactIdAsync(srequest, srequest.Identity.PartitionId, OrganizationId);
            var TcsDeclaration = await GetTCSDeclarationbyPartitionIdAsync(srequest, srequest.Identity.PartitionId);
            bool PanAvailable = false;
            // PAN availability decides which TCS tax variant is picked later (TCSPANNoAvail). It
            // also tells the client whether the contact has a PAN on file.
            if (contactpan.Result != null && !string.IsNullOrEmpty(contactpan.Result.PanNo))
                PanAvailable = true;
            long CompanyId = 0;
            // Only contacts that have a TCS record are checked against the current branch's
            // company. Without a record, CompanyId stays 0 and turnover is summed across all
            // companies.
            if (TcsContact.Result != null)
            {
                // The branch comes from the caller's "branchid" setting, converted to a long. Its
                // CompanyId is used to look for a link between the TCS contact and that company.
                var currentportalinfo = await companymanager.GetBranchAsync(srequest, Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue));
                var portalgroupsinfo = await GetTCSContactCompanyAsync(srequest, TcsContact.Result.TCSContactId, currentportalinfo.Result.CompanyId);
                // When the contact has no company link for this branch's company, turnover is
                // limited to that company and TCS is switched off for the result. When a link
                // exists, CompanyId stays 0 and turnover covers every company.
                if (portalgroupsinfo.Result == null)
                {
                    CompanyId = currentportalinfo.Result.CompanyId;
                    TcsContact.Result.Enable = false;
                }
            }
            var TurnOver = await GetCustomerTotalSalesAmountAsync(srequest, OrganizationId, ExcludeInvoiceId, CompanyId);
            // When no TCS contact record exists, every contact-derived field falls back to 0 or
            // false. EnableTenantTcs reflects only whether the partition has a declaration.
            TCSContact model = new TCSContact
            {
                ContactId = TcsContact.Result != null ? TcsContact.Result.ContactId : 0,
                TurnOver = TurnOver,
                Enable = TcsContact.Result != null ? TcsContact.Result.Enable : false,
                TCSContactId = TcsContact.Result != null ? TcsContact.Result.TCSContactId : 0,
                AppliedonPurchase = TcsContact.Result != null ? TcsContact.Result.AppliedonPurchase : false,
                AppliedonSales = TcsContact.Result != null ? TcsContact.Result.AppliedonSales : false,
                PanAvailable = PanAvailable,
                EnableTenantTcs = TcsDeclaration.Result == null ? false : true
            };
            // Invoices dated before the declaration date are disabled. An invoice on the
            // declaration date itself keeps the enabled state.
            if (TcsDeclaration.Result != null && Invoicedate < TcsDeclaration.Result.DeclarationDate)
                model.Enable = false;
            // Builds a fresh filter that replaces whatever the earlier lookups left on srequest.
            // It selects tax groups flagged TCSApplicable for the given apply type.
            Exp filter = Exp.Eq(Galmelio.Transact.Taxes.Infos.TaxGroup.Property.TCSApplicable.ToString(), true);
            // Apply types 3 and 6 are folded into 1, and 4 and 7 into 2. For example, "6" becomes
            // "1", so only groups with ApplyTypeId 1 match. A non-numeric applytype makes
            // Convert.ToInt32 throw FormatException.
            if (Convert.ToInt32(applytype) == 3 || Convert.ToInt32(applytype) == 6)
                applytype = "1";
            if (Convert.ToInt32(applytype) == 4 || Convert.ToInt32(applytype) == 7)
                applytype = "2";
            filter &= Exp.Eq(Galmelio.Transact.Taxes.Infos.TaxGroup.Property.ApplyTypeId.ToString(), Convert.ToInt32(applytype));
            srequest.Filter(filter);
            var Taxgrouplist = await tmanager.GetTaxGroupAsync(srequest);
            var TCSTaxinfo = new SelectResponse<List<Galmelio.Transact.Taxes.Infos.Tax>>();
            // With no matching tax group, the model is returned without TaxRate, TCSTaxCodeId or
            // TCSTaxCodeAccountId being set.
            if (Taxgrouplist.Result != null && Taxgrouplist.Result.Count > 0)
            {
                Exp tcstaxcodeexp = Exp.Eq(Galmelio.Transact.Taxes.Infos.Tax.Property.TCSPANNoAvail.ToString(), PanAvailable);
                // Formatting and re-parsing drops any time-of-day, giving midnight of the invoice
                // date for the range checks below.
                DateTime invdate = DateTime.ParseExact(Invoicedate.ToString(dateFormat), dateFormat, CultureInfo.InvariantCulture);
                // A tax qualifies when its FromDate–ToDate range contains the invoice date, with
                // both ends inclusive, and its PAN flag matches the contact's. This filter again
                // replaces the tax-group filter on srequest.
                tcstaxcodeexp &= Exp.Le(Galmelio.Transact.Taxes.Infos.Tax.Property.FromDate.ToString(), invdate);
                tcstaxcodeexp &= Exp.Ge(Galmelio.Transact.Taxes.Infos.Tax.Property.ToDate.ToString(), invdate);
                srequest.Filter(tcstaxcodeexp);
                // Only the first tax group returned is searched, and only the first qualifying tax
                // in it is used.
                TCSTaxinfo = await tmanager.GetTaxesAsync(srequest, Taxgrouplist.Result[0].TaxGroupId);
                if (TCSTaxinfo.Result != null && TCSTaxinfo.Result.Count > 0)
                {
                    model.TaxRate = TCSTaxinfo.Result[0].Rate;
                    model.TCSTaxCodeId = TCSTaxinfo.Result[0].TaxCodeId;
                    // The tax's own ledger is the default account. A branch-specific ledger
                    // overrides it only when the tax is marked branch-wise and a ledger exists for
                    // the current branch.
                    long TaxCodeAccountId = TCSTaxinfo.Result[0].LedgerId;
                    if (TCSTaxinfo.Result[0].IsBranchWiseLedger)
                    {
                        var ledgerinfo = await tmanager.GetBranchWiseLedgerAsync(srequest, TCSTaxinfo.Result[0].TaxId, Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue));
                        if (ledgerinfo.Result != null)
                        {
                            TaxCodeAccountId = ledgerinfo.Result.LedgerId;
                        }
                    }
                    model.TCSTaxCodeAccountId = TaxCodeAccountId;
                }
            }
            return new SelectResponse<TCSContact>
            {
                Result = model
            };
        }
        /// <summary>
        /// Sums the value of qualifying sales invoices in the caller's partition period for one
        /// customer, returning 0 when none match. Customers are matched by PAN when one is on file,
        /// otherwise by organization.
        /// </summary>
        public async Task<decimal> GetCustomerTotalSalesAmountAsync(SelectRequest srequest, long OrganizationId, long ExcludeInvoiceId, long CompanyId)
        {
            var cmanager = DependencyConfig.Resolve<IContactDetailManager>();
            var contactdetail = await cmanager.GetContactDetailAsync(srequest, OrganizationId);
            string PanNo = "";
            if (contactdetail.Result != null)
                PanNo = contactdetail.Result.PanNo;
            // The partition period bounds are stripped of their time parts, and Between includes
            // both ends. An invoice on the last day of the partition therefore counts.
            DateTime fromdate = DateTime.ParseExact(srequest.Identity.PartitionFromDate.ToString("yyyy-MM-dd"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime todate = DateTime.ParseExact(srequest.Identity.PartitionToDate.ToString("yyyy-MM-dd"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Only invoices whose RefStatusId is 4, 3 or 5 count toward turnover.
            int[] invoicestatus = { 4, 3, 5 };
            var TotalAmount = 0.0M;
            Exp exp = Exp.In("RefStatusId", invoicestatus);
            exp &= Exp.Between("InvoiceDate", fromdate, todate);
            // Matching on PAN gathers invoices of every organization that shares this PAN. The
            // organization id is used only when there is no PAN.
            if (!string.IsNullOrEmpty(PanNo))
                exp &= Exp.Eq("PanNo", PanNo);
            else
                exp &= Exp.Eq("OrganizationId", OrganizationId);
            // Zero means no exclusion. Otherwise the invoice being edited is left out so its own
            // amount is not counted twice.
            if (ExcludeInvoiceId != 0)
                exp &= !Exp.Eq("InvoiceId", ExcludeInvoiceId);
            // A CompanyId of 0 leaves the company unrestricted.
            if (CompanyId != 0)
                exp &= Exp.Eq("CompanyId", CompanyId);
            exp &= Exp.Eq("invoiceTypeId", 1);
            // Setting this filter replaces any filter already on srequest before the turnover list
            // is read.
            srequest.Filter(exp);
            var tcsturnoverlist = await GetTCSTurnOverAsync(srequest);
            // Each row adds RowTotal plus TaxAmount minus DiscountAmount. For example, rows of
            // 1000+180−50 and 500+90−0 give 1130 + 590 = 1720.
            if (tcsturnoverlist.Result.Count > 0)
                TotalAmount = tcsturnoverlist.Result.Select(x => x.RowTotal + x.TaxAmount - x.DiscountAmount).Sum();
            return TotalAmount;
        }

        /// <summary>
        /// Returns TCSTurnOver rows using only the filter already set on the request.
        /// </summary>
        public async Task<SelectResponse<List<TCSTurnOver>>> GetTCSTurnOverAsync(SelectRequest srequest)
        {
            return await GetListAsync<TCSTurnOver>(srequest);
        }

        /// <summary>
        /// Adds the partition and contact conditions to any filter already on the request, then
        /// returns one TCSContact. The result is null when none matches.
        /// </summary>
        public async Task<SelectResponse<TCSContact>> GetTCSContactbyContactIdAsync(SelectRequest request, long PartitionId, long ContactId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(TCSContact.Property.PartitionId.ToString(), PartitionId);
            exp &= Exp.Eq(TCSContact.Property.ContactId.ToString(), ContactId);
            request.Filter(exp);
            return await GetSingleAsync<TCSContact>(request);
        }
        /// <summary>
        /// Replaces any existing filter with the TCSContactId condition alone before fetching the
        /// single record.
        /// </summary>
        public async Task<SelectResponse<TCSContact>> GetTCSContactAsync(SelectRequest request, long TCSContactId)
        {
            var exp = request.Filter();
            exp = Exp.Eq(TCSContact.Property.TCSContactId.ToString(), TCSContactId);
            request.Filter(exp);
            return await GetSingleAsync<TCSContact>(request);
        }
        /// <summary>
        /// Looks up the link between a TCS contact and a company. Despite its name, ContactId is
        /// compared against TCSContactId. The conditions are added to any filter already on the
        /// request.
        /// </summary>
        public async Task<SelectResponse<TCSContactCompany>> GetTCSContactCompanyAsync(SelectRequest request, long ContactId, long CompanyId)
        {
            var exp = request.Filter();
            exp &= Exp.Eq(TCSContactCompany.Property.CompanyId.ToString(), CompanyId);
            exp &= Exp.Eq(TCSContactCompany.Property.TCSContactId.ToString(), ContactId);
            request.Filter(exp);
            return await GetSingleAsync<TCSContactCompany>(request);
        }

        /// <summary>
        /// Deletes an invoice item and the journal item stored under the same id, then refreshes
        /// the invoiced quantity on the invoice's order. When the item is not found, nothing is
        /// changed and success is still returned.
        /// </summary>
        public async Task<ActionResponse<InvoiceItem>> DeleteInvoiceItemAsync(ActionRequest aRequest, Galmelio.Transact.Invoices.Requests.InvoiceItem obj)
        {
            var ordermanager = DependencyConfig.Resolve<IOrderManager>();
            SelectRequest sRequest = SelectRequest.FromRequest(aRequest);
            var InvItem = await GetInvoiceItemAsync(sRequest, obj.InvoiceItemId);
            if (InvItem.Result != null)
            {
                // The parent invoice is read before the item is deleted, so its OrderId is still
                // available after the deletions.
                var Invc = await GetInvoiceAsync(sRequest, InvItem.Result.InvoiceId);
                if (obj.InvoiceItemId != 0)
                {
                    // The invoice item is deleted first. Any failure returns an error immediately,
                    // and the later steps are skipped.
                    var res = await _repository.DeleteAsync<InvoiceItemEntity>(aRequest, obj.InvoiceItemId);
                    if (res.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<InvoiceItem>.CreateErrorResponse("1", "Invoice Item deletion Failed.");
                    }
                    // The journal item is deleted using the invoice item's id as its key.
                    var resul = await _repository.DeleteAsync<JournalItemEntity>(aRequest, obj.InvoiceItemId);
                    if (resul.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<InvoiceItem>.CreateErrorResponse("1", "Invoice Item deletion Failed.");
                    }
                }
                // Items on invoices with no order (OrderId 0) skip the quantity refresh. Otherwise
                // the refresh runs only after both deletions have succeeded.
                if (Invc.Result.OrderId != 0)
                {
                    var result = await ordermanager.UpdateInvoicedQtyAsync(aRequest, Invc.Result.OrderId);
                    if (result.Status == ResponseStatus.Error)
                    {
                        return ActionResponse<InvoiceItem>.CreateErrorResponse("1", "Invoiced Quantity Refresh is Failed.");
                    }
                }
            }
            return ActionResponse<InvoiceItem>.CreateSuccessResponse("Invoice item removed successfully.");
        }


        /// <summary>
        /// Replaces any filter on the request with the partition condition alone, and returns that
        /// partition's single declaration or null.
        /// </summary>
        [SelectMethod(AppName = "transact", PackageName = "galmelio", ParamName1 = "partitionid", ModuleName = "invoices", UniqueName = "galmelio_transact_invoices_gettcsdeclarationbypartitionid", MethodName = "gettcsdeclarationbypartitionid", Description = "GetTCSDeclarationbyPartitionId", ApiName = "gettcsdeclarationbypartitionid")]
        public async Task<SelectResponse<TcsDeclaration>> GetTCSDeclarationbyPartitionIdAsync(SelectRequest request, long partitionId)
        {
            var exp = request.Filter();
            exp = Exp.Eq(TcsDeclaration.Property.PartitionId.ToString(), partitionId);
            request.Filter(exp);
            return await GetSingleAsync<TcsDeclaration>(request);
        }

        /// <summary>
        /// Saves the TCS declaration for a partition inside a transaction, updating the existing
        /// row when one is found and inserting a new one otherwise. This keeps the lookup in
        /// GetTCSDeclarationbyPartitionIdAsync to one row per partition.
        /// </summary>
        [ActionMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "invoices", UniqueName = "galmelio_transact_invoices_savetcsdeclaration", MethodName = "savetcsdeclaration", Description = "savetcsdeclaration", ApiName = "savetcsdeclaration")]
        public async Task<ActionResponse<TcsDeclaration>> SaveTCSDeclarationAsync(ActionRequest request, Galmelio.Transact.Invoices.Requests.TcsDeclaration requestObject)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);
                var currentyear = requestObject.PartitionId;
                var DeclarationInfo =  await GetTCSDeclarationbyPartitionIdAsync(srequest, currentyear);
                // Dictionary keys are lower-cased property names, which serve as the table's
                // column names in both the update and the insert.
                Dictionary<string, object> dict = new Dictionary<string, object>();
                ActionResponse res = new ActionResponse();
                if (DeclarationInfo.Result != null)
                {
                    // The found id is copied onto the request object so the update's WHERE targets
                    // that existing row.
                    requestObject.TCSDeclarationId = DeclarationInfo.Result.TCSDeclarationId;
                    dict.Add(nameof(requestObject.Declared).ToLower(), requestObject.Declared);
                    dict.Add(nameof(requestObject.UserId).ToLower(), requestObject.UserId);
                    dict.Add(nameof(requestObject.DeclarationDate).ToLower(), requestObject.DeclarationDate);
                    dict.Add(nameof(requestObject.PartitionId).ToLower(), requestObject.PartitionId);
                    Exp e = Exp.Eq(TcsDeclaration.Property.TCSDeclarationId.ToString(), requestObject.TCSDeclarationId);
                    Update p = new Update("galmeliotransact_tcsdeclaration").Values(dict).Where(e);
                    res = await _repository.ExecuteAsync(request, p);

                }
                else{
                // The insert runs with an identity primary key and Id 0, so the database assigns
                // TCSDeclarationId.
                EO options = new EO();
                options.IsNewEntity = true;
                options.PkColumn = nameof(requestObject.TCSDeclarationId).ToLower();
                options.IsIdentity = true;
                options.Id = 0;
                options.TableName = "galmeliotransact_tcsdeclaration";
                dict.Add(nameof(requestObject.Declared).ToLower(), requestObject.Declared);
                dict.Add(nameof(requestObject.UserId).ToLower(), requestObject.UserId);
                dict.Add(nameof(requestObject.DeclarationDate).ToLower(), requestObject.DeclarationDate);
                dict.Add(nameof(requestObject.PartitionId).ToLower(), requestObject.PartitionId);
                res = await _repository.SaveAsync(request, options, dict);
                }
                // On failure, the method returns before the commit.
                if (res.Status == ResponseStatus.Error)
                {
                    return ActionResponse<TcsDeclaration>.CreateErrorResponse("500", res.Message);
                }
                // The commit happens only when this method opened the transaction. When an outer
                // caller owns it, committing is left to that caller.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
                return ActionResponse<TcsDeclaration>.CreateSuccessResponse("TCS Submitted Successfully");
            }
        }

        [SelectMethod(AppName = "transact", PackageName = "galmelio", ModuleName = "invoices", ParamName1 = "tenantid", UniqueName = "unibase_platform_common_getdc", MethodName = "gettenant", Description = "gettenant", ApiName = "Get tenant")]
        public async Task<SelectResponse<Tenant>> GetTenantAsync(SelectRequest request, long tenantid)
        {
            // Reads the tenant row for the given id. Only TenantName is copied out, and an empty
            // Tenant is returned when no row matches.
            Select s = new Select("unibase_tenants")
                .AllColumns()
                .Where(Exp.Eq(nameof(Tenant.TenantId).ToLower(), tenantid));
            var parameters = new List<Parameter> { new Parameter("@tenantid", tenantid) };
            var dt = await GetDataTableAsync(request, s, parameters);
            Tenant info = new Tenant();
            if (dt.Rows.Count != 0)
            {
                // The column is looked up by the lower-cased property name, so the result depends
                // on the table's column being named that way.
                info.TenantName = dt.Rows[0][nameof(info.TenantName).ToLower()].ToString();
            }
            return new SelectResponse<Tenant>
            {
                Result = info
            };
        }
    }
}
