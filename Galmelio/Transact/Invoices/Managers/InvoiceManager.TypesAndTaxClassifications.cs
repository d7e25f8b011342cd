/*
 * Manages invoice type and tax classification lookup data, and assigns a tax classification to one
 * invoice. GetInvoicePermissionsAsync maps an invoice type id to an installed app and returns that
 * app's permissions. RefreshTypesAsync seeds two lookup tables by calling RefreshInvoiceTypesAsync
 * and then RefreshTaxClassificationsAsync, and each of these upserts a fixed list of id and name
 * pairs. RefreshTaxClassificationsByInvoiceIdAsync reads the invoice and its GST summary through
 * GetInvoiceAsync and GetGSTSummeryAsync. It derives a classification id from the amounts,
 * registration numbers, invoice type and states, then writes that id onto the matching journal
 * row. Every id it can write, apart from 0, is in the list that RefreshTaxClassificationsAsync
 * seeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Enums;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Managers;

using Unibase.Platform.Data.Enums;
namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        /// <summary>
        /// Exposed as a select endpoint that takes invoicetypeid. The result is the permission list
        /// of the app that handles that invoice type, or an empty list when that app is not
        /// installed.
        /// </summary>
        [SelectMethod(ApiName = "GetInvoicePermissions", ParamName1 = "invoicetypeid", AppName = "transact", Description = "GetInvoicePermissions", UniqueName = "galmelio_transact_invoices_getinvoicepermissions", MethodName = "getinvoicepermissions", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<SelectResponse<List<AppPermission>>> GetInvoicePermissionsAsync(SelectRequest srequest, int invoicetypeid)
        {
            string appUniqueName = "";
            // The type ids match the seed list in RefreshInvoiceTypesAsync. Id 5 and any unknown
            // id fall to the default and resolve to the sales invoice app, so such a request
            // returns the sales invoice permissions.
            switch (invoicetypeid)
            {
                case 1:
                    appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
                case 2:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseInvoice_App_PurchaseInvoice";
                    break;
                case 3:
                    appUniqueName = "Galmelio_Extension_Transact_SalesReturn_App_SalesReturn";
                    break;
                case 4:
                    appUniqueName = "Galmelio_Extension_Transact_PurchaseReturn_App_PurchaseReturn";
                    break;
                case 7:
                    appUniqueName = "Galmelio_Extension_Transact_CreditNote_App_CreditNote";
                    break;
                case 6:
                    appUniqueName = "Galmelio_Extension_Transact_DebitNotes_App_DebitNotes";
                    break;
                default:
                    appUniqueName = "Galmelio_Extension_Transact_SalesInvoice_App_SalesInvoice";
                    break;
            }


            // The app manager is resolved from the dependency container on each call. The
            // installed app record is looked up by the unique name chosen above, and its
            // InstalledAppId keys the permission lookup.
            var manager = DependencyConfig.Resolve<IAppManager>();
            var installedappinfo = await manager.GetInstalledAppAsync(srequest, appUniqueName);
            // When the app is not installed, an empty permission list is returned.
            if (installedappinfo?.Result == null)
            {
                return new SelectResponse<List<AppPermission>> { Result = new List<AppPermission>() };
            }
            var permission = await manager.GetAppPermissionsAsync(srequest, installedappinfo.Result.InstalledAppId);
            if (permission.Result.Count > 0)
            {
                var info = permission.Result.Where(x => x.SettingName == SettingType.ApplicationSettings.ToString()).ToList();
                if (info.Count > 0)
                {
                }
            }

            // The list is returned exactly as GetAppPermissionsAsync produced it, with no
            // filtering by setting name.
            SelectResponse<List<AppPermission>> by = new SelectResponse<List<AppPermission>>();
            by.Result = permission.Result;
            return by;
        }


        /// <summary>
        /// Runs the two seeding methods one after the other, and each opens its own transaction
        /// through the request. An exception from the first stops the second from running, and the
        /// fixed success message is returned once both have completed.
        /// </summary>
        [ActionMethod(ApiName = "refresh types", AppName = "transact", Description = "refresh types", UniqueName = "galmelio_transact_invoices_refreshinvoicetypes", MethodName = "refreshinvoicetypes", ModuleName = "invoices", PackageName = "galmelio")]
        public async Task<ActionResponse> RefreshTypesAsync(ActionRequest request)
        {
            var cassinfo = await RefreshInvoiceTypesAsync(request);
            cassinfo = await RefreshTaxClassificationsAsync(request);
            return ActionResponse.CreateSuccessResponse("JournalTypes and TaxClassifications Refreshed Successfully");
        }

        public async Task<ActionResponse> RefreshInvoiceTypesAsync(ActionRequest request)
        {
            // All reads and writes below share the transaction opened here, so an exception part
            // way through the loop never reaches the commit below.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                // Seed rows are pairs of (invoicetypeid, invoicetypename), and id 5 is not in the
                // list. These ids must stay in step with the switch in GetInvoicePermissionsAsync
                // and with the note-type ids checked in RefreshTaxClassificationsByInvoiceIdAsync.
                List<Tuple<int, string>> invoicetypes = new List<Tuple<int, string>>();
                invoicetypes.Add(new Tuple<int, string>(1, "Sales"));
                invoicetypes.Add(new Tuple<int, string>(2, "Purchase"));
                invoicetypes.Add(new Tuple<int, string>(3, "Sales Return"));
                invoicetypes.Add(new Tuple<int, string>(4, "Purchase Return"));
                invoicetypes.Add(new Tuple<int, string>(6, "Debit Note"));
                invoicetypes.Add(new Tuple<int, string>(7, "Credit Note"));
                // Each pair is upserted. An existing row has only its name overwritten, and a
                // missing row is inserted with statusid 1. Rerunning the refresh therefore keeps
                // one row per id and leaves statusid unchanged on existing rows.
                foreach (var invoicetype in invoicetypes)
                {
                    Select select = new Select().Columns("invoicetypeid").From("galmeliotransact_invoicetypes").Where("invoicetypeid", invoicetype.Item1);
                    List<Parameter> japaram = new List<Parameter>();
                    japaram.Add(new Parameter("@invoicetypeid", invoicetype.Item1));
                    var dt = await GetDataTableAsync(srequest, select, japaram);
                    if (dt.Rows.Count > 0)
                    {
                        Update update = new Update("galmeliotransact_invoicetypes");
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("invoicetypename", invoicetype.Item2);
                        update.Values(parameters).Where(Exp.Eq("invoicetypeid", invoicetype.Item1));
                        var result = await _repository.ExecuteAsync(request, update);
                    }
                    else
                    {
                        var isNewEntity = true;
                        // IsIdentity is false because the primary key value comes from the seed
                        // list and is not generated. The __IsNewEntity and __Id entries are passed
                        // alongside the column values as insert markers, with Id 0 matching the
                        // options.
                        EntityOptions options = new EntityOptions { Id = 0, IsIdentity = false, IsNewEntity = isNewEntity, TableName = "galmeliotransact_invoicetypes", PkColumn = "invoicetypeid", IsExcludeFromAudit = false };
                        Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>();
                        if (isNewEntity)
                        {
                            parameters.Add("__IsNewEntity", isNewEntity);
                            parameters.Add("__Id", 0);
                        }

                        parameters.Add("statusid", 1);
                        parameters.Add("invoicetypeid", invoicetype.Item1);
                        parameters.Add("invoicetypename", invoicetype.Item2);
                        var result = await _repository.SaveAsync(request, options, parameters);
                    }
                }

                // The commit runs only when StartedLocal reports that this call started the
                // transaction; otherwise committing is left to whoever started it.
                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }

            return ActionResponse.CreateSuccessResponse("InvoiceTYpes Refreshed Successfully");
        }

        /// <summary>
        /// Uses the same upsert pattern and transaction handling as RefreshInvoiceTypesAsync,
        /// applied to galmeliotransact_taxclassifications and its name column. The ids 1 to 9
        /// seeded here are the values that RefreshTaxClassificationsByInvoiceIdAsync assigns.
        /// </summary>
        public async Task<ActionResponse> RefreshTaxClassificationsAsync(ActionRequest request)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest srequest = SelectRequest.FromRequest(request);
                List<Tuple<int, string>> invoicetypes = new List<Tuple<int, string>>();

                invoicetypes.Add(new Tuple<int, string>(1, "B2B Invoices"));
                invoicetypes.Add(new Tuple<int, string>(2, "B2c(Large) Invoices"));
                invoicetypes.Add(new Tuple<int, string>(3, "B2c(Small) Invoices"));
                invoicetypes.Add(new Tuple<int, string>(4, "Credit/Debit Notes(Registered)"));
                invoicetypes.Add(new Tuple<int, string>(5, "Nil Rated Invoices"));
                invoicetypes.Add(new Tuple<int, string>(6, "Exports Invoices"));
                invoicetypes.Add(new Tuple<int, string>(7, "Tax Liabity on Advances"));
                invoicetypes.Add(new Tuple<int, string>(8, "Setoff Tax Paid Against Advance"));
                invoicetypes.Add(new Tuple<int, string>(9, "Credit/Debit Notes(Unregistered)"));
                foreach (var invoicetype in invoicetypes)
                {
                    Select select = new Select().Columns("taxclassificationid").From("galmeliotransact_taxclassifications").Where("taxclassificationid", invoicetype.Item1);
                    List<Parameter> japaram = new List<Parameter>();
                    japaram.Add(new Parameter("@taxclassificationid", invoicetype.Item1));
                    var dt = await GetDataTableAsync(srequest, select, japaram);
                    if (dt.Rows.Count > 0)
                    {
                        Update update = new Update("galmeliotransact_taxclassifications");
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters.Add("name", invoicetype.Item2);
                        update.Values(parameters).Where(Exp.Eq("taxclassificationid", invoicetype.Item1));
                        var result = await _repository.ExecuteAsync(request, update);
                    }
                    else
                    {
                        var isNewEntity = true;
                        EntityOptions options = new EntityOptions { Id = 0, IsIdentity = false, IsNewEntity = isNewEntity, TableName = "galmeliotransact_taxclassifications", PkColumn = "taxclassificationid", IsExcludeFromAudit = false };
                        Dictionary<string, dynamic> parameters = new Dictionary<string, dynamic>();
                        if (isNewEntity)
                        {
                            parameters.Add("__IsNewEntity", isNewEntity);
                            parameters.Add("__Id", 0);
                        }

                        parameters.Add("statusid", 1);
                        parameters.Add("taxclassificationid", invoicetype.Item1);
                        parameters.Add("name", invoicetype.Item2);
                        var result = await _repository.SaveAsync(request, options, parameters);
                    }
                }

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
            }

            return ActionResponse.CreateSuccessResponse("TaxClassifications Refreshed Successfully");
        }

        /// <summary>
        /// Returns every GSTSummary row that matches whatever filter srequest already carries.
        /// </summary>
        public async Task<SelectResponse<List<Transact.Invoices.Infos.GSTSummary>>> getGSTSummeryAsync(SelectRequest srequest)
        {
            return await GetListAsync<Transact.Invoices.Infos.GSTSummary>(srequest);
        }


        public async Task<SelectResponse<Transact.Invoices.Infos.GSTSummary>> GetGSTSummeryAsync(SelectRequest srequest, long InvoiceId)
        {
            // The invoice condition is ANDed onto the caller's existing filter and stored back on
            // srequest. The same request object therefore keeps the narrowed filter for any later
            // call that reuses it.
            Exp filter = srequest.Filter();
            srequest.Filter(filter & Exp.Eq(Transact.Invoices.Infos.GSTSummary.Property.InvoiceId.ToString(), InvoiceId));
            return await GetSingleAsync<Transact.Invoices.Infos.GSTSummary>(srequest);
        }

        /// <summary>
        /// Runs without its own transaction and issues at most one update. Nothing is written when
        /// the invoice or its summary is not found, or when the invoice has
        /// IsOverrideTaxClassification set. The success message is returned in every case.
        /// </summary>
        public async Task<ActionResponse> RefreshTaxClassificationsByInvoiceIdAsync(ActionRequest request, long InvoiceId)
        {
            SelectRequest srequest = SelectRequest.FromRequest(request);

            // These are invoice type ids 3, 4, 6 and 7, which RefreshInvoiceTypesAsync seeds as
            // the return and note types. Membership in this list decides between the note
            // classifications (4 and 9) and the invoice ones (1, 2, 3 and 5).
            List<int> ids = new List<int>();
            ids.Add(3);
            ids.Add(4);
            ids.Add(6);
            ids.Add(7);

            // Stays 0 when no rule below matches, and 0 is then written to the journal.
            int taxclassificationid = 0;
            var invoiceinfo = await GetInvoiceAsync(srequest, InvoiceId);
            if (invoiceinfo.Result != null)
            {
                if (!invoiceinfo.Result.IsOverrideTaxClassification)
                {
                    var gstsuminfo = await GetGSTSummeryAsync(srequest, InvoiceId);
                    Transact.Invoices.Infos.GSTSummary gstsummaryinfo = gstsuminfo.Result;
                    if (gstsuminfo.Result != null)
                    {
                        // The rules run in order, and each match overwrites the earlier result, so
                        // the last matching rule wins. Example: TotalAmount 300000, TaxAmount 500,
                        // type 1, a date past the cutoff, FromGSTNo set and ToGSTNo empty gives 2
                        // here. Rules 1 and 4 fail because ToGSTNo is empty, rule 9 fails on the
                        // type, rule 3 fails on the amount and rule 5 fails on the tax, so 2
                        // stands unless the state check sets 6.
                        if (gstsummaryinfo.TotalAmount >= new decimal(250000) && gstsummaryinfo.TaxAmount > new decimal(0)
                                                                        && !ids.Contains(gstsummaryinfo.InvoiceTypeId) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 7, 1) && (string.IsNullOrEmpty(gstsummaryinfo.FromGSTNo) || string.IsNullOrEmpty(gstsummaryinfo.ToGSTNo)))
                        {
                            taxclassificationid = 2;
                        }

                        if (!string.IsNullOrEmpty(gstsummaryinfo.FromGSTNo) && !string.IsNullOrEmpty(gstsummaryinfo.ToGSTNo) && !ids.Contains(gstsummaryinfo.InvoiceTypeId) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 7, 1) && gstsummaryinfo.TaxAmount > new decimal(0))
                        {
                            taxclassificationid = 1;
                        }

                        if (!string.IsNullOrEmpty(gstsummaryinfo.FromGSTNo) && !string.IsNullOrEmpty(gstsummaryinfo.ToGSTNo) && ids.Contains(gstsummaryinfo.InvoiceTypeId) &&
                             gstsummaryinfo.TaxAmount > new decimal(0) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 7, 1))
                        {
                            taxclassificationid = 4;
                        }

                        if ((string.IsNullOrEmpty(gstsummaryinfo.FromGSTNo) || string.IsNullOrEmpty(gstsummaryinfo.ToGSTNo)) && ids.Contains(gstsummaryinfo.InvoiceTypeId) &&
                             (gstsummaryinfo.TaxAmount > new decimal(0)) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 7, 1))
                        {
                            taxclassificationid = 9;
                        }

                        if ((string.IsNullOrEmpty(gstsummaryinfo.FromGSTNo) || string.IsNullOrEmpty(gstsummaryinfo.ToGSTNo)) && !ids.Contains(gstsummaryinfo.InvoiceTypeId) &&
                             (gstsummaryinfo.TaxAmount > new decimal(0)) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 7, 1) && gstsummaryinfo.TotalAmount <= new decimal(250000))
                        {
                            // At a TotalAmount of exactly 250000, both this rule and rule 2 can
                            // match. This rule runs later, so such an invoice ends as 3.
                            taxclassificationid = 3;
                        }

                        if (gstsummaryinfo.TaxAmount == new decimal(0) && !ids.Contains(gstsummaryinfo.InvoiceTypeId) && gstsummaryinfo.InvoiceDate >= new DateTime(2017, 07, 1))
                        {
                            // Rules 1, 2, 3, 4 and 9 each need a positive TaxAmount, so a non-note
                            // invoice with zero tax ends here as 5 unless the state check
                            // overrides it. A note type with zero or negative tax matches none of
                            // the rules above and stays 0 unless the state check applies.
                            taxclassificationid = 5;
                        }


                        Exp onexpression = Exp.EqColumns("galmeliocrm_countries.countryid", "galmeliocrm_states.countryid");
                        Exp expcty = Exp.Eq("galmeliocrm_countries.countryname", "India");
                        // Loads every state id that belongs to the country named in the filter.
                        // These ids are used to tell whether the summary's from and to states lie
                        // inside that country.
                        Select countyselect = new Select().Columns("galmeliocrm_states.stateid").From("galmeliocrm_states").InnerJoin("galmeliocrm_countries", onexpression).Where(expcty);
                        System.Data.DataTable res = await GetDataTableAsync(srequest, countyselect, countyselect.GetParameters());
                        // Each count is the number of loaded state rows whose id equals the
                        // summary's state id, so a count of 0 means that state is not one of the
                        // country's states.
                        int FromState = res.AsEnumerable().Where(a => Convert.ToInt64(a["stateid"].ToString()) == gstsummaryinfo.FromStateId).Count();
                        int ToState = res.AsEnumerable().Where(a => Convert.ToInt64(a["stateid"].ToString()) == gstsummaryinfo.ToStateId).Count();

                        // Overrides every earlier result. A from state outside the country gives 6
                        // for any invoice type, while a to state outside it gives 6 only for
                        // non-note types. Example: a type 1 invoice already set to 1, with a
                        // ToStateId absent from the loaded list, ends as 6.
                        if ((!ids.Contains(gstsummaryinfo.InvoiceTypeId) && ToState == 0) || FromState == 0)
                        {
                            taxclassificationid = 6;
                        }


                        // The invoice id is used as the journal id, and the category is written to
                        // galmeliotransact_journals.
                        Exp e1 = Exp.Eq("journalid", InvoiceId);

                        Dictionary<string, dynamic> dict1 = new Dictionary<string, dynamic>();
                        dict1.Add("taxclassificationid", taxclassificationid);
                        // The update runs outside any transaction opened here, and the success
                        // response below does not depend on how many rows it changed.
                        Update p1 = new Update("galmeliotransact_journals").Values(dict1).Where(e1);
                        var result1 = await _repository.ExecuteAsync(request, p1);
                    }
                }
            }


            return ActionResponse.CreateSuccessResponse("Invoice TaxClassification refreshed successfully.");
        }
    }
}
