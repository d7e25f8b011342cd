/*
 * Saves a ledger's opening balance inside one request transaction. ExecuteAsync reads its inputs
 * from the ledger DocParameter and fills in a missing ledger type from the ledger group. When the
 * amount is non-zero it posts a single-entry opening journal through the voucher manager; when the
 * amount is cleared it deletes the earlier opening journal. It then writes the balance, side and
 * journal id back to the ledger row, links an optional charge row to the ledger, inserts or
 * updates the per-portal opening balance row, and rebuilds the ledger's parent rows through the
 * ledger manager. A failed journal, portal-row or parent save rolls back and returns an error
 * response with code "2".
 */
namespace Galmelio.Transact.Ledgers.ActionProviders
{
    using Unibase.Platform.Forms.Providers;
    using Unibase.Platform.Keys;
    using Unibase.Platform.Data;
    using System.Threading.Tasks;
    using Unibase.Platform.Forms.Requests;
    using Unibase.Dependency;
    using Galmelio.Transact.Accounting.Managers;
    using System.Collections.Generic;
    using Unibase.Platform.Series.Managers;
    using Unibase.Platform.Apps.Managers;
    using Unibase.Data.Expressions;
    using System;
    using Unibase.Data.Sql;
    using Unibase.Data;
    using Unibase.Data.Enums;
    using System.Dynamic;
    using System.Linq;
    using Unibase.Platform.Managers;
    using System.Data.Common;
    using System.Data;
    using Galmelio.Transact.Accounting.Infos;
    using Journal = Galmelio.Transact.Accounting.Requests.Journal;
    using JournalEntry = Galmelio.Transact.Accounting.Requests.JournalEntry;

    public partial class LedgerActionProviders : BaseFormActionProvider, IFormActionProvider
    {
        /// <summary>
        /// Fixed identity values the form action framework reads through IFormActionProvider;
        /// ActionType returns the constant 2.
        /// </summary>
        public string ControllerClass { get => "Galmelio.Transact.Providers.ActionProviders.Ledgers.LedgerActionProviders"; }
        public string FormActionName { get => "Ledger"; }
        public string Description { get => "Ledger ActionProvider"; }
        public UniqueKey UniqueId { get => Actions.Ledgers; }
        public int ActionType { get => 2; }

        /// <summary>
        /// Applied on Apps
        /// </summary>
        public List<UniqueKey> AppliedApps { get => new List<UniqueKey>() { Actions.Journal }; }
        /// <summary>
        /// Hides the base ExecuteAsync with new, so this body runs only when called through this
        /// class or the interface. It returns the incoming form object and DefaultPKValue unchanged
        /// on success.
        /// </summary>
        public new async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            IDictionary<string, dynamic> formObj = providerObject.RequestObject;
            var defaultPKValue = providerObject.DefaultPKValue;

            // Commit and rollback below are guarded by StartedLocal, so when a caller already owns
            // the transaction this method never ends it. The caller's own commit or rollback then
            // decides the outcome.
            using (RequestTransaction transaction = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                // RequestObj is read as a dictionary so that oldledgergroupid can be looked up by
                // key further down.
                ExpandoObject requestObj = formObj["RequestObj"];
                IDictionary<string, dynamic> model = requestObj;
                List<DocParameter> docParameters = formObj["DocParameters"];
                // The ledger DocParameter must be present: every parameter read below goes through
                // it.
                DocParameter docs = docParameters.Find(x => x.DocType == "galmeliotransact_ledgers");


                string ledgerid = "";
                string pkname = "";
                string obamount = "";
                string Crdr = "";
                dynamic obactionid = 0;
                dynamic ledgerid_1 = 0;
                dynamic ledgerid_2 = 0;
                dynamic amount = 0;
                dynamic LedgerTypeId = 0;
                dynamic ledgergroupid = 0;
                dynamic values = new Dictionary<string, object>();
                pkname = docs.PrimaryKeyColumn;
                // All of these keys are read unconditionally from docs.Parameters, so each must be
                // in the parameter dictionary.
                ledgerid = ((IDictionary<string, object>)docs.Parameters)["ledgerid"].ToString();
                obamount = ((IDictionary<string, object>)docs.Parameters)["obamount"].ToString();
                obactionid = Convert.ToInt32(((IDictionary<string, object>)docs.Parameters)["obactionid"]);
                LedgerTypeId = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["ledgertypeid"]);
                ledgergroupid = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["ledgergroupid"].ToString());
                // The ledger id string is converted to the type named by Pk_DatatypeUniqueKey.
                // ledgerid_2 goes into the journal entry, and ledgerid_1 keys the row updates, the
                // portal row and the parent rows.
                ledgerid_2 = Convert.ChangeType(ledgerid, Type.GetType(docs.Pk_DatatypeUniqueKey));
                ledgerid_1 = Convert.ChangeType(ledgerid, Type.GetType(docs.Pk_DatatypeUniqueKey));
                amount = Convert.ToDecimal(obamount);
                object contactid = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["contactid"]);
                dynamic objournalid = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["objournalid"]);

                IVoucherManager _voucherManager = DependencyConfig.Resolve<IVoucherManager>();
                ILedgerManager _ledgerManager = DependencyConfig.Resolve<ILedgerManager>();
                ISeriesManager _seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                IAppManager _appManager = DependencyConfig.Resolve<IAppManager>();

                // Falls back to branch 0 when the identity has no settings; a non-null settings
                // object is read for its branchid value.
                long BranchId = selectRequest.Identity.Settings == null ? 0 : Convert.ToInt64(selectRequest.Identity.GetSetting("branchid").SettingValue);

                object isreconciliation = Convert.ToBoolean(((IDictionary<string, object>)docs.Parameters)["isreconciliation"].ToString());
                var portabilityid = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["portabilityid"]);
                // The "__Id" parameter decides later whether existing parent rows for the ledger
                // are deleted before they are rebuilt.
                var portalgroupopballedgerid = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["__Id"].ToString());
                var ledgername = ((IDictionary<string, object>)docs.Parameters)["ledgername"].ToString();
                var portalids = ((IDictionary<string, object>)docs.Parameters)["portalids"].ToString();

                // A ledger type of 0 is replaced by the LedgerTypeId of the matching ledger group.
                // If no group is found it stays 0 and is written back as 0.
                if (LedgerTypeId == 0)
                {
                    var filter = Exp.Eq(LedgerGroup.Property.LedgerGroupId.ToString(), ledgergroupid);
                    selectRequest.Filter(filter);
                    var ledgerGroupResponse = await GetSingleAsync<LedgerGroup>(selectRequest);
                    if (ledgerGroupResponse.Result != null)
                    {
                        LedgerTypeId = ledgerGroupResponse.Result.LedgerTypeId;
                    }
                }

                if (amount != 0)
                {
                    // obactionid 1 means credit, and 0 is taken as credit too. Any other value is a
                    // debit, stored as a negative
                    // amount, so 500 debit becomes -500 for the sign checks on the entry below.
                    if (obactionid == 1 || obactionid == 0)
                    {
                        Crdr = "Cr";
                    }
                    else
                    {
                        Crdr = "Dr";
                        amount = -amount;
                    }

                    // The journal reuses the incoming objournalid, so a ledger that already had an
                    // opening journal passes that id to the voucher manager.
                    Journal journal = new Journal()
                    {
                        JournalId = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["objournalid"]),
                        JournalDate = Convert.ToDateTime(((IDictionary<string, object>)docs.Parameters)["obdate"].ToString()),
                        RefDate = DateTime.Now,
                        JournalNo = null,
                        ConversionRate = 1,
                    };

                    // seriesId stays 0 unless the journals app is installed and a series exists
                    // for that installed app and its app key.
                    long seriesId = 0;
                    var installedAppId = await _appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_Journals_App_Journals");
                    if (installedAppId.Result != null)
                    {
                        journal.InstalledAppId = installedAppId.Result.InstalledAppId;
                        var series = await _seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(selectRequest, installedAppId.Result.InstalledAppId, installedAppId.Result.AppKeyId);
                        if (series.Result != null)
                            seriesId = series.Result.SeriesId;
                    }

                    var _systemName = JournalTypes.Journals.ToString();
                    var selectJournalTypeId = new Select()
                                    .AllColumns()
                                    .From("GalmelioTransact_JournalTypes")
                                    .Where("systemname", _systemName);

                    var dbParameters = new List<Parameter>();
                    dbParameters.Add(new Parameter("@systemname", _systemName));
                    var journalTypeDataTable = await GetDataTableAsync(selectRequest, selectJournalTypeId, dbParameters);
                    // The journal type id is taken from the first row returned for the Journals
                    // system name.
                    var journalTypeId = Convert.ToInt32(journalTypeDataTable.Rows[0]["journaltypeid"]);

                    journal.JournalTypeId = journalTypeId;
                    journal.RefId = "0";
                    journal.RefNo = "";
                    journal.IsSystemGenerated = true;
                    journal.SeriesId = seriesId;
                    journal.TotalAmount = amount;
                    journal.BranchId = BranchId;
                    // The journal is marked system generated with status 2 and operator "*";
                    // TotalAmount set here is overwritten below.
                    journal.JournalStatusId = 2;
                    journal.ContactId = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["contactid"]);
                    journal.OperatorType = "*";
                    List<JournalEntry> Ledgers1 = new List<JournalEntry>();


                    if (Crdr == "Cr")
                    {
                        // A credit entry takes the amount only when it is zero or positive. For an
                        // input of 500 the credit is 500, while a negative input on the credit
                        // side gives a credit of 0.
                        Ledgers1.Add(new JournalEntry() { CanInclude = true, ContactId = journal.ContactId, JournalId = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["objournalid"]), Credit = amount >= 0 ? amount : 0, Debit = 0, JournalEntryId = 0, LedgerId = ledgerid_2 });
                    }
                    if (Crdr == "Dr")
                    {
                        // The amount was negated above, so a debit input of 500 arrives here as
                        // -500 and becomes a debit of 500.
                        Ledgers1.Add(new JournalEntry() { CanInclude = true, ContactId = journal.ContactId, JournalId = Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["objournalid"]), Credit = 0, Debit = amount < 0 ? -amount : 0, JournalEntryId = 0, LedgerId = ledgerid_2 });
                    }
                    decimal debittotal = Convert.ToDecimal(Ledgers1.Sum(l => l.Debit));
                    decimal credittotal = Convert.ToDecimal(Ledgers1.Sum(l => l.Credit));

                    long firstledgerid = 0;
                    long secondledgerid = 0;

                    // Ledgers1 always holds exactly one entry, since Crdr is either "Cr" or "Dr"
                    // here. Both branches therefore set the first and second ledger to that same
                    // ledger id.
                    if (debittotal == 0)
                    {
                        firstledgerid = Ledgers1[0].LedgerId;
                        secondledgerid = Ledgers1[0].LedgerId;
                    }
                    else
                    {
                        firstledgerid = Ledgers1.OrderByDescending(i => i.Debit).FirstOrDefault().LedgerId;

                        secondledgerid = (Ledgers1.OrderByDescending(i => i.Credit)).FirstOrDefault().LedgerId;
                    }


                    // With a single entry only one total is non-zero. A 500 debit gives
                    // credittotal 0, so TotalAmount becomes the debit total 500, replacing the
                    // signed value set earlier.
                    journal.TotalAmount = (credittotal == 0 ? debittotal : credittotal);

                    journal.FirstLedgerId = firstledgerid;
                    journal.SecondLedgerId = secondledgerid;
                    // The journal and its single entry are saved in one call. On error the
                    // transaction is rolled back only if it started here, and the manager's
                    // message is returned.
                    var voucherResponse = await _voucherManager.SaveIsSingleEntryForOpeningBalanceAsync(request, journal, Ledgers1);
                    if (voucherResponse.Status == ResponseStatus.Error)
                    {
                        if (transaction.StartedLocal)
                        {
                            await request.RollbackTransactionAsync();
                        }

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", voucherResponse.Message);
                    }
                    var objJournal = voucherResponse.Result;
                    // The saved journal's id replaces objournalid, so the ledger row and the
                    // portal row below record the journal that now exists.
                    objournalid = objJournal.JournalId;
                    var journalResponse = await _voucherManager.GetJournalEntryAsync(selectRequest, objJournal.JournalId, ledgerid_2);
                }
                else if (amount == 0 && objournalid != 0)
                {
                    // A cleared amount removes the existing opening journal, and objournalid is
                    // reset to 0 so both rows below drop the link.
                    var deleteRespone = await _voucherManager.DeleteJournalAsync(request, objournalid);
                    objournalid = 0;
                }

                // Crdr is worked out again because the amount-zero path skipped the first check
                // and left it empty. For a debit, amount is negated a second time: an input of 500
                // became -500 above and is 500 again here, so ob holds the entered value.
                if (obactionid == 1 || obactionid == 0)
                {
                    Crdr = "Cr";
                }
                else
                {
                    Crdr = "Dr";
                    amount = -amount;
                }

                // The ledger row in the docs table is updated by its primary key. Its closing
                // balance cb is reset to 0 alongside the opening balance fields.
                Update update = new Update(docs.DocType);
                values.Add("objournalid", objournalid);
                values.Add("cb", 0);
                values.Add("ob", amount);
                values.Add("obaction", Crdr);
                values.Add("ledgertypeid", LedgerTypeId);
                // An obactionid of 0 is written back as 1 (credit), and that 1 is also what the
                // portal row records. Crdr is already "Cr" here, matching what was added to the
                // values.
                if (obactionid == 0)
                {
                    Crdr = "Cr";
                    obactionid = 1;
                    values.Add("obactionid", obactionid);
                }
                // obactionid is only part of the update when it was 0; otherwise that column is
                // left as it was.
                update.Values(values).Where(Exp.Eq(pkname, ledgerid_1));
                var result1 = await _repository.ExecuteAsync(request, update);

                DocParameter uploaddoc = docParameters.Find(x => x.DocType == "galmeliotransact_charges");
                // A charge DocParameter is optional. When one is present, the row matched by the
                // chargeid value (converted to the charge key type) has its ledgerid column set
                // to this ledger's id.
                if(uploaddoc != null)
                {
                    Update update1 = new Update(uploaddoc.DocType);
                    dynamic values1 = new Dictionary<string, object>();
                    var pkname1 = uploaddoc.PrimaryKeyColumn;
                    // The ledgerid variable is reused to hold the chargeid string before it is
                    // converted to the charge key type.
                    ledgerid = ((IDictionary<string, object>)uploaddoc.Parameters)["chargeid"].ToString();
                    dynamic pkvalue1 = Convert.ChangeType(ledgerid, Type.GetType(uploaddoc.Pk_DatatypeUniqueKey));
                    values1.Add("ledgerid", ledgerid_1);
                    update1.Values(values1).Where(Exp.Eq(pkname1, pkvalue1));
                    var result2 = await _repository.ExecuteAsync(request, update1);

                }
               

                // The per-portal balance row is saved while the amount is non-zero, and also when
                // the amount is cleared on a ledger that had an opening journal, so the row drops it.
                if (amount != 0 || Convert.ToInt64(((IDictionary<string, object>)docs.Parameters)["objournalid"]) != 0)
                {
                    long PortalGroupOPBalLedgerId = 0;
                    // When no portal ids are given, or the value is "0", the branch id becomes the
                    // portal list, for example "3" for branch 3.
                    if (portalids == null || portalids == "0")
                    {
                        portalids = BranchId.ToString();
                    }
                    // Looks up an existing portal balance row for this ledger. Only the first
                    // row's id is used to choose between updating and inserting.
                    var selectQuery = new Select().Columns("portalgroupopballedgerid,ledgerid,objournalid").From("galmeliotransact_portalgroupledgersopbaldetails").Where("ledgerid", ledgerid_1);
                    var DbParameters = new List<Parameter>();
                    DbParameters.Add(new Parameter("ledgerid", ledgerid_1));
                    var selectDs = await GetDataTableAsync(selectRequest, selectQuery, DbParameters);
                    EntityOptions option = new EntityOptions();
                    var dictionary = new Dictionary<string, object>();
                    if (selectDs != null)
                    {
                        if (selectDs.Rows.Count > 0)
                        {
                            PortalGroupOPBalLedgerId = Convert.ToInt64(selectDs.Rows[0]["portalgroupopballedgerid"]);
                            // An existing row is updated in place under its own id rather than
                            // being inserted again.
                            if (PortalGroupOPBalLedgerId != 0)
                            {
                                option.Id = PortalGroupOPBalLedgerId;
                                option.IsNewEntity = false;
                                dictionary.Add("__IsNewEntity", false);
                                dictionary.Add("__Id", PortalGroupOPBalLedgerId);
                                option.IsIdentity = false;
                            }
                        }
                        else
                        {
                            // No matching row, or no table at all, means a new row with an
                            // identity key, so __Id is 0.
                            option.IsNewEntity = true;
                            option.IsIdentity = true;
                            option.Id = PortalGroupOPBalLedgerId;
                            dictionary.Add("__IsNewEntity", true);
                            dictionary.Add("__Id", 0);
                        }
                    }
                    else
                    {
                        option.IsNewEntity = true;
                        option.IsIdentity = true;
                        option.Id = PortalGroupOPBalLedgerId;
                        dictionary.Add("__IsNewEntity", true);
                        dictionary.Add("__Id", 0);
                    }
                    option.PkColumn = "portalgroupopballedgerid";
                    option.TableName = "galmeliotransact_portalgroupledgersopbaldetails";
                    long statusid = 1;
                    dictionary.Add("statusid", statusid);
                    // For a new row this passes 0 as the key, leaving the identity column to
                    // supply the value.
                    dictionary.Add("portalgroupopballedgerid", PortalGroupOPBalLedgerId);
                    dictionary.Add("obamount", amount);
                    dictionary.Add("obdate", Convert.ToDateTime(((IDictionary<string, object>)docs.Parameters)["obdate"].ToString()));
                    dictionary.Add("objournalid", objournalid);
                    dictionary.Add("ledgerid", ledgerid_1);
                    // obactionid here already carries the 0-to-1 change made above, so the portal
                    // row stores 1 for that case.
                    dictionary.Add("obactionid", obactionid);
                    dictionary.Add("portalids", portalids);

                    // A fresh version guid is stored on every save of the portal row.
                    var versionguid = Guid.NewGuid().ToString();
                    dictionary.Add("versionguid", versionguid);
                    var res5 = await _repository.SaveAsync(request, option, dictionary);
                    var op = res5.Result as Dictionary<string, object>;
                    // A failed portal row save rolls back when the transaction started locally and
                    // returns a fixed error message.
                    if (res5.Status == ResponseStatus.Error)
                    {
                        if (transaction.StartedLocal)
                        {
                            await request.RollbackTransactionAsync();
                        }

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", " portalgroup ledgers opening balance not saved sucessfully.");
                    }
                    selectQuery = null;
                    DbParameters = null;
                    selectDs = null;
                    option = null;
                    dictionary = null;
                    versionguid = null;
                    res5 = null;
                    op = null;
                }
                if (ledgerid_1 != 0)
                {
                    var connection = GetConnectionAsync(request);
                    List<Parameter> DbParameters = new List<Parameter>();
                    long oldledgergroupid = 0;
                    // Only when the "__Id" parameter is non-zero is oldledgergroupid read from
                    // RequestObj and every parent row of the ledger deleted before the rebuild;
                    // otherwise oldledgergroupid stays 0.
                    if (portalgroupopballedgerid != 0)
                    {
                        if (model.ContainsKey("oldledgergroupid"))
                        {
                            oldledgergroupid = Convert.ToInt64(model["oldledgergroupid"].ToString());
                        }
                        var delete = "DELETE FROM galmeliotransact_ledgerparents  WHERE Ledgerid = @ledgerid";
                        DbParameters.Add(new Parameter("@ledgerid", ledgerid_1));

                        await _dbContext.ExecuteAsync(connection, delete, InstructionType.Text, DbParameters);
                        delete = null;
                    }

                    // The seed model names the ledger as its own parent and is passed with the
                    // ledger id to RecursiveLedgerParentsAsync. An error response there rolls back
                    // and returns.
                    dynamic parentmodel = new ExpandoObject();
                    parentmodel.statusid = 1;
                    parentmodel.LedgerparentId = 0;
                    parentmodel.ParentId = ledgerid_1;
                    parentmodel.LedgerId = ledgerid_1;
                    parentmodel.__Id = 0;
                    parentmodel.LedgerName = ledgername;
                    var res6 = await _ledgerManager.RecursiveLedgerParentsAsync(request, parentmodel, ledgerid_1);
                    if (res6.Status == ResponseStatus.Error)
                    {
                        if (transaction.StartedLocal)
                        {
                            await request.RollbackTransactionAsync();
                        }

                        return ActionResponse<FormActionResponse>.CreateErrorResponse("2", "Ledger parents not saved sucessfully.");
                    }

                    // When the group changed, parent rows for the old group and its own parent are
                    // removed after the rebuild. With old group 12 whose parentid is 4, the filter
                    // becomes "parentid in (12,4)"; with a parentid of 0 it becomes "parentid
                    // =12".
                    if (ledgergroupid != oldledgergroupid)
                    {
                        long newPatentId = 0;
                        // The old group's parentid is read from galmeliotransact_ledgergroups, and
                        // newPatentId stays 0 when the query returns no row.
                        var query = new Select().Columns("parentid,ischild,groupname").From("galmeliotransact_ledgergroups").Where("ledgergroupid", oldledgergroupid);
                        var ledgergroupparams = new List<Parameter>();
                        ledgergroupparams.Add(new Parameter("ledgergroupid", oldledgergroupid));
                        var datatable2 = await GetDataTableAsync(selectRequest, query, ledgergroupparams);
                        if (datatable2 != null)
                        {
                            if (datatable2.Rows.Count > 0)
                            {
                                newPatentId = Convert.ToInt64(datatable2.Rows[0]["parentid"]);

                            }
                        }
                        DbParameters = new List<Parameter>();
                        var delete = "";
                        if (newPatentId != 0)
                            delete = "DELETE FROM galmeliotransact_ledgerparents  WHERE Ledgerid = @ledgerid" + " and  parentid in (" + oldledgergroupid + "," + newPatentId + ")";
                        else
                            delete = "DELETE FROM galmeliotransact_ledgerparents  WHERE Ledgerid = @ledgerid" + " and  parentid =" + oldledgergroupid;
                        DbParameters.Add(new Parameter("@ledgerid", ledgerid_1));

                        await _dbContext.ExecuteAsync(connection, delete, InstructionType.Text, DbParameters);

                        query = null;
                        ledgergroupparams = null;
                        datatable2 = null;
                        delete = null;
                    }

                    connection = null;
                    DbParameters = null;
                    parentmodel = null;
                    res6 = null;
                }
                // The commit happens only after every step has run, and only when this method
                // started the transaction.
                if (transaction.StartedLocal)
                {
                    await request.CommitTransactionAsync();
                }

                // The response hands back the incoming form object and the default primary key
                // value, not the values written above.
                var formActionResponse = new FormActionResponse();
                formActionResponse.Obj = formObj as ExpandoObject;
                formActionResponse.PkValue = defaultPKValue;
                return ActionResponse<FormActionResponse>.CreateSuccessResponse("Sucess", formActionResponse);
            }
        }
    }
}
