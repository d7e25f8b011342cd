/*
 * Posts a ledger's opening balance as a single-entry journal when a portal group opening-balance
 * detail record is saved, then stores the journal id back on that record. ExecuteAsync reads the
 * saved values from the detail document's parameters. It then looks up the journal already linked
 * to the record, the ledger's contact, the journals app series, the journal type and, if needed, a
 * branch. The journal and its one entry go to the voucher manager. The work runs inside a
 * transaction begun on the request, which this method commits or rolls back only when it started
 * that transaction itself.
 */
using Galmelio.CRM.Companies.Managers;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Accounting.Requests;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Keys;
using Unibase.Platform.Managers;
using Unibase.Platform.Series.Managers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Ledger = Galmelio.Transact.Accounting.Infos.Ledger;

namespace Galmelio.Transact.Ledgers.ActionProviders
{
    /// <summary>
    /// Form action provider keyed by Actions.LedgerOpeningBalance; the descriptive properties
    /// identify it and ExecuteAsync does the posting.
    /// </summary>
    public class LedgerOpeningBalanceActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerOpeningBalanceActionProviders";

        public string FormActionName => "Ledger Opening Balance Action Providers";

        public string Description => "Ledger Opening Balance Action Providers";

        public UniqueKey UniqueId => Actions.LedgerOpeningBalance;

        public int ActionType => 2;

        /// <summary>
        /// Returns an error response carrying the voucher manager's message if the journal save
        /// fails. Otherwise it returns success with the unchanged after-update object, whether or
        /// not a journal was posted.
        /// </summary>
        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            var idValue = providerObject.IdValue;
            var obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            var selectRequest = SelectRequest.FromRequest(request);
            // The journal save and the objournalid write-back both run through this request
            // transaction; when an outer caller owns it, commit and rollback are left to that
            // caller.
            using (var transaction = await request.BeginTransactionAsync())
            {
                var _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                IDictionary<string, dynamic> AfterUpdate = obj;
                ExpandoObject Request = AfterUpdate["RequestObj"];
                List<DocParameter> Params = AfterUpdate["DocParameters"];
                // Every value below comes from this document's Parameters. If the document is not
                // found or a key is absent, the casts and conversions throw before anything is
                // saved.
                DocParameter doc = Params.Find(x => x.DocType == "galmeliotransact_portalgroupledgersopbaldetails");
                dynamic pkValue = -1, PortalOpeningBalanceLedgerName = "", PkColumn = "", objJournalId = 0, LedgerName = "", LedgerGroupName = "", OpType = "Cr";

                long LedgerGroupId = 0;
                long PofolioLedgerId = 0;
                long ContactId = 0;
                dynamic SeriesId = 0;
                var Amount = 0;
                decimal OpAmount = 0;
                dynamic PortalOpeningBalanceId = 0;
                DateTime OpDate;
                var portallist = new Dictionary<string, object>();
                // An __Id of 0 skips the lookup of a linked journal, so objJournalId stays 0 and
                // the save creates a fresh journal.
                dynamic Id = Convert.ToInt64(((IDictionary<string, object>)doc.Parameters)["__Id"].ToString());

                PkColumn = doc.PrimaryKeyColumn;
                PortalOpeningBalanceLedgerName = ((IDictionary<string, object>)doc.Parameters)["portalgroupopballedgerid"].ToString();
                OpAmount = Convert.ToDecimal(((IDictionary<string, object>)doc.Parameters)["obamount"].ToString());
                OpDate = Convert.ToDateTime(((IDictionary<string, object>)doc.Parameters)["obdate"].ToString());
                PofolioLedgerId = Convert.ToInt64(((IDictionary<string, object>)doc.Parameters)["ledgerid"].ToString());
                long PortalGroupId = Convert.ToInt64(((IDictionary<string, object>)doc.Parameters)["portalgroupid"].ToString());
                // portalgroupopballedgerid is read twice: once as a string, and once as the long
                // used to find and update the detail row.
                PortalOpeningBalanceId = Convert.ToInt64(((IDictionary<string, object>)doc.Parameters)["portalgroupopballedgerid"].ToString());
                pkValue = Convert.ChangeType(PortalOpeningBalanceLedgerName, Type.GetType(doc.Pk_DatatypeUniqueKey));
                var _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                var _seriesManager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
                var _appManager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
                var _contactManager = DependencyConfig.Resolve<Galmelio.CRM.Companies.Managers.ICompanyManager>();

                // A portalids value of 0 is resolved further down to a branch of the portal
                // group's company.
                long branchId = Convert.ToInt64(((IDictionary<string, object>)doc.Parameters)["portalids"].ToString());
                // An obactionid of 2 posts the amount as a debit; any other value posts it as a
                // credit.
                var actionId = Convert.ToInt32(((IDictionary<string, object>)doc.Parameters)["obactionid"].ToString());

                if (Id == 0)
                {
                    objJournalId = 0;
                }
                else
                {
                    // coalesce turns a null link into 0, so a record without a journal yields
                    // objJournalId 0 and the save creates a new journal instead of updating one.
                    var select = new Unibase.Data.Sql.Select().Columns("coalesce(objournalid, 0) as objournalid").From("galmeliotransact_portalgroupledgersopbaldetails")
                                        .Where("portalgroupopballedgerid", PortalOpeningBalanceId);

                    List<Parameter> param = new List<Parameter>();
                    param.Add(new Parameter("@portalgroupopballedgerid", PortalOpeningBalanceId));

                    dynamic Spjournal = await this.GetDataTableAsync(selectRequest, select, param);

                    if (Spjournal != null)
                    {
                        if (Spjournal.Rows.Count > 0)
                        {
                            objJournalId = Convert.ToInt64(Spjournal.Rows[0]["objournalid"].ToString());
                        }
                    }
                }

                // If the ledger id is 0 or no ledger is found, ContactId stays 0 for both the
                // journal and its entry.
                if (PofolioLedgerId != 0)
                {
                    var ledgerFilter = Exp.Eq(Ledger.Property.LedgerId.ToString(), PofolioLedgerId);
                    selectRequest.Filter(ledgerFilter);
                    var fromLedgerResponse = await this.GetSingleAsync<Ledger>(selectRequest);

                    if (fromLedgerResponse.Result != null)
                    {
                        ContactId = fromLedgerResponse.Result.ContactId;
                        LedgerName = fromLedgerResponse.Result.LedgerName;
                        LedgerGroupName = fromLedgerResponse.Result.LedgerGroupName;
                        LedgerGroupId = fromLedgerResponse.Result.LedgerGroupId;
                    }
                }

                // A zero amount posts nothing; an existing record keeps the journal id it already
                // had, which is only written back below.
                if (OpAmount != 0)
                {
                    if (actionId == 2)
                    {
                        // Example: obamount 500 with obactionid 2 gives OpAmount -500 and OpType
                        // Dr; the debit entry below turns it back into Debit 500.
                        OpAmount = -OpAmount;
                        OpType = "Dr";
                    }
                    else
                    {
                        OpType = "Cr";
                    }

                    var journal = new Journal
                    {
                        JournalId = objJournalId,
                    };
                    journal.JournalDate = Convert.ToDateTime(((IDictionary<string, object>)doc.Parameters)["obdate"].ToString());
                    // JournalDate carries the opening-balance date, while RefDate records the
                    // moment of posting.
                    journal.RefDate = DateTime.Now;

                    var installedAppResponse = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Journals_App_Journals");

                    if (installedAppResponse.Result != null)
                    {
                        // When the journals app and its series are found, SeriesId is taken from
                        // the series and JournalNo is cleared; without them SeriesId stays 0.
                        var SeriesResponse = await _seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(selectRequest, installedAppResponse.Result.InstalledAppId, installedAppResponse.Result.AppKeyId);
                        journal.InstalledAppId = installedAppResponse.Result.InstalledAppId;
                        if (SeriesResponse.Result != null)
                        {
                            SeriesId = SeriesResponse.Result.SeriesId;
                            journal.JournalNo = null;
                        }
                    }

                    string journalType = JournalTypes.Journals.ToString();
                    var typeSql = new Unibase.Data.Sql.Select().AllColumns()
                                        .From("GalmelioTransact_JournalTypes").Where("systemname", journalType);

                    var typeParams = new List<Parameter> { new Parameter("@systemname", journalType) };
                    var JournaltypesTable = await this.GetDataTableAsync(selectRequest, typeSql, typeParams);

                    // Takes the id from the first row returned for the Journals system name, so
                    // that row is expected to exist.
                    int JournalTypeId = Convert.ToInt32(JournaltypesTable.Rows[0]["journaltypeid"].ToString());

                    if (branchId == 0)
                    {
                        // Joins the portal group's company to its branches and to the contacts
                        // matching those companies to find a branch to post under.
                        var resSql = new Unibase.Data.Sql.Select().Columns("defaultbranchid", "branchid")
                            .From("galmeliocrm_contacts c ")
                            .InnerJoin("galmeliocrm_branches b", Exp.EqColumns("b.companyid", "c.contactid"))
                            .InnerJoin("galmeliocrm_companies company", Exp.EqColumns("company.companyid", "b.companyid"))
                            .Where("company.companyid", PortalGroupId);

                        var resParams = new List<Parameter> { new Parameter("@company.companyid", PortalGroupId) };
                        var result = await this.GetDataTableAsync(selectRequest, resSql, resParams);

                        DataTable dataTableResult = result;
                        if (dataTableResult != null)
                        {
                            if (dataTableResult.Rows.Count > 0)
                            {
                                long legalEntityId = Convert.ToInt64(dataTableResult.Rows[0]["defaultbranchid"].ToString());
                                long checkLegalEntityId = Convert.ToInt64(dataTableResult.Rows[0]["branchid"].ToString());
                                // Example: defaultbranchid 0 and branchid 7 give branchId 7, while
                                // a non-zero defaultbranchid is used as it is. When no row comes
                                // back, branchId stays 0.
                                if (legalEntityId == 0)
                                {
                                    legalEntityId = checkLegalEntityId;
                                }
                                branchId = legalEntityId;
                            }
                        }
                    }

                    journal.JournalTypeId = JournalTypeId;
                    journal.RefId = "0";
                    journal.RefNo = "0";
                    journal.IsSystemGenerated = true;
                    journal.SeriesId = SeriesId;
                    // This value is provisional and is replaced after the entries are summed.
                    journal.TotalAmount = OpAmount;
                    journal.BranchId = Convert.ToInt64(branchId);

                    journal.JournalStatusId = 2;
                    journal.ContactId = Convert.ToInt64(Convert.ToInt64(ContactId));
                    journal.ConversionRate = 1M;

                    var journalEntries = new List<JournalEntry>();

                    // Exactly one entry is built, on the ledger from ledgerid; the guards on
                    // Credit and Debit keep the posted figure non-negative on its side.
                    if (OpType == "Cr")
                    {
                        journalEntries.Add(new JournalEntry
                        {
                            JournalId = Convert.ToInt64(objJournalId),
                            CanInclude = true,
                            ContactId = journal.ContactId,
                            LedgerId = Convert.ToInt64(PofolioLedgerId),
                            Credit = (OpAmount >= 0 ? OpAmount : 0),
                            Debit = 0M,
                            JournalEntryId = 0,
                        });
                    }
                    if (OpType == "Dr")
                    {
                        journalEntries.Add(new JournalEntry
                        {
                            JournalId = Convert.ToInt64(objJournalId),
                            CanInclude = true,
                            ContactId = journal.ContactId,
                            LedgerId = Convert.ToInt64(PofolioLedgerId),
                            Credit = 0M,
                            Debit = (OpAmount < 0 ? -OpAmount : 0),
                            JournalEntryId = 0,
                        });
                    }
                    // With a single entry, both ledger ids end up as that entry's ledger. The
                    // ordering branch would pick the largest debit and the largest credit if more
                    // entries were present.
                    decimal totalDebit = Convert.ToDecimal(journalEntries.Sum(l => l.Debit));
                    decimal totalCredit = Convert.ToDecimal(journalEntries.Sum(l => l.Credit));
                    long FirstLedgerId = 0;
                    long SecondLedgerId = 0;
                    if (totalDebit == 0)
                    {
                        FirstLedgerId = journalEntries[0].LedgerId;
                        SecondLedgerId = journalEntries[0].LedgerId;
                    }
                    else
                    {
                        FirstLedgerId = journalEntries.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;
                        SecondLedgerId = journalEntries.OrderByDescending(i => i.Credit).FirstOrDefault().LedgerId;
                    }
                    // Example: a Dr entry of 500 gives totalCredit 0, so TotalAmount becomes 500
                    // instead of the -500 set earlier.
                    journal.TotalAmount = (totalCredit == 0) ? totalDebit : totalCredit;
                    journal.FirstLedgerId = FirstLedgerId;
                    journal.SecondLedgerId = SecondLedgerId;
                    var journalResponse = await _voucherManager.SaveIsSingleEntryForOpeningBalanceAsync(request, journal, journalEntries);

                    // On failure the method returns before the write-back, so the detail record
                    // keeps its previous objournalid.
                    if (journalResponse.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        if (transaction.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", journalResponse.Message);
                    }
                    var journalResult = journalResponse.Result;
                    // The saved journal's id replaces objJournalId, so a newly created journal is
                    // linked to the record by the update below.
                    objJournalId = journalResult.JournalId;
                    var journals = await _voucherManager.GetJournalEntryAsync(selectRequest, journalResult.JournalId, PofolioLedgerId);
                }

                var docAfterUpdate = Params.Find(x => x.DocType == "galmeliotransact_portalgroupledgersopbaldetails");
                // The journal id is written back for a new record, and for an existing record
                // whenever a journal id is known, so a journal created for an empty link is kept.
                if (docAfterUpdate != null && (Id == 0 || objJournalId != 0))
                {
                    var journalentry = new Unibase.Data.Sql.Update(docAfterUpdate.DocType);
                    dynamic SaveMap = new Dictionary<string, object>();
                    SaveMap.Add("objournalid", objJournalId);

                    // Targets the detail row whose primary key column equals the numeric
                    // portalgroupopballedgerid.
                    journalentry.Values(SaveMap).Where(Exp.Eq(PkColumn, PortalOpeningBalanceId));

                    var maximumAmountsqlResponse = await BaseManager._repository.ExecuteAsync(request, journalentry);
                }

                // Commits only a transaction that this call began.
                if (transaction.StartedLocal)
                    await request.CommitTransactionAsync();

                var formAction = new FormActionResponse();
                // The response echoes the after-update object and the provider's default key, not
                // the journal id.
                formAction.Obj = AfterUpdate as ExpandoObject;
                formAction.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formAction);
            }
        }

        /// <summary>
        /// The same key used as UniqueId is the only entry in this list.
        /// </summary>
        public List<UniqueKey> AppliedApps => new List<UniqueKey> { Actions.LedgerOpeningBalance };
    }
}
