/*
 * Two select endpoints for invoices. The first maps an invoice type number to an installed app's
 * unique name, looks that app up, and asks the stage manager for the first stage matching a
 * reference status, returning 0 when none is found. The second averages an organization's net
 * invoiced quantity per month over the last three or six full calendar months. It runs one raw SQL
 * query that subtracts type 3 invoice quantities from type 1 quantities and divides by the month
 * count. Neither method keeps state between calls.
 */
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Automation.Infos;
using Galmelio.Transact.Automation.Managers;
using Galmelio.Transact.Automation.Requests;
using Galmelio.Transact.Invoices.Enums;
using Galmelio.Transact.Invoices.Infos;
using Galmelio.Transact.Invoices.Requests;
using Galmelio.Transact.Orders.Enums;
using Galmelio.Transact.Orders.Infos;
using Galmelio.Transact.Orders.Managers;
using Galmelio.Transact.Orders.Requests;
using Galmelio.Transact.Payments.Requests;
using Galmelio.Transact.PriceLists.Infos;
using Galmelio.Transact.PriceLists.Managers;
using Galmelio.Transact.Inventory.Infos;
using Galmelio.Transact.Taxes.Infos;
using Galmelio.Transact.Taxes.Managers;
using Newtonsoft.Json;
using Unibase.Data;
using Unibase.Data.Enums;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Common;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Helpers;
using Unibase.Platform.Integrations.Managers;
using Unibase.Platform.Integrations.Requests;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;
using SelectRequest = Unibase.Platform.Data.SelectRequest;
using Microsoft.AspNetCore.StaticFiles;
using System;
using Galmelio.Transact.Invoices.Entities;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Galmelio.Transact.Inventory.Managers;
using Galmelio.Transact.Payments.Managers;
using Galmelio.Communication.Managers;
using Galmelio.Transact.Subscriptions.Managers;
using Galmelio.Transact.Accounting.Entities;

namespace Galmelio.Transact.Invoices.Managers
{
    internal partial class InvoiceManager : BaseManager, IInvoiceManager
    {
        [SelectMethodAttribute(ApiName = "getstageidbyinvoicetypeandrefstatus", ParamName1 = "invoicetypeid", ParamName2 = "refstatusid",
        AppName = "transact",
        Description = "getstageidbyinvoicetypeandrefstatus",
        UniqueName = "galmelio_transact_orders_getstageidbyinvoiceypeandrefstatus",
        MethodName = "getstageidbyinvoicetypeandrefstatus",
        ModuleName = "invoice",
        PackageName = "galmelio")]
        public async Task<SelectResponse<long>> GetStageIdByInvoiceTypeandRefStatus(SelectRequest srequest, int InvoiceTypeId, int RefStatusId)
        {
            // Both managers are resolved from the dependency container on every call rather than
            // held in fields.
            IAppManager _appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            IStageManager _stageManager = Unibase.Dependency.DependencyConfig.Resolve<IStageManager>();

            // Stays 0 when no stage matches, so callers get 0 rather than an error for an
            // unmatched status.
            long StageId = 0;
            String appUniqueName = "";

            // Any type number without a case, such as 0 or 5, falls through to the sales invoice
            // app name. The cases are matched by value, so listing 7 before 6 changes nothing.
            switch (InvoiceTypeId)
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

            // The installed app's id is the input to the stage lookup, so this call must finish
            // before the next one.
            SelectResponse<Unibase.Platform.Apps.Infos.InstalledApp> InstalledAppInfo = await _appManager.GetInstalledAppAsync(srequest, appUniqueName);
            SelectResponse<Unibase.Platform.Apps.Infos.Stage> stageInfo = await _stageManager.GetFirstStageAsync(srequest, InstalledAppInfo.Result.InstalledAppId, RefStatusId);

            // A null result means the app has no stage for this reference status, which leaves
            // StageId at 0.
            if (stageInfo.Result != null)
            {
                StageId = stageInfo.Result.StageId;
            }

            return new SelectResponse<long>() { Result = StageId };
        }

        [SelectMethodAttribute(ApiName = "getcustomermonthlyaverage",
        AppName = "transact",
        Description = "getcustomermonthlyaverage",
        UniqueName = "galmelio_extension_transact_invoices_getcustomermonthlyaverage",
        MethodName = "getcustomermonthlyaverage",
        ModuleName = "invoices",
        PackageName = "galmelio",
        ParamName1 = "organizationid",
        ParamName2 = "tenuretype")]
        public async Task<SelectResponse<decimal>> GetCustomerMonthlyAverageAsync(SelectRequest request, long OrganizationId, int TenureType)
        {
            // In both accepted cases months and divisor are equal. months sets the length of the
            // date window and divisor turns the total into a per-month figure.
            int months;
            int divisor;
            switch (TenureType)
            {
                case 3:
                    months = 3;
                    divisor = 3;
                    break;
                case 6:
                    months = 6;
                    divisor = 6;
                    break;
                // Any other tenure, for example 12, returns 0 without touching the database.
                default:
                    return new SelectResponse<decimal>() { Result = 0 };
            }

            // Sums are taken per invoice type after joining each invoice to its journal by sharing
            // the same id. Each sum is rounded to 2 places and a missing sum becomes 0, then the
            // difference is divided and rounded to 3 places. For example, 100.5 sold minus 10.25
            // returned over 3 months gives 90.25 / 3 = 30.083. The window runs from the first day
            // of the month months back up to, but not including, the first day of the current
            // month, so the current partial month is left out. Only the switch's constants are
            // concatenated into the text, while the organization id is passed as a parameter.
            // Grouping by organization yields at most one row.
            var query = "SELECT ROUND((COALESCE(ROUND(SUM(ji.Quantity) FILTER (WHERE i.invoicetypeid = 1)::NUMERIC, 2), 0) - COALESCE(1 * ROUND(SUM(COALESCE(ji.Quantity, 0)) FILTER (WHERE i.invoicetypeid = 3)::NUMERIC, 2), 0)) / " + divisor + ", 3) AS Quantity FROM galmeliotransact_invoices i INNER JOIN galmeliotransact_journals j ON i.invoiceid = j.journalid INNER JOIN galmeliotransact_journalentries je ON je.journalid = j.journalid INNER JOIN galmeliotransact_journalitems ji ON ji.journalentryid = je.journalentryid INNER JOIN unibase_stages s ON s.stageid = i.stageid INNER JOIN unibase_stagestatus ss ON s.stagestatusid = ss.stagestatusid WHERE i.organizationid = @OrganizationId AND i.istransferinvoice <> TRUE AND i.isobinvoice = FALSE AND i.invoicetypeid IN (1, 3) AND refstatusid IN (3, 4, 5) AND j.journaldate >= date_trunc('month', CURRENT_DATE) - INTERVAL '" + months + " months' AND j.journaldate < date_trunc('month', CURRENT_DATE) GROUP BY i.organizationid;";
            // The parameter name must match the @OrganizationId placeholder in the query text.
            var parameters = new List<Parameter>(new[] { new Parameter("@OrganizationId", OrganizationId) });

            var connection = GetConnectionAsync(request);
            // The query's single Quantity column is read as a scalar decimal.
            var result = await _dbContext.ExecuteScalarAsync<decimal>(connection, query, InstructionType.Sql, parameters);
            return new SelectResponse<decimal>() { Result = result };
        }
    }
}
