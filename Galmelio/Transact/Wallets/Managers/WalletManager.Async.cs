/*
 * Manages wallets, active wallets, wallet payouts and payout requests, writing them through the
 * shared repository and reading them through the base query helpers. Every save method works the
 * same way: it opens or joins a transaction on the request, loads the stored entity by id or
 * creates a new one, may draw a number from the series manager, copies the request fields onto the
 * entity, saves it, re-reads the row as an info object, and commits only a transaction it started
 * itself. Most finders AND extra equality conditions onto the filter the incoming SelectRequest
 * already carries and write it back, so the request object is changed in place. Stage handling for
 * payout requests goes through the app and stage managers, and UpdatePayoutRequestFromSPRAsync
 * ends by calling SaveWalletPayoutRequestAsync to store the new stage and journal details.
 */
namespace Galmelio.Transact.Wallets.Managers
{
    using Galmelio.CRM.Contacts.Managers;
    using Galmelio.CRM.Contacts.Requests;
    using Galmelio.Transact.Accounting.Infos;
    using Galmelio.Transact.Accounting.Managers;
    using Galmelio.Transact.Accounting.Requests;
    using Galmelio.Transact.Payments.Enums;
    using Galmelio.Transact.Wallets;
    using Galmelio.Transact.Wallets.Entities;
    using Galmelio.Transact.Wallets.Infos;
    using global::Unibase.Data.Enums;
    using global::Unibase.Data.Expressions;
    using global::Unibase.Data.Sql;
    using global::Unibase.Dependency;
    using global::Unibase.Platform.Apps.Infos;
    using global::Unibase.Platform.Apps.Managers;
    using global::Unibase.Platform.Apps.Requests;
    using global::Unibase.Platform.Data;
    using global::Unibase.Platform.DataSources.Attributes;
    using global::Unibase.Platform.Managers;
    using global::Unibase.Platform.Series.Managers;
    using Unibase.Platform.Series.Requests;
    using global::Unibase.Platform.Series.Infos;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Data.Common;
    using System.Data;
    using global::Unibase.Data;
    using Galmelio.Transact.Payments;

    /// <summary>
    /// Implements the asynchronous logic for the WalletManager Service.
    /// </summary>
    internal class WalletManager : BaseManager, IWalletManager, IManager
    {
        /// <summary>
        /// Create or Update Wallet entity saved into the database.
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="obj">Wallet object.</param>
        /// <returns>ActionResponse</returns>

        public async Task<ActionResponse<Wallet>> SaveWalletAsync(ActionRequest request, Galmelio.Transact.Wallets.Requests.Wallet obj,bool isHidden)
        {
            // The transaction may be opened here or joined from the caller; StartedLocal is true
            // only when this call opened it, and only then does this method commit or roll back,
            // so an enclosing caller keeps control of its own transaction.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                // The same select request serves the load of an existing entity and the re-read
                // after saving; GetWalletAsync adds a WalletId condition to its filter.
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                WalletEntity entity;
                // A WalletId of 0 marks a new wallet; __IsNewEntity tells the repository to insert
                // rather than update. Any other id loads the stored row.
                if (obj.WalletId == 0)
                {
                    entity = new WalletEntity();
                    entity.__IsNewEntity = true;
                }
                else
                {
                    entity = await _repository.GetAsync<WalletEntity>(selectRequest, obj.WalletId);
                    // On update the ledger comes from the stored row and overrides whatever the
                    // caller sent, so the copy to entity.LedgerId further down writes the same
                    // ledger back and an update never moves a wallet to another ledger.
                    obj.LedgerId = entity.LedgerId;
                }
                // Only an exactly empty WalletNo triggers number generation; a null WalletNo fails
                // this comparison, skips generation and is copied onto the entity as null.
                if (obj.WalletNo == "")
                {
                    var seriesManager = DependencyConfig.Resolve<global::Unibase.Platform.Series.Managers.ISeriesManager>();
                    // The series is generated for the walletno column of the wallets table, using
                    // the caller's SeriesId and the current local time as the transaction date.
                    var generateSeries = new Unibase.Platform.Series.Requests.GenerateSeries
                    {
                        SeriesId = obj.SeriesId,
                        SeriesColumnName = "walletno",
                        TableName = "galmeliotransact_wallets",
                        TransactionDate = DateTime.Now
                    };
                    var seriesinfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    // A series failure returns before anything is saved, passing the series
                    // manager's message back to the caller.
                    if (seriesinfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        return ActionResponse<Galmelio.Transact.Wallets.Infos.Wallet>.CreateErrorResponse("error", seriesinfo.Message.ToString());
                    }
                    // The generated number is also written back onto the request object, so the
                    // caller sees the number that was stored.
                    obj.WalletNo = seriesinfo.Result.SeriesCode;
                }

                // Every listed field is overwritten from the request, including on update, so a
                // caller updating a wallet must send the full set of values, not only the changed
                // ones.
                entity.WalletNo = obj.WalletNo;
                entity.RefNo = obj.RefNo;
                entity.RefDate = obj.RefDate;
                entity.WalletDate = obj.WalletDate;
                entity.ContactId = obj.ContactId;
                entity.Description = obj.Description;
                entity.WalletTypeId = obj.WalletTypeId;
                entity.WalletStatusId = obj.WalletStatusId;
                entity.ConsumedValue = obj.ConsumedValue;
                entity.SystemStatusId = obj.SystemStatusId;
                entity.WalletValue = obj.WalletValue;
                entity.AppliedTypeId = obj.AppliedTypeId;
                entity.LobId = obj.LobId;
                entity.RefGuid = obj.RefGuid;
                entity.IsSystemGenerated = obj.IsSystemGenerated;
                entity.IsFinalized = obj.IsFinalized;
                entity.LedgerId = obj.LedgerId;
                entity.TaxAmount = obj.TaxAmount;
                entity.PointValue = obj.PointValue;
                entity.JournalId = obj.JournalId;
                entity.Planvolumeid = obj.Planvolumeid;
                // A zero assessable amount falls back to the wallet value: WalletValue 500 with
                // WalletAssesibleAmount 0 stores 500, while WalletAssesibleAmount 200 stores 200.
                // A wallet therefore cannot be saved with a zero assessable amount and a nonzero
                // value.
                if (obj.WalletAssesibleAmount == decimal.Zero)
                    entity.WalletAssesibleAmount = obj.WalletValue;
                else
                    entity.WalletAssesibleAmount = obj.WalletAssesibleAmount;


                // The returned result is not read; success is judged below from the entity's __Id
                // after the save.
                var result = await _repository.SaveAsync(request, entity);

                // A nonzero __Id means the save produced a key. The wallet is re-read inside the
                // still open transaction so the response carries the info shape of the row rather
                // than the entity.
                if (entity.__Id != 0)
                {
                    var info = new SelectResponse<Wallet>();
                    info = await GetWalletAsync(selectRequest, entity.__Id);
                    var vinfo = info.Result;

                    // Commit happens only after the re-read, and only when this method opened the
                    // transaction.
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<Wallet>.CreateSuccessResponse("Wallet saved successfully", vinfo);
                }
                else
                {
                    // A zero __Id is treated as failure: the locally opened transaction is rolled
                    // back and error code "1" is returned.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Wallet>.CreateErrorResponse("1", "Wallet Update failed");
                }
            }
        }

        /// <summary>
        /// Save Active Wallet
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="obj">Active Wallet object.</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse<Wallet>> SaveActiveWalletAsync(ActionRequest request, Galmelio.Transact.Wallets.Requests.Wallet obj)
        {
            // Same flow as SaveWalletAsync, but the entity type is ActiveWalletEntity, and
            // JournalId and Planvolumeid are not copied from the request.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                ActiveWalletEntity entity;
                // WalletId 0 inserts a new active wallet; any other id loads the stored active
                // wallet, whose LedgerId then overrides the caller's value.
                if (obj.WalletId == 0)
                {
                    entity = new ActiveWalletEntity();
                    entity.__IsNewEntity = true;
                }
                else
                {
                    entity = await _repository.GetAsync<ActiveWalletEntity>(selectRequest, obj.WalletId);
                    obj.LedgerId = entity.LedgerId;
                }
                // As in SaveWalletAsync, only an empty string triggers numbering, and the series
                // targets the walletno column of the same wallets table.
                if (obj.WalletNo == "")
                {
                    var seriesManager = DependencyConfig.Resolve<global::Unibase.Platform.Series.Managers.ISeriesManager>();
                    var generateSeries = new Unibase.Platform.Series.Requests.GenerateSeries
                    {
                        SeriesId = obj.SeriesId,
                        SeriesColumnName = "walletno",
                        TableName = "galmeliotransact_wallets",
                        TransactionDate = DateTime.Now
                    };
                    var seriesinfo = await seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    // A series error returns before the save with the series manager's message.
                    if (seriesinfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                    {
                        return ActionResponse<Galmelio.Transact.Wallets.Infos.Wallet>.CreateErrorResponse("error", seriesinfo.Message.ToString());
                    }
                    obj.WalletNo = seriesinfo.Result.SeriesCode;
                }

                entity.WalletNo = obj.WalletNo;
                entity.RefNo = obj.RefNo;
                entity.RefDate = obj.RefDate;
                entity.WalletDate = obj.WalletDate;
                entity.ContactId = obj.ContactId;
                entity.Description = obj.Description;
                entity.WalletTypeId = obj.WalletTypeId;
                entity.WalletStatusId = obj.WalletStatusId;
                entity.ConsumedValue = obj.ConsumedValue;
                entity.SystemStatusId = obj.SystemStatusId;
                entity.WalletValue = obj.WalletValue;
                entity.AppliedTypeId = obj.AppliedTypeId;
                entity.LobId = obj.LobId;
                entity.RefGuid = obj.RefGuid;
                entity.IsSystemGenerated = obj.IsSystemGenerated;
                entity.IsFinalized = obj.IsFinalized;
                entity.LedgerId = obj.LedgerId;
                entity.TaxAmount = obj.TaxAmount;
                entity.PointValue = obj.PointValue;
                // Same fallback as for wallets: a zero assessable amount is replaced by
                // WalletValue, so 0 with a value of 750 stores 750.
                if (obj.WalletAssesibleAmount == decimal.Zero)
                    entity.WalletAssesibleAmount = obj.WalletValue;
                else
                    entity.WalletAssesibleAmount = obj.WalletAssesibleAmount;


                var result = await _repository.SaveAsync(request, entity);


                // On success the row is re-read through GetWalletAsync, so the response is a
                // Wallet info found by WalletId equal to the new __Id.
                if (entity.__Id != 0)
                {
                    var info = new SelectResponse<Wallet>();
                    info = await GetWalletAsync(selectRequest, entity.__Id);
                    var vinfo = info.Result;

                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<Wallet>.CreateSuccessResponse("Active Wallet saved successfully", vinfo);
                }
                else
                {
                    // Rollback only when opened here; error code "1" with the active wallet
                    // failure message.
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<Wallet>.CreateErrorResponse("1", "Active Wallet Update Failed");
                }
            }
        }

        /// <summary>
        /// Get the Wallet entity using guid.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="guid">Guid of the organisation to be fetched.</param>
        /// <param name="contactId">contactId of the wallet to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletAsync(SelectRequest req, string guid, long contactId)
        {
            // The existing filter of the request is kept and the RefGuid and ContactId conditions
            // are ANDed onto it, then stored back into req, so a reused request keeps these
            // conditions.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.RefGuid.ToString(), guid);
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), contactId);
            req.Filter(exp);
            // GetSingleAsync yields a single wallet even if several rows share this RefGuid and
            // contact.
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
            return wlist;
        }

        /// <summary>
        /// Get the Wallet entity using guid.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="guid">Guid of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletbyrefguidAsync(SelectRequest req, string guid)
        {
            // Matches on RefGuid alone, ANDed with the request's existing filter.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.RefGuid.ToString(), guid);
            req.Filter(exp);
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
            return wlist;
        }
        /// <summary>
        /// Get the Wallet entity using guid.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="guid">Guid of the organisation to be fetched.</param>
        /// <param name="contactId">contactId of the wallet to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetCouponWalletByContactIdAsync(SelectRequest req, long contactId)
        {
            // Filters only by ContactId on top of the existing filter; nothing in the condition
            // restricts the wallet type, so any single wallet of the contact can match.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), contactId);
            req.Filter(exp);
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
            return wlist;
        }
        /// <summary>
        /// Gets the list of Wallets using Reference id.
        /// </summary>
        /// <returns>The wallet guid.</returns>
        /// <param name="SelectRequest">SelectRequest.</param>
        /// <param name="refguid"> id of wallet to be fetched.</param>
        public async Task<SelectResponse<List<Galmelio.Transact.Wallets.Infos.Wallet>>> GetWalletsAsync(SelectRequest req, string refGuid)
        {
            // Returns every wallet whose RefGuid equals refGuid, within the request's existing
            // filter.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.RefGuid.ToString(), refGuid);
            req.Filter(exp);
            var objlist = await base.GetListAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
            return objlist;
        }

        /// <summary>
        /// Gets the list of Wallets using Reference id.
        /// </summary>
        /// <returns>The wallet guid.</returns>
        /// <param name="SelectRequest">SelectRequest.</param>
        /// <param name="refguid"> id of wallet to be fetched.</param>
        public async Task<SelectResponse<List<Galmelio.Transact.Wallets.Infos.Wallet>>> GetWalletsByRefguidAndContactIdAsync(SelectRequest req, string refGuid, long contactId)
        {
            // Like GetWalletsAsync, narrowed further to one contact.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.RefGuid.ToString(), refGuid);
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), contactId);
            req.Filter(exp);
            var objlist = await base.GetListAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
            return objlist;
        }

        /// <summary>
        /// Get the Wallet entity using Wallet id.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="id">Wallet id of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        [SelectMethod(ApiName = "getwalletamount", AppName = "transact", Description = "getwalletvaluebycontactid", UniqueName = "Galmelio_Transact_Wallets_GetWalletAmount", MethodName = "getwalletamount", ModuleName = "wallets", PackageName = "galmelio", ParamName1 = "contactid")]
        public async Task<Unibase.Platform.Data.SelectResponse<Wallet>> GetWalletAmountAsync(SelectRequest srequest, long contactId)
        {
            //combining contactId->orgContactId with orgContactId
            var orgcontactmanager = DependencyConfig.Resolve<IOrgContactManager>();
            // The organisation contact linked to the given contact is looked up so the query can
            // cover wallets of both the organisation and the contact itself.
            var orgdata = await orgcontactmanager.GetOrgContactAsync(srequest, contactId);
            var orgContactId = orgdata.Result.OrgId;
            // Joins wallets to contacts, keeps rows with refguid '0', and limits contacts to the
            // organisation id and the given contact id. The returned walletvalue column is the
            // remaining balance: a stored walletvalue of 1000 with consumedvalue 250 yields 750.
            var selectsql = "select c.contactid, c.contactname,w.consumedvalue,w.walletid,(w.walletvalue-w.consumedvalue) as walletvalue from  galmeliotransact_wallets w inner join galmeliocrm_contacts c on w.contactid=c.contactid where  w.refguid ='0' and c.contactid in(' " + orgContactId.ToString() + "','" + contactId.ToString() + "')";
            // The raw SQL text is wrapped as the source of a Select with all its columns.
            Select sqlquery = new Select().FromQuery(selectsql).AllColumns();
            // The parameter list stays empty because both ids are already part of the SQL text.
            var parameter = new List<Unibase.Data.Parameter>();
            var dt = await base.GetDataTableAsync(srequest, sqlquery, parameter);
            var info = new Wallet();

            // Only the first row is read. The query has no ORDER BY, so when both the organisation
            // and the contact have a matching wallet, the row used is the one the database returns
            // first.
            if (dt.Rows.Count > 0)
            {
                info.WalletValue = Convert.ToDecimal(dt.Rows[0]["walletvalue"]);
                info.WalletId = Convert.ToInt64(dt.Rows[0]["walletid"]);
            }
            else
            {
                // With no matching wallet the method returns null rather than a response object,
                // so callers must check for null before reading Result.
                return null;
            }
            // Only WalletValue, which holds the remaining balance, and WalletId are filled; every
            // other field of the returned wallet keeps its default.
            var responseResult = new Unibase.Platform.Data.SelectResponse<Wallet>
            {
                Result = info
            };
            return responseResult;

        }


        /// <summary>
        /// Get the Wallet entity using Wallet id.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="id">Wallet id of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletAsync(SelectRequest req, long id)
        {
            // Adds a WalletId condition to the existing filter; the save methods use this to
            // re-read a row right after saving it.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.WalletId.ToString(), id);
            req.Filter(exp);

            return await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);
        }
        /// <summary>
        /// Get the Wallet entity using Reference id.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="id">Wallet Refid of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletByRefidAsync(SelectRequest req, long id)
        {
            // The id is matched against ContactId, not against a reference column, within the
            // existing filter.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), id);
            req.Filter(exp);
            return await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(req);

        }
        /// <summary>
        /// Sets the status of a stored wallet and returns a message chosen by the new status id.
        /// </summary>
        public async Task<ActionResponse<Wallet>> UpdateWalletStatusAsync(ActionRequest request, long walletId, int statusId)
        {
            SelectRequest sRequest = SelectRequest.FromRequest(request);

            // The wallet is looked up through the info query before any transaction opens; if it
            // is not found, nothing is changed.
            var walletinfo = await GetWalletAsync(sRequest, walletId);
            string msg = "";
            if (walletinfo.Result != null)
            {
                using (var requestTrans = await request.BeginTransactionAsync())
                {
                    var entity = await _repository.GetAsync<WalletEntity>(sRequest, walletId);
                    // Only statusid is changed on the loaded entity; all other columns keep their
                    // stored values.
                    entity.statusid = statusId;

                    var result = await _repository.SaveAsync(request, entity);

                    if (walletinfo.Result != null)
                    {
                        if (requestTrans.StartedLocal)
                            await request.CommitTransactionAsync();
                        // Status 2 gives "Wallet Added Back" and 3 gives "Wallet Moved to Deleted
                        // State"; any other id leaves the message empty.
                        if (statusId == 2)
                            msg = "Wallet Added Back";
                        else if (statusId == 3)
                            msg = "Wallet Moved to Deleted State";
                    }

                }
            }
            // A success response with no result is returned in every case, including when the
            // wallet was not found, and then the message is empty.
            return ActionResponse<Wallet>.CreateSuccessResponse(msg, null);
        }

        /// <summary>
        /// Save wallet payouts entity saved into the database.
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="obj">Wallet object.</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse<WalletPayout>> SaveWalletPayoutsAsync(ActionRequest request, Galmelio.Transact.Wallets.Requests.Wallet obj, List<Galmelio.Transact.Wallets.Requests.WalletPayout> obj1)
        {
            // The wallet is saved first so that its id can be stamped onto every payout; isHidden
            // is passed as false.
            var result = await SaveWalletAsync(request, obj,false);
            var walletid = result.Result.WalletId;
            // Each payout is given the new wallet id and saved through SavePayoutAsync, which
            // opens or joins a transaction on the same request.
            foreach (var item in obj1)
            {
                item.WalletId = walletid;
                ActionResponse<WalletPayout> payoutresult = await SavePayoutAsync(request, item);

            }

            // The per-payout responses are not inspected; the method reports success once the loop
            // finishes.
            return ActionResponse<WalletPayout>.CreateSuccessResponse("Payout Saved Successfully");

        }


        /// <summary>
        /// Save Payout entity saved into the database.
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="obj">Payout object.</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse<WalletPayout>> SavePayoutAsync(ActionRequest request, Galmelio.Transact.Wallets.Requests.WalletPayout obj)
        {
            // Validation runs before any transaction opens; a failed validation returns error code
            // "2" without touching the database.
            ActionResponse validateResult = obj.Validate(request);
            if (validateResult.Status == ResponseStatus.Error)
                return ActionResponse<WalletPayout>.CreateErrorResponse("2", "walletpayout not saved");

            WalletPayoutEntity entity;
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest rrequest = SelectRequest.FromRequest(request);

                // WalletPayoutId 0 inserts a new payout; any other id loads and overwrites the
                // stored one.
                if (obj.WalletPayoutId == 0)
                {
                    entity = new WalletPayoutEntity();
                    entity.__IsNewEntity = true;
                }

                else
                {
                    entity = await _repository.GetAsync<WalletPayoutEntity>(rrequest, obj.WalletPayoutId);
                }
                // All listed fields are copied from the request, so an update replaces every one
                // of them.
                entity.PlanId = obj.PlanId;
                entity.InvoiceItemId = obj.InvoiceItemId;
                entity.ItemId = obj.ItemId;
                entity.Notes = obj.Notes;
                entity.WalletId = obj.WalletId;
                entity.WalletValue = obj.WalletValue;
                entity.TaxAmount = obj.TaxAmount;
                entity.TaxGroupId = obj.TaxGroupId;
                entity.ManufacturingTotalPoints = obj.ManufacturingTotalPoints;
                entity.MarketingTotalPoints = obj.MarketingTotalPoints;
                entity.PayoutRequestId = obj.PayoutRequestId;
                entity.PayoutDate = obj.PayoutDate;
                entity.BaseValue = obj.BaseValue;
                entity.IncentiveValue = obj.IncentiveValue;
                entity.LuckyCouponValue = obj.LuckyCouponValue;
                entity.DiscountValue = obj.DiscountValue;
                entity.tabretantionpercent = obj.tabretantionpercent;
                entity.tabretantionvalue = obj.tabretantionvalue;
                entity.nettabvalue = obj.nettabvalue;
                entity.invoiceid = obj.invoiceid;
                entity.statusid = obj.StatusId;
                entity.Isreturn = obj.Isreturn;

                // As in the wallet saves, success is judged from the entity's __Id rather than
                // from the returned result.
                var result = await _repository.SaveAsync(request, entity);

                if (entity.__Id != 0)
                {
                    var info = new SelectResponse<WalletPayout>();
                    // The saved payout is re-read by its new id through GetPayoutAsync before the
                    // commit, so the response carries the info shape.
                    info = await GetPayoutAsync(rrequest, entity.__Id);
                    var vinfo = info.Result;
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<WalletPayout>.CreateSuccessResponse("Wallet Pay out saved successfully", vinfo);


                }
                else
                {
                    // A zero __Id rolls back a locally opened transaction and returns error code
                    // "1".
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();

                    return ActionResponse<WalletPayout>.CreateErrorResponse("1", "Wallet Payout failed");
                }
            }
        }

        /// <summary>
        /// Create or Update the WalletPayoutRequest entity saved into the database.
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="obj">WalletPayoutRequest object.</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse<WalletPayoutRequest>> SaveWalletPayoutRequestAsync(ActionRequest request, Galmelio.Transact.Wallets.Requests.WalletPayoutRequest obj)
        {
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest selectRequest = SelectRequest.FromRequest(request);
                // Defaults used when no series applies: an empty code and series id 0.
                var code = "";
                long seriesId = 0;

                WalletPayoutRequestEntity entity;
                // Only a new payout request (PayoutRequestId 0) looks up a series and may generate
                // a code.
                if (obj.PayoutRequestId == 0)
                {
                    var appManager = DependencyConfig.Resolve<IAppManager>();
                    var _seriesManager = DependencyConfig.Resolve<global::Unibase.Platform.Series.Managers.ISeriesManager>();

                    // The series is found through the installed app with this unique id.
                    var InstalledAppinfo = await appManager.GetInstalledAppAsync(selectRequest, "Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest");
                    // If the installed app lookup returns null, series handling is skipped and the
                    // new request is saved with an empty code and series id 0.
                    if (InstalledAppinfo != null)
                    {
                        var appkeyid = InstalledAppinfo.Result.AppKeyId;
                        var installedappid = InstalledAppinfo.Result.InstalledAppId;

                        // The series linked to the installed app and its app key supplies the
                        // series id, which is stored even when no code is generated.
                        var seriesInfo = await _seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(selectRequest, installedappid, appkeyid);
                        seriesId = seriesInfo.Result.SeriesId;
                        // A code is generated only for Finance requests or when IsSeriesForCredit
                        // is set; any other new request keeps an empty code but still records the
                        // series id.
                        if (obj.RequestType == PaymentRequestType.Finance || (obj.IsSeriesForCredit))
                        {
                            var generateSeries = new Unibase.Platform.Series.Requests.GenerateSeries
                            {
                                SeriesId = seriesId,
                                SeriesColumnName = "code",
                                TableName = "galmeliotransact_payoutrequest",
                                TransactionDate = DateTime.Now
                            };
                            // The code is drawn for the code column of the payout request table,
                            // dated with the current local time.
                            var seriesinfo = await _seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                            if (seriesinfo.Status == Unibase.Platform.Data.ResponseStatus.Error)
                            {
                                // A series error returns before the entity is created or saved.
                                return ActionResponse<WalletPayoutRequest>.CreateErrorResponse("error", seriesinfo.Message.ToString());
                            }
                            code = seriesinfo.Result.SeriesCode;
                        }
                    }

                    entity = new WalletPayoutRequestEntity();
                    entity.__IsNewEntity = true;
                }
                else
                {
                    // On update the stored code and series id are reused, so an existing payout
                    // request never gets a new number.
                    entity = await _repository.GetAsync<WalletPayoutRequestEntity>(selectRequest, obj.PayoutRequestId);
                    code = entity.code;
                    seriesId = entity.seriesid;
                }

                // Every listed field, including the journal and payment details below, is
                // overwritten from the request; fields the caller leaves unset are stored with
                // their default values.
                entity.ContactId = obj.ContactId;
                entity.WalletId = obj.WalletId;
                entity.RedeemValue = obj.RedeemValue;
                entity.WalletValue = obj.WalletValue;
                entity.PayoutRequestDate = obj.PayoutRequestDate;
                // The request type enum is stored as its integer value.
                entity.RequestType = (int)obj.RequestType;
                entity.StageId = obj.StageId;
                entity.code = code;
                entity.seriesid = seriesId;
                //journal details
                entity.CreditNoteDate = obj.CreditNoteDate;
                entity.CreditNoteNumber = obj.CreditNoteNumber;
                entity.VoucherId = obj.VoucherId;
                entity.PaymentDocumentNo = obj.PaymentDocumentNo;
                entity.PaymentTxtno = obj.PaymentTxtno;
                entity.PaymentPostingDate = obj.PaymentPostingDate;
                entity.PaymentDate = obj.PaymentDate;
                entity.PaymentAmount = obj.PaymentAmount;
                entity.Description = obj.Description;

                var result = await _repository.SaveAsync(request, entity);


                if (entity.__Id != 0)
                {
                    var info = new SelectResponse<WalletPayoutRequest>();
                    // The saved request is re-read by its id before the commit so the response
                    // holds the info shape.
                    info = await GetPayoutRequestByIdAsync(selectRequest, entity.__Id);
                    var vinfo = info.Result;

                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                    return ActionResponse<WalletPayoutRequest>.CreateSuccessResponse("Payout Request saved successfully", vinfo);
                }
                else
                {
                    // A zero __Id rolls back a locally opened transaction and returns error code
                    // "1".
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<WalletPayoutRequest>.CreateErrorResponse("1", "Payout Request Failed");
                }
            }
        }

        /// <summary>
        /// Get the WalletPayoutRequest entity using date, contactId and RequestType.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="date">PayoutRequestDate of the WalletPayoutRequest to be fetched.</param>
        /// <param name="contactId">contactId of the WalletPayoutRequest to be fetched.</param>
        /// <param name="requestype">requestType of the WalletPayoutRequest to be fetched.</param> 
        /// <returns>Selected Response.</returns>
        public async Task<SelectResponse<WalletPayoutRequest>> GetPayoutRequestAsync(SelectRequest req, DateTime payoutRequestDate, long contactId, int requestType)
        {
            // The date is formatted as year/month/day and compared with the request date column
            // cast to a date through the ::date suffix, so a request made at any time on that day
            // matches.
            string payoutrequestDate = payoutRequestDate.ToString("yyyy/MM/dd");
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.ContactId.ToString(), contactId);
            // The contact, request type and date conditions are all ANDed onto the existing
            // filter.
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.requesttype.ToString(), requestType);
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.payoutrequestdate.ToString() + "::date", payoutrequestDate);
            req.Filter(exp);
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.WalletPayoutRequest>(req);
            return wlist;
        }
        /// <summary>
        /// Get the WalletPayoutRequest  entity using PayoutRequestId.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="payoutRequestId">payoutRequestId of the WalletPayoutRequest to be fetched.</param>
        /// <returns>Selected response.</returns> 
        public async Task<SelectResponse<WalletPayoutRequest>> GetPayoutRequestByIdAsync(SelectRequest req, long payoutRequestId)
        {
            // Matches a single payout request by its id; SaveWalletPayoutRequestAsync uses this
            // for its re-read.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.PayoutRequestId.ToString(), payoutRequestId);
            req.Filter(exp);
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.WalletPayoutRequest>(req);
            return wlist;
        }
        /// <summary>
        /// Get the WalletPayoutRequest entity using code.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="code">code of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<WalletPayoutRequest>> GetPayoutRequestAsync(SelectRequest sRequest, string code)
        {
            // Matches on the Code column; UpdatePayoutRequestFromSPRAsync passes the submission
            // number here.
            var exp = sRequest.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.Code.ToString(), code);
            sRequest.Filter(exp);
            var wPayoutInfo = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.WalletPayoutRequest>(sRequest);
            return wPayoutInfo;
        }
        /// <summary>
        /// Get the WalletPayoutRequest  entity using VersionGuid.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="versionGuId">VersionGuId of the WalletPayoutRequest to be fetched.</param>
        /// <returns>Selected response.</returns> 
        public async Task<SelectResponse<WalletPayoutRequest>> GetPayoutRequestByGuidAsync(SelectRequest req, string versionGuId)
        {
            // Matches on VersionGuid within the existing filter.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.VersionGuid.ToString(), versionGuId);
            req.Filter(exp);
            var wlist = await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.WalletPayoutRequest>(req);
            return wlist;
        }
        /// <summary>
        /// Wallet Payouts Delete entity saved into the database.
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="offerId">Wallet id .</param>
        /// <param name="contactID">Wallet's contact id .</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse<WalletPayout>> DeleteWalletPayOutsByOfferAsync(ActionRequest request, long offerId, long contactId)
        {
            var srequest11 = new SelectRequest(request.Transaction) { Identity = request.Identity };
            // This select request supplies the database connection used for the raw delete
            // statements.
            SelectRequest srequest = SelectRequest.FromRequest(request);
            var connection = GetConnectionAsync(srequest);
            //sql query  for the getting  walletid . As we pass the offerid from the returnevent ,based on OfferId we get the versionguids. 
            //using the versionguid we get the walletid
            //we pass the walletid and contactid and delete from the walletpayouts table

            if (contactId != 0)
            {
                // With a contact id, only payouts of that contact's wallets are deleted, and only
                // for wallets whose refguid equals the versionguid of the given offer.
                var sql2 = "delete " +
                   " from galmeliotransact_walletpayouts " +
                    " where walletid in" +
                    " (select walletid from galmeliotransact_wallets where refguid=(select versionguid from galmeliotransact_offers where offerid = " + offerId.ToString() + ") and contactid =" + contactId.ToString() + ")";
                // ExecuteScalarAsync runs the delete statement; its returned value is not used.
                var result2 = await _dbContext.ExecuteScalarAsync<string>(connection, sql2, InstructionType.Text);

            }
            else
            {
                var exp = srequest.Filter();
                // With contact id 0, payouts of every wallet whose refguid equals the offer's
                // versionguid are deleted, whatever the contact.
                var sql = "delete" +
                  " from galmeliotransact_walletpayouts " +
                   " where walletid in" +
                   " (select walletid from galmeliotransact_wallets where refguid=(select versionguid from galmeliotransact_offers where offerid = " + offerId.ToString() + "))";
                var result = await _dbContext.ExecuteScalarAsync<string>(connection, sql, InstructionType.Text);

            }
            // Success is reported however many rows, including none, were deleted.
            return ActionResponse<WalletPayout>.CreateSuccessResponse("Wallet payouts deleted successfully.", null);

        }
        /// <summary>
        /// Get the Payout entity using Payout id.
        /// </summary>
        /// <param name="req">Specifies the request parameters.</param>
        /// <param name="id">Payout id of the organisation to be fetched.</param>
        /// <returns>Selected response.</returns> .
        public async Task<SelectResponse<WalletPayout>> GetPayoutAsync(SelectRequest req, long id)
        {
            // Matches a single payout by WalletPayoutId; SavePayoutAsync uses this to re-read a
            // saved payout.
            var exp = req.Filter();
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayout.Property.WalletPayoutId.ToString(), id);
            req.Filter(exp);
            return await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.WalletPayout>(req);

        }
        /// <summary>
        /// Gets the Wallet using ContactId and walletGroupId.
        /// </summary>
        /// <returns>The contactId and groupName.</returns>
        /// <param name="SelectRequest">SelectRequest.</param>
        /// <param name="refId"> id of wallet to be fetched.</param>
        /// <param name="walletGroupId"> walletGroupId of wallet to be fetched.</param>
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletByContactIdAndGroupIdAsync(SelectRequest sRequest, long contactId, long walletGroupId)
        {
            // A zero contact or group id returns null instead of a response object.
            if (contactId == 0 || walletGroupId == 0)
                return null;

            // The group id is matched against the WalletTypeId column.
            var exp = Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), contactId) & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.WalletTypeId.ToString(), walletGroupId);

            // The request may carry no filter yet; in that case the new conditions become the
            // whole filter instead of being ANDed onto a null.
            exp = sRequest.Filter() == null ? exp : sRequest.Filter() & exp;

            sRequest.Filter(exp);

            return await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(sRequest);
        }
        /// <summary>
        /// Gets the Wallet using ContactId and walletGroupName.
        /// </summary>
        /// <returns>The contactId and groupName.</returns>
        /// <param name="SelectRequest">SelectRequest.</param>
        /// <param name="refId"> id of wallet to be fetched.</param>
        /// <param name="walletGroupName"> walletGroupName of wallet to be fetched.</param>
        public async Task<SelectResponse<Galmelio.Transact.Wallets.Infos.Wallet>> GetWalletByContactIdAndGroupNameAsync(SelectRequest sRequest, long contactId, string walletGroupName)
        {
            // A zero contact id or an empty or null group name returns null instead of a response
            // object.
            if (contactId == 0 || string.IsNullOrEmpty(walletGroupName))
                return null;
            var exp = Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.ContactId.ToString(), contactId) & Exp.Eq(Galmelio.Transact.Wallets.Infos.Wallet.Property.WalletGroupName.ToString(), walletGroupName);

            // As in the group id lookup, a missing filter is replaced by the new conditions,
            // otherwise they are ANDed onto it.
            exp = sRequest.Filter() == null ? exp : sRequest.Filter() & exp;

            sRequest.Filter(exp);

            return await base.GetSingleAsync<Galmelio.Transact.Wallets.Infos.Wallet>(sRequest);
        }

        [SelectMethod(ApiName = "get payoutrequestsubmissionallstagesbyinstalledappid", ParamName1 = "stagename", AppName = "transact", Description = "get payoutrequest submission all stages by installedappid ", UniqueName = "galmelio_wallets_payoutrequest_payoutrequestsubmissionallstagesbyinstalledappid", MethodName = "getpayoutrequestsubmissionstages", ModuleName = "wallets", PackageName = "galmelio")]
        public async Task<SelectResponse<List<Stage>>> GetPayoutRequestSubmissionStagesAsync(SelectRequest request, string stageName)
        {
            // The stages are resolved through the installed payout request app, found by its
            // unique id among all installed apps.
            var appmanager = DependencyConfig.Resolve<IAppManager>();

            var appinfo = await appmanager.GetInstalledAppsAsync(request);
            var appinstalledresult = appinfo.Result.Find(x => x.UniqueId == "Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest");
            // The installed app is loaded again by its id to get its full info before the stage
            // query.
            var appinstalledappInfo = await appmanager.GetInstalledAppAsync(request, appinstalledresult.InstalledAppId);


            var stageManager = DependencyConfig.Resolve<IStageManager>();

            // All stages of that installed app are returned as they are; stageName takes no part
            // in the query.
            var stageInfo = await stageManager.GetStagesAsync(request, appinstalledappInfo.Result.InstalledAppId);
           
            return stageInfo;
        }

        [SelectMethod(ApiName = "get payoutrequestsubmissionallstages", ParamName1 = "stageid", AppName = "transact", Description = "get payoutrequest submission all stages data ", UniqueName = "galmelio_transact_payoutrequest_getpayoutrequestsubmissionallstages", MethodName = "getpayoutrequestsubmissionstagewisedata", ModuleName = "wallets", PackageName = "galmelio", ParamName2 = "page", ParamName3 = "rows")]
        public async Task<SelectResponse<WalletPayoutRequest.PagedList>> GetPayoutRequestSubmissionStageWiseDataAsync(SelectRequest request, long stageId, int page, int rows)
        {
          
            var exp = request.Filter();

            // The stage condition is ANDed onto the request's existing filter.
            exp = exp & Exp.Eq(Galmelio.Transact.Wallets.Infos.WalletPayoutRequest.Property.StageId.ToString(), stageId);


            var selectres = new SelectResponse<WalletPayoutRequest.PagedList>();
            var pagedlist = new WalletPayoutRequest.PagedList();
          

            // Paging is set in the request settings and again through SetPaging, and rows are
            // sorted by createddate, newest first.
            request.GetSettings().PageIndex = page;
            request.GetSettings().PageSize = rows;
            request.SortBy(new Unibase.Data.Sorting.SortList() { new Unibase.Data.Sorting.Sort("createddate", SortOrder.Descending) });
            request.SetPaging(page, rows);

            request.Filter(exp);
            // The query runs with the page, sort and filter set above, so list holds only the
            // requested page.
            var list = await base.GetListAsync<WalletPayoutRequest>(request);

            // Each payout request becomes a grid row keyed by PayoutRequestId; the cell order is
            // id, code, contact name, stage name, stage id, redeem value and request date, and
            // consumers read cells by this position.
            var resultrows =
                   list.Result.Select(
                       cpnlist => new WalletPayoutRequest.PagedRow
                       {
                           Id = cpnlist.PayoutRequestId,
                           Cells = new[]
                            {
                                cpnlist.PayoutRequestId.ToString(),
                                cpnlist.Code,
                                cpnlist.ContactName,
                                cpnlist.StageName,
                                cpnlist.StageId.ToString(),
                                cpnlist.RedeemValue.ToString(),
                                cpnlist.PayoutRequestDate.ToString()
                            }
                       }).ToList();

            pagedlist._rows = resultrows;
            // The total comes from the query's TotalRecords rather than the row count, so the
            // pager knows how many records exist across all pages.
            pagedlist._totalRecords = Convert.ToInt32(list.TotalRecords);

            selectres.Result = pagedlist;

            return selectres;

        }

        [ActionMethod(ApiName = "payoutrequest submisson stage changed", AppName = "transact", Description = "payoutrequest submisson stage changed", UniqueName = "galmelio_transact_wallets_payoutrequestsubmissonstagechanged", MethodName = "payoutrequestsubmissonstagechanged", ModuleName = "wallets", PackageName = "galmelio")]
        public async Task<ActionResponse> PayoutRequestSubmissonStageChangedAsync(ActionRequest request, List<ExpandoObject> obj)
        {
            // One transaction covers every item, so a failure partway rolls back the stage changes
            // already made for earlier items when this method opened the transaction.
            using (var requestTrans = await request.BeginTransactionAsync())
            {
                SelectRequest sRequest = SelectRequest.FromRequest(request);

                for (int i = 0; i < obj.Count; i++)
                {
                    // Each item is read as a dictionary; the keys PayoutRequestId and
                    // StageStatusName must be present, or the indexer throws.
                    IDictionary<string, dynamic> data = obj[i];
                    long payoutRequestId = Convert.ToInt64(data["PayoutRequestId"].ToString());
                    var stageStatusName = data["StageStatusName"].ToString();
                    // The stage id is looked up in the stage info view by its stage status name.
                    var selectreq = new Select().AllColumns().From("vw_unibase_stageinfo").Where("stagestatusname", stageStatusName);
                    var getstateidquery = new List<Unibase.Data.Parameter>
                        {
                            new Unibase.Data.Parameter("@stagestatusname", stageStatusName)
                        };

                    var getstateid = await GetDataTableAsync(sRequest, selectreq, getstateidquery);
                    var stageid = 0L;
                    // An item whose status name matches no stage is skipped without an error, and
                    // the loop moves on.
                    if (getstateid != null)
                    {
                        if (getstateid.Rows.Count != 0)
                        {
                            // The first matching row supplies the stage id.
                            stageid = Convert.ToInt64(getstateid.Rows[0]["stageid"].ToString());
                            var metaValues = new Dictionary<string, object>();
                            metaValues.Add("stageid", stageid);

                            // These options update only the stageid column of the existing payout
                            // request row with this id, since IsNewEntity is false and only that
                            // one value is passed.
                            var entityOptions = new EntityOptions
                            {
                                IsIdentity = true,
                                IsNewEntity = false,
                                TableName = "galmeliotransact_payoutrequest",
                                PkColumn = "payoutrequestid",
                                IsExcludeFromAudit = false,
                                Id = payoutRequestId
                            };

                            var metaResult = await _repository.SaveAsync(request, entityOptions, metaValues);

                            // The first failed update rolls back a locally opened transaction and
                            // returns error code "417".
                            if (metaResult.Status == ResponseStatus.Error)
                            {
                                if (requestTrans.StartedLocal)
                                    await request.RollbackTransactionAsync();
                                return ActionResponse.CreateErrorResponse("417", "Failed to update coupon submission's stage ");
                            }
                        }
                    }
                }

                // Commit happens only after every item has been processed.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
            }
            return ActionResponse.CreateSuccessResponse("payoutrequest submission's stage changed successfully");
        }

        /// <summary>
        /// Update Payout Request by  approved/denied/settled
        /// </summary>
        /// <param name="request">Specifies the request parameters.</param>
        /// <param name="submissionNo">Submission No</param>
        /// <param name="paymentType">Payment Type</param>
        /// <returns>ActionResponse</returns>
        public async Task<ActionResponse> UpdatePayoutRequestFromSPRAsync(ActionRequest request, string submissionNo, string paymentType, string voucherNo,string refNo)
        {
            // Moves a payout request, found by its submission number, to the stage matching the
            // payment type and stores the journal details from the given voucher and reference
            // numbers. No transaction is opened here; the stage change and the save each handle
            // their own.
            var sRequest = SelectRequest.FromRequest(request);
            // An empty or null submission number is rejected with code "417" before any lookup.
            if (string.IsNullOrEmpty(submissionNo))
                return ActionResponse.CreateErrorResponse("417", "Submission number can't be empty.");

            var appmanager = DependencyConfig.Resolve<IAppManager>();
            var voucherManager = DependencyConfig.Resolve<IVoucherManager>();

            // The payout request stages belong to this installed app.
            var appinstalledappInfo = await appmanager.GetInstalledAppAsync(sRequest, "Galmelio_Extension_Transact_PayoutRequest_App_PayoutRequest");

            var stageManager = DependencyConfig.Resolve<IStageManager>();

            var stageStatusName = "";
            if (string.IsNullOrEmpty(paymentType))
                return ActionResponse.CreateErrorResponse("417", "PaymentType can't be empty");

            // "Credit Note" maps to the authenticcreditnoteissued status and "Payment" to
            // authenticpaymentsuccessful; any other payment type leaves the status empty and is
            // rejected as invalid below.
            if (paymentType == "Credit Note")
                stageStatusName = "authenticcreditnoteissued";
            else if (paymentType == "Payment")
                stageStatusName = "authenticpaymentsuccessful";

            if (string.IsNullOrEmpty(stageStatusName))
                return ActionResponse.CreateErrorResponse("417", "Invalid payment type");

            // The target stage is looked up within the installed app by its status name.
            var stageInfo = await stageManager.GetStageByStageStatusAsync(sRequest, appinstalledappInfo.Result.InstalledAppId, stageStatusName);

            if (stageInfo.Result != null)
            {
                // A fresh request object is built, so SaveWalletPayoutRequestAsync overwrites
                // every field; only the values copied below and the journal details survive.
                var payoutReqObj = new Galmelio.Transact.Wallets.Requests.WalletPayoutRequest();
                // The submission number is matched against the payout request code.
                var payoutReqresult = await GetPayoutRequestAsync(sRequest, submissionNo);
                var payoutReqInfo = payoutReqresult.Result;

                if (payoutReqInfo != null)
                {
                    //Change Stage
                    var stageChangeReq = new ChangeStage
                    {
                        VersionGuid = payoutReqInfo.VersionGuid,
                        StageId = stageInfo.Result.StageId,
                        InstalledAppId = appinstalledappInfo.Result.InstalledAppId,
                        OldStageId = payoutReqInfo.StageId
                    };

                    // The stage change, carrying the old and the new stage id, is made before the
                    // save and its response is not inspected.
                    var chagedStageInfo = await stageManager.ChangeStageAsync(request, stageChangeReq);

                    // Setting PayoutRequestId makes SaveWalletPayoutRequestAsync take its update
                    // path, which keeps the stored code and series id.
                    payoutReqObj.PayoutRequestId = payoutReqInfo.PayoutRequestId;
                    payoutReqObj.StageId = stageInfo.Result.StageId;
                    payoutReqObj.ContactId = payoutReqInfo.ContactId;
                    payoutReqObj.WalletId = payoutReqInfo.WalletId;
                    payoutReqObj.RedeemValue = payoutReqInfo.RedeemValue;
                    payoutReqObj.WalletValue = payoutReqInfo.WalletValue;
                    payoutReqObj.PayoutRequestDate = payoutReqInfo.PayoutRequestDate;
                    payoutReqObj.RequestType = payoutReqInfo.RequestType;
                    //journal details

                    var vInfo = await voucherManager.GetJournalAsync(sRequest, voucherNo);

                    // Journal details are filled only when the voucher journal is found; otherwise
                    // they stay unset and the save clears them.
                    if (vInfo.Result != null)
                    {
                        // For a credit note, the credit note date, number and voucher id come from
                        // the voucher journal.
                        if (paymentType == "Credit Note")
                        {
                            payoutReqObj.CreditNoteDate = vInfo.Result.JournalDate;
                            payoutReqObj.CreditNoteNumber = vInfo.Result.JournalNo;
                            payoutReqObj.VoucherId = vInfo.Result.JournalId;
                        }
                        else if (paymentType == "Payment")
                        {
                            // For a payment, a second journal is looked up by refNo and supplies
                            // the payment document, transaction number and dates.
                            var pInfo = await voucherManager.GetJournalByRefNoAsync(sRequest,refNo);
                            if (pInfo != null) {
                                // The credit note fields still come from the voucher journal, and
                                // the payment amount is the voucher journal's total, not an amount
                                // from the refNo journal.
                                payoutReqObj.CreditNoteDate = vInfo.Result.JournalDate;
                                payoutReqObj.CreditNoteNumber = vInfo.Result.JournalNo;
                                payoutReqObj.VoucherId = vInfo.Result.JournalId;
                                payoutReqObj.PaymentDocumentNo = pInfo.Result.RemoteId;
                                payoutReqObj.PaymentTxtno = pInfo.Result.RefNo;
                                payoutReqObj.PaymentPostingDate = pInfo.Result.RefDate;
                                payoutReqObj.PaymentDate = pInfo.Result.JournalDate;
                                payoutReqObj.PaymentAmount = vInfo.Result.TotalAmount;
                            }
                        }
                    }

                    // The update goes through SaveWalletPayoutRequestAsync, which joins or opens a
                    // transaction on the same request.
                    var walletPayoutResult = await SaveWalletPayoutRequestAsync(request, payoutReqObj);

                    // A failed save returns code "417"; the stage change made above has already
                    // been issued.
                    if (walletPayoutResult.Status == ResponseStatus.Error)
                        return ActionResponse.CreateErrorResponse("417", "Failed to update PayoutRequest");

                    return ActionResponse.CreateSuccessResponse("PayoutRequest updated successfully", walletPayoutResult.Result);
                }
                // Reached when no payout request has this submission number.
                return ActionResponse.CreateErrorResponse("417", "Failed to update PayoutRequest");
            }
            // Reached when the installed app has no stage with the mapped status name.
            return ActionResponse.CreateErrorResponse("417", "Failed to update PayoutRequest");
        }



    }
}
