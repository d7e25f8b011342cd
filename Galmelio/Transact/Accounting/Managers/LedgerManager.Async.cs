/*
 * Saves ledgers and ledger groups inside a request transaction, gives them codes from a number
 * series when one applies, and posts an opening-balance journal that balances the ledger against a
 * shared "OB Account" ledger. The get-or-create helpers look a record up by name and, when it is
 * absent, build a request and pass it to the save methods. Creating a ledger can therefore also
 * create its group and, when there is an opening balance, the balancing ledger. Commit and
 * rollback happen only when the save started the transaction itself. The fiscal-year methods find
 * a year by date or by partition. The refresh methods create one child table per partition for
 * each partition-enabled document type that has no log yet, then write that log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Infos;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Platform.Forms.Infos;
using Unibase.Platform.Forms.Managers;
using Unibase.Platform.Series.Infos;
using Unibase.Platform.Series.Managers;
using Unibase.Core.Helpers;

namespace Galmelio.Transact.Accounting.Managers
{
    internal partial class LedgerManager : ILedgerManager
    {
        /// <summary>
        /// One instance is shared by every call of RandomStringAsync and is created once when the
        /// class is first used.
        /// </summary>
        private static Random randomAsync = new Random();
        #region Async
        /// <summary>
        /// A LedgerId of 0 inserts a new row; any other value loads that row and overwrites its
        /// fields. The method saves the entity once to get its id. If the opening balance is
        /// non-zero now or was before, it posts the journal and saves again to store the journal
        /// id. It returns the ledger as read back through GetLedgerAsync.
        /// </summary>
        public async Task<ActionResponse<Ledger>> SaveLedgerAsync(ActionRequest request, Galmelio.Transact.Accounting.Requests.Ledger obj)
        {
            bool isNew = false;
            LedgerEntity entity = null;
            long InstalledAppId = 0;
            // Commit and rollback below run only when StartedLocal is set, so a caller that
            // already holds a transaction keeps control of it.
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                var rrequest = SelectRequest.FromRequest(request);
                var appmanager = DependencyConfig.Resolve<IAppManager>();
                // The id stays 0 when the app is not installed. This resolved value, not the one
                // in the request, is the one stored at the end.
                var appinstalledresult = await appmanager.GetInstalledAppAsync(rrequest, "Galmelio_Extension_Transact_Ledgers_App_Ledgers");
                if (appinstalledresult.Result != null)
                {
                    InstalledAppId = appinstalledresult.Result.InstalledAppId;
                }
                // Holds the stored balance so that an edit which sets the balance to zero still
                // reaches the journal step and rewrites the existing journal.
                decimal oldObAmount = 0;
                string code = "";

                if (obj.LedgerId == 0)
                {

                    entity = new LedgerEntity();
                    isNew = true;
                    entity.__IsNewEntity = true;
                    // A series code is generated whenever the series exists, even when obj.Code is
                    // supplied, and a generation error aborts the save in both cases. If the
                    // series lookup finds nothing, code stays "" and the ledger is stored with an
                    // empty code.
                    if (obj.SeriesId != 0)
                    {
                        var seriesManager = DependencyConfig.Resolve<ISeriesManager>();
                        var seriesInfo = await seriesManager.GetSeriesAsync(rrequest, obj.SeriesId);
                        if (seriesInfo.Result != null)
                        {
                            Unibase.Platform.Series.Requests.GenerateSeries seriesreq = new Unibase.Platform.Series.Requests.GenerateSeries();
                            seriesreq.SeriesId = seriesInfo.Result.SeriesId;
                            seriesreq.TransactionDate = DateTime.Now;
                            seriesreq.TableName = "galmeliotransact_ledgers";
                            seriesreq.SeriesColumnName = "code";
                            var SerialCode = await seriesManager.GenerateSeriesCodeAsync(request, seriesreq);

                            if (SerialCode.Status == Unibase.Platform.Data.ResponseStatus.Error)
                            {
                                return ActionResponse<Ledger>.CreateErrorResponse("417", SerialCode.Message);
                            }
                            if (obj.Code != null && obj.Code != "")
                            {
                                code = obj.Code;
                            }
                            else
                            {
                                code = SerialCode.Result.SeriesCode;

                            }
                        }
                        entity.Code = code;
                        entity.SeriesId = obj.SeriesId;
                    }

                }
                else
                {
                    // Update path. The stored opening balance is captured before the request's
                    // values overwrite it.
                    entity = await _repository.GetAsync<LedgerEntity>(SelectRequest.FromRequest(request), obj.LedgerId);
                    oldObAmount = entity.ObAmount;
                    var srequest = SelectRequest.FromRequest(request);
                    var oldinfo = await this.GetLedgerAsync(srequest, obj.LedgerId);

                }
                entity.LedgerName = obj.LedgerName;
                entity.DefaultTaxGroupId = obj.DefaultTaxGroupId;
                entity.Notes = obj.Notes;
                entity.Description = obj.Description;
                entity.LedgerGroupId = obj.LedgerGroupId;
                entity.MaxCredit = obj.MaxCredit;
                entity.MaxDebit = obj.MaxDebit;
                entity.MinCredit = obj.MinCredit;
                entity.MinDebit = obj.MinDebit;
                entity.ObAmount = obj.ObAmount;
                // Positive balances are credits and zero or negative ones are debits. For example,
                // 500 gives "Cr" with action id 1, while -200 and 0 give "Dr" with action id 2.
                if (obj.ObAmount > 0)
                {
                    obj.OBAction = "Cr";
                    entity.OBActionId = 1;
                }
                else
                {
                    obj.OBAction = "Dr";
                    entity.OBActionId = 2;
                }
                entity.ObDate = obj.ObDate;
                entity.ObJournalId = obj.ObJournalId;
                entity.ShortCode = obj.ShortCode;
                entity.PortalGroupIds = obj.PortalGroupIds;
                entity.PortalIds = obj.PortalIds;
                // These values are set on every save, updates included. OB always mirrors
                // ObAmount, and the closing balance resets to 0.
                entity.FiscalYearId = 1;
                entity.ParentId = 0;
                entity.CB = 0;
                entity.OB = entity.ObAmount;
                entity.InstalledAppId = obj.InstalledAppId;
                // A new ledger without a series takes the supplied code. An update keeps the
                // stored code, and a series code was already set above.
                if (isNew && obj.SeriesId == 0) entity.Code = obj.Code ?? "";
                entity.ContactId = obj.ContactId;
                entity.OBAction = obj.OBAction;
                // Replaces the InstalledAppId copied from the request with the one resolved from
                // the installed app, which is 0 when the app is not installed.
                entity.InstalledAppId = InstalledAppId;

                var response = await _repository.SaveAsync<LedgerEntity>(request, entity);
                if (response.Status == ResponseStatus.Error)
                {
                    if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                    return ActionResponse<Ledger>.CreateErrorResponse("417", "Ledger saving failed.");
                }

                // Copies the generated key so the journal entries and the second save refer to
                // this row.
                entity.__Id = response.Result.__Id;
                var groupResponse = await this.GetLedgerGroupAsync(rrequest, obj.LedgerGroupId);

                // Runs when either the new or the old balance is non-zero. For old 300 and new 0,
                // the existing journal is saved again with zero amounts. When both are 0, no
                // journal is touched.
                if (obj.ObAmount != 0 || oldObAmount != 0)
                {
                    //Saving Opening Balance Journal
                    var jmanager = DependencyConfig.Resolve<IVoucherManager>();
                    // JournalId comes from the stored ObJournalId, so the first posting creates a
                    // journal with id 0 and later edits update that same journal.
                    Galmelio.Transact.Accounting.Requests.Journal ObjReq = new Galmelio.Transact.Accounting.Requests.Journal() { JournalId = entity.ObJournalId };

                    ObjReq.JournalDate = obj.ObDate;
                    ObjReq.RefDate = DateTime.Now;
                    // A new GUID is used as the journal number on every save, including updates of
                    // an existing journal.
                    ObjReq.JournalNo = Guid.NewGuid().ToString();
                    string journalname = "Galmelio_Transact_journals_journal";
                    var jtype = await jmanager.GetJournalTypeBySystemNameAsync(rrequest, journalname);
                    ObjReq.JournalTypeId = jtype.Result.JournalTypeId;
                    ObjReq.RefId = "0";
                    ObjReq.RefNo = "0";
                    ObjReq.IsSystemGenerated = true;
                    ObjReq.SeriesId = 0;


                    ObjReq.TotalAmount = entity.ObAmount;
                    // The branch comes from the caller's identity setting "branchid". A missing or
                    // non-numeric setting makes this throw before the journal is saved.
                    long branchid = long.Parse(rrequest.Identity.GetSetting("branchid").ToString());

                    ObjReq.BranchId = branchid;

                    ObjReq.JournalStatusId = 2;
                    ObjReq.ContactId = obj.ContactId;
                    List<Galmelio.Transact.Accounting.Requests.JournalEntry> jornalEntries = new List<Galmelio.Transact.Accounting.Requests.JournalEntry>();

                    // The ledger takes the balance on its own side and OB Account takes the
                    // opposite side, so the totals match. For 500, the ledger has Cr 500 and OB
                    // Account has Dr 500. For -200, the ledger has Dr 200 and OB Account has Cr
                    // 200.
                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry() { CanInclude = true, JournalId = obj.ObJournalId, Credit = obj.ObAmount >= 0 ? obj.ObAmount : 0, Debit = obj.ObAmount < 0 ? -obj.ObAmount : 0, JournalEntryId = 0, LedgerId = entity.__Id });

                    // The balancing ledger is created with no opening balance, so its own save
                    // skips this journal branch and does not recurse.
                    var ledgerInfo = await GetorCreateLedgerAsync(rrequest, "OB Account", "Sundry Debtors", "OB", 0);

                    jornalEntries.Add(new Galmelio.Transact.Accounting.Requests.JournalEntry() { CanInclude = true, JournalId = obj.ObJournalId, Credit = obj.ObAmount < 0 ? -obj.ObAmount : 0, Debit = obj.ObAmount >= 0 ? obj.ObAmount : 0, JournalEntryId = 0, LedgerId = ledgerInfo.Result.LedgerId });



                    // Any error from saving the journal is reported below with the same fixed
                    // message about unequal debit and credit.
                    var info = await jmanager.SaveJournalAsync(request, ObjReq, jornalEntries);

                    if (info.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                        return ActionResponse<Ledger>.CreateErrorResponse("2", "Debit and Credit Amount Should be Equal");
                    }
                    Journal jornal = info.Result;
                    // The journal id lives only in memory until the second save below writes it.
                    entity.ObJournalId = jornal.JournalId;

                    // For a ledger linked to a contact, an advance allocation is recorded on the
                    // journal with the same credit and debit split as the ledger's entry.
                    if (entity.ContactId != 0)
                    {
                        Galmelio.Transact.Accounting.Requests.JournalAlloc jAllocReq = new Galmelio.Transact.Accounting.Requests.JournalAlloc();

                        jAllocReq.JournalId = jornal.JournalId;
                        jAllocReq.LedgerId = entity.__Id;
                        jAllocReq.RefAllocId = 0;
                        jAllocReq.AllocType = JournalAllocType.Advance;
                        jAllocReq.Notes = "";
                        jAllocReq.Credit = obj.ObAmount >= 0 ? obj.ObAmount : 0;
                        jAllocReq.Debit = obj.ObAmount < 0 ? -obj.ObAmount : 0;
                        var jAllocResult = await jmanager.SaveJournalAllocAsync(request, jAllocReq);


                    }

                    // The second save stores ObJournalId, so the next edit updates this journal
                    // rather than creating a new one.
                    var en = await _repository.SaveAsync<LedgerEntity>(request, entity);

                }

                // The response carries the ledger as read back from the store rather than the
                // entity built here.
                var LedgerInfo = await this.GetLedgerAsync(rrequest, entity.__Id);

                var data = LedgerInfo.Result;

                if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                return ActionResponse<Ledger>.CreateSuccessResponse("Ledger saved successfully", data);
            }
        }

        /// <summary>
        /// The lookup is by name, and an existing group is returned unchanged. Otherwise the method
        /// takes the ledger-groups app's installed id and first series, generates a code when a
        /// series exists, and saves a new group with the given ledger type.
        /// </summary>
        public async Task<SelectResponse<LedgerGroup>> GetorCreateLedgerGroupAsync(SelectRequest srequest, string LedgerGroupName, int LedgerType)
        {
            var aRequest = ActionRequest.FromRequest(srequest);
            SelectResponse<LedgerGroup> ledgerGroupInfo = await this.GetLedgerGroupAsync(srequest, LedgerGroupName);

            if (ledgerGroupInfo.Result == null)
            {
                long SeriesId = 0;
                long InstalledAppId = 0;

                string Code = "";
                string LedgerGroupeSerialNo = RandomStringAsync(10);
                var appManager = DependencyConfig.Resolve<IAppManager>();
                var SeriesManager = DependencyConfig.Resolve<ISeriesManager>();
                var appinstalledappInfo = await appManager.GetInstalledAppAsync(srequest, "Galmelio_Extension_Transact_LedgerGroups_App_LedgerGroups");
                if (appinstalledappInfo.Result != null)
                    if (appinstalledappInfo.Result != null)
                    {
                        InstalledAppId = appinstalledappInfo.Result.InstalledAppId;
                    }
                var seriesInfo = await SeriesManager.GetSeriesByInstallAppIdAsync(srequest, InstalledAppId);
                if (seriesInfo.Result != null)
                {

                    // A non-null series list is assumed to hold at least one entry. Only the first
                    // series is used.
                    SeriesId = seriesInfo.Result[0].SeriesId;
                    Unibase.Platform.Series.Requests.GenerateSeries seriesreq = new Unibase.Platform.Series.Requests.GenerateSeries();
                    seriesreq.SeriesId = SeriesId;
                    seriesreq.TransactionDate = DateTime.Now;
                    seriesreq.TableName = "galmeliotransact_ledgergroups";
                    seriesreq.SeriesColumnName = "code";
                    var LedgerGroupSerialCode = await SeriesManager.GenerateSeriesCodeAsync(aRequest, seriesreq);
                    if (LedgerGroupSerialCode.Status == ResponseStatus.Error)
                    {
                        // Returns before anything is saved when the series cannot produce a code.
                        return SelectResponse<LedgerGroup>.CreateErrorResponse("417", LedgerGroupSerialCode.Message);
                    }
                    LedgerGroupeSerialNo = LedgerGroupSerialCode.Result.SeriesCode;
                    Code = LedgerGroupeSerialNo;

                }
                Galmelio.Transact.Accounting.Requests.LedgerGroup ledgerGroupReq = new Galmelio.Transact.Accounting.Requests.LedgerGroup()
                {
                    LedgerGroupId = 0,
                    LedgerGroupName = LedgerGroupName,
                    LedgerTypeId = LedgerType,
                    SeriesId = SeriesId,
                    InstalledAppId = InstalledAppId,
                    Code = Code
                };

                var lGroupInfo = await this.SaveLedgerGroupAsync(aRequest, ledgerGroupReq);

                // Copies the ActionResponse fields so both branches return the same SelectResponse
                // type.
                SelectResponse<LedgerGroup> ol = new SelectResponse<LedgerGroup>();
                ol.Result = lGroupInfo.Result;
                ol.Message = lGroupInfo.Message;
                ol.Status = lGroupInfo.Status;
                return ol;
            }

            return ledgerGroupInfo;
        }
        /// <summary>
        /// An id of 0 inserts a new group; any other value loads the stored group and overwrites
        /// its type, name, series, code and installed app. On success the method reads the group
        /// back and commits. On failure it rolls back and returns a fixed error.
        /// </summary>
        public async Task<ActionResponse<LedgerGroup>> SaveLedgerGroupAsync(ActionRequest request, Galmelio.Transact.Accounting.Requests.LedgerGroup obj)
        {
            using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                var srequest = SelectRequest.FromRequest(request);
                LedgerGroupEntity ledgerGroupEntity = new LedgerGroupEntity();
                if (obj.LedgerGroupId == 0)
                {
                    ledgerGroupEntity.__IsNewEntity = true;
                }
                else
                {
                    ledgerGroupEntity = await _repository.GetAsync<LedgerGroupEntity>(srequest, obj.LedgerGroupId);
                }

                ledgerGroupEntity.LedgerTypeId = obj.LedgerTypeId;
                ledgerGroupEntity.GroupName = obj.LedgerGroupName;
                ledgerGroupEntity.SeriesId = obj.SeriesId;
                ledgerGroupEntity.Code = obj.Code;
                ledgerGroupEntity.InstalledAppId = obj.InstalledAppId;
                var result = await _repository.SaveAsync<LedgerGroupEntity>(request, ledgerGroupEntity);

                if (result.Status == ResponseStatus.Success)
                {
                    // Takes the saved entity so that __Id holds the key generated for a new row.
                    ledgerGroupEntity = result.Result;
                    var ledgerInfo = await this.GetLedgerGroupAsync(srequest, ledgerGroupEntity.__Id);
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();
                    return ActionResponse<LedgerGroup>.CreateSuccessResponse("LedgerGroup Saved Successfully.", ledgerInfo.Result);
                }

                if (requestTrans.StartedLocal) await request.RollbackTransactionAsync();
                return ActionResponse<LedgerGroup>.CreateErrorResponse("417", "LedgerGroup saving failed.");

            }
        }
        /// <summary>
        /// The lookup is by ledger name. When the name is not found, the group is fetched or
        /// created by name with ledger type 1. ShortCode serves as both code and short code, and
        /// because SeriesId stays 0, SaveLedgerAsync stores ShortCode as the code.
        /// </summary>
        public async Task<SelectResponse<Ledger>> GetorCreateLedgerAsync(SelectRequest request, string LedgerName
            , string LedgerGroupName, string ShortCode, long ContactId)
        {
            SelectResponse<Ledger> ledgerInfo = await this.GetLedgerAsync(request, LedgerName);
            if (ledgerInfo.Result == null)
            {
                SelectResponse<LedgerGroup> ledgerGroupInfo = await this.GetorCreateLedgerGroupAsync(request, LedgerGroupName, 1);

                var aRequesr = ActionRequest.FromRequest(request);

                Galmelio.Transact.Accounting.Requests.Ledger ledgerReq = new Galmelio.Transact.Accounting.Requests.Ledger()
                {
                    LedgerId = 0,
                    LedgerName = LedgerName,
                    LedgerGroupId = ledgerGroupInfo.Result.LedgerGroupId,
                    Code = ShortCode,
                    ShortCode = ShortCode,
                    ContactId = ContactId
                };

                var ledgerInfoNew = await this.SaveLedgerAsync(aRequesr, ledgerReq);
                SelectResponse<Ledger> ol = new SelectResponse<Ledger>();
                ol.Result = ledgerInfoNew.Result;
                ol.Message = ledgerInfoNew.Message;
                ol.Status = ledgerInfoNew.Status;
                return ol;
            }
            return ledgerInfo;
        }
        /// <summary>
        /// Runs synchronously. Each of the length characters is drawn from the 36 uppercase letters
        /// and digits, and a length of 0 gives an empty string.
        /// </summary>
        public static string RandomStringAsync(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length).Select(s => s[randomAsync.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Adds FromDate &lt;= currentDate to the filter already on the request and writes the
        /// combined filter back onto the passed request, which keeps it afterwards.
        /// </summary>
        public async Task<Unibase.Platform.Data.SelectResponse<Galmelio.Transact.Accounting.Infos.FiscalYear>> GetcurrentFiscalYearAsync(SelectRequest request, DateTime currentDate)
        {
            var exp = request.Filter();
            exp &= Exp.Le(FiscalYear.Property.FromDate.ToString(), currentDate);
            request.Filter(exp);
            return await this.GetSingleAsync<FiscalYear>(request);
        }

        [SelectMethod(ApiName = "get fiscalyear by partitionid", AppName = "transact", Description = "get fiscalyear by partitionid", UniqueName = "galmelio_transact_ledgers_getfiscalyearbypartitionid", MethodName = "getfiscalyearbypartitionid", ModuleName = "ledgers", PackageName = "galmelio", ParamName1 = "partitionid")]

        public async Task<Unibase.Platform.Data.SelectResponse<Galmelio.Transact.Accounting.Infos.FiscalYear>> GetFiscalYearAsync(SelectRequest request, long PartitionId)
        {
            // The partition condition is added to any filter the caller set, and the request keeps
            // the combined filter.
            var exp = request.Filter();
            exp &= Exp.Eq(FiscalYear.Property.PartitionId.ToString(), PartitionId);
            request.Filter(exp);
            var data = await this.GetSingleAsync<FiscalYear>(request);

            return data;
        }



        [ActionMethod(ApiName = "refresh fiscalyear", ParamName1 = "partitionid", AppName = "transact", Description = "Refresh fiscalyear", UniqueName = "galmelio_transact_ledgers_fiscalyear_refresh", MethodName = "refreshfiscalyear", ModuleName = "ledgers", PackageName = "galmelio")]

        public async Task<ActionResponse<FiscalYear>> RefreshFiscalYearAsync(ActionRequest arequest, long PartitionId)
        {
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            IDocTypeManager _doctypeManager = DependencyConfig.Resolve<IDocTypeManager>();
            var dTypeInfo = await _doctypeManager.GetDocTypesAsync(srequest);

            List<DocType> docTypeInfo = dTypeInfo.Result;
            if (docTypeInfo != null)
            {
                List<DocType> IsPartitionDocTypes = docTypeInfo.FindAll(x => x.EnablePartition == true);
                for (int p = 0; p < IsPartitionDocTypes.Count; p++)
                {
                    IPartitionManager _partitionManager = DependencyConfig.Resolve<IPartitionManager>();
                    var PartitionLogs = await _partitionManager.GetPartitionLogByDocTypeAndPartitionAsync(srequest, IsPartitionDocTypes[p].DocTypeId, PartitionId);
                    if (PartitionLogs.Result == null)
                    {
                        List<Parameter> parameters = new List<Parameter>();
                        // The table name is the document type name, an underscore and the
                        // partition id. The same name is recorded in the log below.
                        string Sql = "CREATE TABLE " + IsPartitionDocTypes[p].DocTypeName + "_" + PartitionId.ToString() + " PARTITION OF " + IsPartitionDocTypes[p].DocTypeName + " FOR VALUES IN (" + PartitionId.ToString() + ");";
                        var connection = base.GetConnectionAsync(srequest);
                        int returnvalue = await _dbContext.ExecuteAsync(connection, Sql, Unibase.Data.Enums.InstructionType.Text, parameters);
                        Unibase.Platform.Apps.Requests.PartitionLog PartitionLogReq = new Unibase.Platform.Apps.Requests.PartitionLog()
                        {
                            PartitionId = PartitionId,
                            DocTypeId = IsPartitionDocTypes[p].DocTypeId,
                            PartitionTableName = IsPartitionDocTypes[p].DocTypeName + "_" + PartitionId.ToString(),
                            PartitionLogId = 0
                        };
                        var PartionRes = await _partitionManager.SavePartitionLogAsync(arequest, PartitionLogReq);

                    }
                }
            }

            // Reports success whenever it finishes, including when no document types are returned.
            return ActionResponse<FiscalYear>.CreateSuccessResponse("Fiscal Year Refreshed successfully");
        }

        [ActionMethod(ApiName = "refresh all fiscalyears", AppName = "transact", Description = "Refresh all fiscalyears", UniqueName = "galmelio_transact_ledgers_fiscalyears_refresh", MethodName = "refreshallfiscalyears", ModuleName = "ledgers", PackageName = "galmelio")]

        public async Task<ActionResponse<FiscalYear>> RefreshAllFiscalYearsAsync(ActionRequest arequest)
        {
            IDbContext _dbContext = DependencyConfig.Resolve<IDbContext>();
            SelectRequest srequest = SelectRequest.FromRequest(arequest);
            // Reads every row and column of unibase_partitions. Only the "partitionid" value of
            // each row is used.
            Select select = new Select().AllColumns().From("unibase_partitions");
            List<Parameter> PartitionParameters = new List<Parameter>();
            string sqlQuery = select.ToString();
            DataTable dt = await _dbContext.GetTableAsync(GetConnectionAsync(arequest), sqlQuery, Unibase.Data.Enums.InstructionType.Text, PartitionParameters);
            List<Dictionary<string, object>> Partitions = JsonHelper.ToJson(dt);
            for (int p = 0; p < Partitions.Count; p++)
            {
                // Convert.ToInt64 throws on a row whose partitionid is null, which stops the
                // remaining partitions from being refreshed.
                var res = await RefreshFiscalYearAsync(arequest, Convert.ToInt64(Partitions[p]["partitionid"]));
            }
            return ActionResponse<FiscalYear>.CreateSuccessResponse("All Fiscal Years Refreshed successfully");
        }
        #endregion
    }
}
