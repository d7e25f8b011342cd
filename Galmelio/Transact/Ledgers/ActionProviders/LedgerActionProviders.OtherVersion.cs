/*
 * Posts an accrual journal for a sales invoice and returns the request's document parameters,
 * extended with records of the posted charges. ExecuteAsync first makes sure the primary ledger
 * groups exist by name. It then builds the journal header from the first parameter whose DocType
 * is Journal, taking its voucher number from a series, from an action parameter or from a
 * generated code. Next it turns the invoice's items, plus one summed entry on the consultancy
 * income ledger, into journal entries and runs them through the ledger manager inside one database
 * writer. Each charge reported back becomes a charges parameter, and tracking parameters are
 * appended last before the list is returned with the request's fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;

using Unibase.Core;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Data.Entity.Managers;
using Unibase.Platform.Apps.Builders;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Apps.Filters;
using Unibase.Platform.Apps.Infos;
using Unibase.Platform.Apps.Services;
using Unibase.Platform.Apps.Transformers;
using Unibase.Platform.Apps.Validators;
using Unibase.Platform.Customers.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Data.Builders;
using Unibase.Platform.Data.Services;
using Unibase.Platform.Forms;
using Unibase.Platform.Forms.Builders;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Forms.Services;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Logic.Services;
using Unibase.Platform.Locations.Managers;
using Unibase.Platform.Roles.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Writers;
using Unibase.Platform.Tenants.Managers;
using Unibase.Platform.Users.Managers;
using Unibase.Platform.Users.Services;
using Unibase.Platform.Wings.Managers;
using Unibase.Helpers.ExcelHelper;
using Unibase.Helpers.JsonHelper;
using Galmelio.Transact.Accounting.Requests;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Services;
using System.Text.RegularExpressions;
using Journal = Galmelio.Transact.Accounting.Requests.Journal;
using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    public partial class LedgerActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// These members identify the provider to the form framework, and ControllerClass is also
        /// copied into the success response that ExecuteAsync builds.
        /// </summary>
        public string ControllerClass { get => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerActionProviders"; }
        public string FormActionName { get => "Ledger"; }
        public string Description { get => "Ledger ActionProvider"; }
        public UniqueKey UniqueId { get => Actions.Ledgers; }
        public int ActionType { get => 2; }

        /// <summary>
        /// RandomString draws from this one shared Random instance, so consecutive calls continue
        /// the same sequence instead of each seeding a new generator.
        /// </summary>
        private static Random random = new Random();

        /// <summary>
        /// Reads its inputs from named request values: parameters, requestTransaction,
        /// tagetDetails, the three managers, target and invoiceId, plus the form action response.
        /// It returns early only when the series lookup reports no usable series or no number.
        /// Otherwise it returns Ok with the parameter list, after adding one voucher record, one
        /// record per charge and one per tracking entry.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            // The request body is viewed as a key/value dictionary and handed back unchanged as
            // the response's Fields.
            dynamic jsonObj = request.Data as ExpandoObject;
            IDictionary<string, object> data = jsonObj as IDictionary<string, object>;

            List<DocParameter> requestParameters = request.Get<List<DocParameter>>("parameters");

            var requestTransaction = request.Get<RequestTransaction>("requestTransaction");

            // The second value of the target details is the state passed to state_prefix when the
            // user reference is built.
            var supplierDetails = request.Get<DocParameter>("tagetDetails");
            string targetState = supplierDetails.Param2Value as string;

            var voucherManager = request.Get<IVoucherManager>("voucherManager");
            var ledgerManager = request.Get<ILedgerManager>("ledgerManager");
            var seriesManager = request.Get<ISeriesManager>("seriesManager");

            // Each primary ledger group is looked up again by its name and created only when that
            // lookup finds nothing, so a group whose name is already present is not created a
            // second time.
            var ledgerGroups = await ledgerManager.Groups.GetAsync(new SelectRequest() { Filters = { new SelectFilter() { Field = "IsPrimary", Value = true, Operator = FilterOperators.Equal } } });
            foreach (var lg in ledgerGroups.List)
            {
                var ledgerGroupExists = await ledgerManager.Groups.GetAsync(new SelectRequest() { Filters = { new SelectFilter() { Field = "Name", Value = lg.Name, Operator = FilterOperators.Equal } } });
                if (!ledgerGroupExists.List.Any()) await ledgerManager.Groups.CreateAsync(lg);
            }

            var journal = new Journal();
            // This UId is fixed before posting and tagged on each invoice-item entry as RecordUId;
            // the later reassignments of recordDetails do not change those tags.
            DocParameter recordDetails = new DocParameter() { UId = new Unibase.Platform.Utilities.PlatformUId() };
            foreach (var parameter in requestParameters)
            {
                // Only the first parameter with DocType Journal is used, because the loop breaks
                // after it; if none is present the journal keeps its default number, dates and
                // reference.
                if (parameter.DocType == nameof(Journal))
                {
                    var date = parameter.Param1Value as DateTime?;
                    var extension = parameter.Param2Value as string;
                    // A null flag counts as false. When the flag is set, the voucher number comes
                    // from the journal series whose end date is empty or not before the
                    // parameter's date, with the latest end date taken first among the matches.
                    if (voucherManager.AGS_16_17 ?? false)
                    {
                        var seriesResponse = await seriesManager.Series.GetAsync(new SelectRequest()
                        {
                            Take = 1,
                            CallerApp = new Unibase.Platform.Apps.Infos.InstalledApp() { UId = "D1F48714-A1C5-416A-AC87-F9A6AE3279B9" },
                            Filters =
                            {
                                new SelectFilter() { Field = "AppUId", Operator = FilterOperators.Equal, Value = Galmelio.Transact.Accounting.Actions.Journal.Id },
                                new SelectFilter() { Field = "EndDate", Operator = FilterOperators.EmptyOrEqualOrGreaterThan, Value = date }
                            },
                            Sorts = { new SelectSort() { Field = "EndDate", Direction = SortDirection.Descending } }
                        });
                        // Either status stops the action before anything is written, and the
                        // series status and message are passed straight through as the response.
                        if (seriesResponse.Status == Outcomes.OutOfSeries || seriesResponse.Status == Outcomes.NoSeriesFound)
                            return new ActionResponse<FormActionResponse>(seriesResponse.Status, seriesResponse.StatusMessage);
                        // The chosen series record, the journal date and the parameter's second
                        // value feed the generator, and NextAsync then returns the number used as
                        // the voucher number.
                        var vseries = new VoucherSeriesGenerator().NextVoucherSeries(seriesResponse.Single, date.Value, extension);
                        var journal_no = (await seriesManager.Series.NextAsync(vseries)).Single;
                        // When the series yields no number, an out-of-series status is returned
                        // and nothing is posted.
                        if (journal_no == null) return new ActionResponse<FormActionResponse>(Outcomes.OutOfSeries, "No number is available from the series.");
                        journal.VoucherNumber = journal_no;
                        journal.ActiveFrom = date.Value;
                    }
                    else if (request.FormActionResponse.ActionParameters.Any(a => a.Name == "Journal.VoucherNo"))
                    {
                        // Without series numbering, a Journal.VoucherNo action parameter supplied
                        // with the form takes precedence over a generated code.
                        journal.VoucherNumber = request.FormActionResponse.ActionParameters.First(a => a.Name == "Journal.VoucherNo").Value as string; 
                    }
                    else
                    {
                        // When neither a series nor a supplied number applies, a 10-character code
                        // from GenerateAlphaNumeric is used.
                        journal.VoucherNumber = GenerateAlphaNumeric(10);
                    }

                    // A parameter without a first name is labelled ActiveFrom so the date it
                    // carries is named downstream; an existing name is left as it is.
                    if (parameter.Param1 == null)
                    { 
                        parameter.Param1 = "ActiveFrom";
                        parameter.Param1Value = date;
                    }
                    journal.ActiveFrom = date.Value;
                    // The reference is the state prefix followed by the parameter's second value;
                    // String.Format writes a null second value as an empty string, so the
                    // reference is then the prefix alone.
                    journal.UserReference = String.Format("{0}{1}", state_prefix(targetState), parameter.Param2Value as string);
                    break;
                }
            }

            // ValueDate follows ActiveFrom and is copied onto every journal entry, and the
            // narration embeds the user reference built above.
            journal.ValueDate = journal.ActiveFrom;
            journal.Narration = " Accrual for Charges: " + journal.UserReference;

            //Get Items
            List<InvoiceItem> invoiceItems = new List<InvoiceItem>();

            // The invoice is fetched by the request's invoiceId with InvoiceType sales; when
            // nothing comes back, no entries are posted and no charge records are added, but
            // tracking parameters are still appended.
            var invoice = (await GetInvoices(request.HostRequest<TransactSelectRequest>(), request.HostResponse<TransactSelectResponse>(), "InvoiceType", "sales", new string[] { request.GetString("invoiceId") })).FormActionResponse.FormResponse;
            if (invoice.Any())
            {
                // Only the first returned invoice is used, and its InvoiceItems field holds the
                // items as a JSON array.
                invoiceItems = JsonSerializer.Deserialize<List<InvoiceItem>>(invoice[0].GetT<string>(nameof(Invoice.InvoiceItems)));

                //Default accounts
                var consultancyincomeledger = await GetLedger("CONSULTANCY INCOME") ?? await ledgerManager.GetByIdAsync(7); //Consultancy Income

                // The writer is passed to RunLedgerTransactions and disposed at the end of this
                // block, after the charge records are built.
                using (var writer = request.DbWriter())
                {
                    foreach (var itm in invoiceItems)
                    {
                        JournalEntry ije;

                        // Each invoice item becomes one entry on its own ledger. A negative amount
                        // gets treatment 8 and a zero or positive one gets treatment 9, with the
                        // amount stored unsigned, so an item of -250 posts as treatment 8 with
                        // amount 250.
                        ije = new JournalEntry()
                        {
                            LedgerId = itm.LedgerId,
                            AccountingTreatment = itm.Amount < 0 ? 8 : 9,
                            Amount = Math.Abs(itm.Amount),
                            ValueDate = journal.ValueDate,
                            Narration = itm.Description
                        };
                        // RecordUId ties each item entry to the UId created before the parameter
                        // loop.
                        ije.ExtendedProperties.Add("RecordUId", recordDetails.UId.ToString());
                        journal.AddEntry(ije);
                    }

                    // Items with ServiceCode 012 are summed, signs included, into one entry on the
                    // consultancy income ledger. Items of 100 and -30 give 70, posted as treatment
                    // 9 with amount 70, and a zero sum, including the case of no such items, still
                    // adds an entry of amount 0.
                    var chargeAmount = invoiceItems.Where(i => i.ServiceCode == "012").Sum(i => i.Amount);
                    journal.AddEntry(new JournalEntry() { LedgerId = consultancyincomeledger.Id, AccountingTreatment = chargeAmount < 0 ? 8 : 9, Amount = Math.Abs(chargeAmount), ValueDate = journal.ValueDate });

                    // RunLedgerTransactions posts the journal through the writer, and its result
                    // is read by key; only the Charge collection is used below, each element being
                    // a VoucherCharge.
                    var ledgerEntries = await ledgerManager.RunLedgerTransactions(writer, journal);


                    // A parameter carrying only the voucher number, with no DocType, is appended
                    // before the charge records.
                    recordDetails = new DocParameter()
                    {
                        UId = new Unibase.Platform.Utilities.PlatformUId(),
                        Param1Value = journal.VoucherNumber
                    };
                    requestParameters.Add(recordDetails);

                    // One charges record is produced for each charge entry returned by the
                    // posting.
                    foreach (Galmelio.Transact.Apps.Infos.VoucherCharge vc in ledgerEntries["Charge"])
                    {
                        // Action is Credit only for credit-treated charges and Charge otherwise.
                        // SavingsAccount is the first app of the request's target value, or null
                        // when that value is absent. Each record starts at row version 1.
                        recordDetails = new DocParameter()
                        {
                            DocType = "galmeliotransact_charges",
                            UId = new Unibase.Platform.Utilities.PlatformUId(),
                            Param1 = "InvoiceId",
                            Param1Value = request.FormActionResponse.Fields["invoiceId"],
                            Param3 = "Action",
                            Param3Value = vc.AccountingTreatment == AccountingTreatment.Credit ? "Credit" : "Charge",
                            Param5 = "ServiceCode",
                            Param5Value = vc.Code,
                            Param4 = "ParentRecord",
                            Param4Value = vc.SmallName,
                            Param6 = "VoucherNumber",
                            Param6Value = journal.VoucherNumber,
                            Param15 = "SavingsAccount",
                            Param15Value = request.Get<SelectResponse<InstalledApp>>("target")?.List[0],
                            Param16 = "Group",
                            Param16Value = vc.LedgerGroup.SmallName,
                            Param17 = "LedgerId",
                            Param17Value = vc.Id,
                            Param18 = "Amount",
                            Param18Value = vc.Amount,
                            Param21 = "Ledger",
                            Param21Value = vc.Name,
                            Param22 = "Row Version",
                            Param22Value = 1
                        };
                        requestParameters.Add(recordDetails);
                    }
                }
            }

            //Generate Reference Number
            var trackDetails = await GenerateDocumentParameters(request, providerObject.TrackLastParameter);
            // Each tracking detail from GenerateDocumentParameters is appended with only its
            // DocType and UId, after all voucher and charge records.
            foreach (var track in trackDetails)
            {
                requestParameters.Add(new DocParameter()
                {
                    DocType = track.DocType,
                    UId = track.UId
                });
            }

            // Parameters carries the list read from the request, now extended with the records
            // appended above.
            dynamic response = new
            {
                Parameters = requestParameters
            };

            // HasError must be present on the request transaction as a boolean, because the
            // unboxing cast throws when the value is null.
            return new ActionResponse<FormActionResponse>("Ok",
                new FormActionResponse()
                {
                    ControllerClass = ControllerClass,
                    ReturnData = response,
                    Fields = data,
                    RootFormUrl = FormUrl,
                    ProviderName = GetType().Name,
                    TargetHasError = (bool)requestTransaction.Get("HasError")
                });
        }

        /// <summary>
        /// Applied on Apps
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>() { Actions.Journal }; }

        /// <summary>
        /// Builds a string of the given length in which each character is drawn independently from
        /// 26 uppercase letters and 10 digits, so RandomString(4) could give a value like 7QX2; a
        /// length of 0 yields an empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Enumerable.Repeat supplies the alphabet once per position, and random.Next(36) picks
            // an index into it for each character.
            return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }

}
