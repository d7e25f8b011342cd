/*
 * Posts a voucher for one order adjustment. It reads the adjustment's organization and the
 * absolute sum of its item amounts, finds that contact's ledger, and draws a code from the vlog
 * app's numbering series. It then inserts a galmeliotransact_vlog header, one credit entry per
 * item and one debit entry against the ledger set for the caller's branch. All writes share the
 * request transaction opened in ExecuteAsync, and any exit on error rolls it back when this method
 * started it. The other members are fixed metadata that the form-action framework reads to
 * identify this provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Reflection.Metadata;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Managers;
using CoreFM = Unibase.Platform.Forms;
using Unibase.Data.Sql;
using Unibase.Data.Enums;
using Unibase.Data;
using Unibase.Platform.Data;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Series.Managers;
using UnibasePlatformSeriesRequest = Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Payments.ActionProviders
{
    /// <summary>
    /// This form action posts one voucher per order adjustment. It writes a header, credit lines
    /// for the items and one balancing debit to the branch ledger, all in a single transaction.
    /// </summary>
    public class VlogEntryPostActionProviders: CoreFM.Providers.BaseFormActionProvider, CoreFM.Providers.IFormActionProvider
    {
        public string ControllerClass => "Galmelio.Transact.Providers.ActionProviders.Payments.VlogEntryPostActionProviders";

        public string FormActionName => "VlogEntry Post ActionProvider";

        public string Description => "VlogEntry Post ActionProvider";

        public Unibase.Platform.Keys.UniqueKey UniqueId { get { return Actions.VlogEntryPostActionProviders; } }

        public int ActionType {
            get {
                return 2;
            }
        }

        /// <summary>
        /// Reads orderadjustmentid, refdate and secondledgerid from the nested RequestObj
        /// dictionary. A missing key leaves 0, or the current local time for the date. On success
        /// it returns the request object unchanged with the provider's default primary key, not the
        /// ids of the inserted rows.
        /// </summary>
        public async Task<ActionResponse<CoreFM.Providers.FormActionResponse>> ExecuteAsync(ActionRequest request, CoreFM.Providers.FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            SelectRequest sRequest = SelectRequest.FromRequest(request);
            ExpandoObject obj = providerObject.RequestObject;
            List<CoreFM.Requests.DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
			ILedgerManager Ledgermanager = Unibase.Dependency.DependencyConfig.Resolve<ILedgerManager>();
            IAppManager appManager = Unibase.Dependency.DependencyConfig.Resolve<IAppManager>();
            ISeriesManager _seriesManager = Unibase.Dependency.DependencyConfig.Resolve<ISeriesManager>();

			// Commit and rollback run only when StartedLocal is true. If an enclosing caller
			// already opened the transaction, this method leaves the final outcome to that caller.
			using (RequestTransaction requestTrans = await request.BeginTransactionAsync())
            {
                long orderadjustmentid = 0;
                long VlogId = 0;
                long ContactId = 0;
                long firstledgerid = 0;
                long secondledgerid = 0;
                var identity = request.Identity;
                DateTime vlogdate = DateTime.Now;
                IDictionary<string, object> dictObj = obj;
                // RequestObj must be present and must be a dictionary. Otherwise requestObj is
                // null and the ContainsKey call below throws before anything is written.
                var requestObj = dictObj["RequestObj"] as IDictionary<string, object>;
                if (requestObj.ContainsKey("orderadjustmentid"))
                    orderadjustmentid = Convert.ToInt64(requestObj["orderadjustmentid"].ToString());
                if (requestObj.ContainsKey("refdate"))
                    vlogdate = Convert.ToDateTime(requestObj["refdate"]);
                if (requestObj.ContainsKey("secondledgerid"))
                    secondledgerid = Convert.ToInt64(requestObj["secondledgerid"]);

                // The organization on the adjustment becomes the contact for the header and for
                // every entry line.
                Select select = new Select().Columns("orderadjustmentid", "organizationid", "stageid", "versionguid")
                    .From("galmeliotransact_orderadjustment").Where("orderadjustmentid", orderadjustmentid);
                List<Unibase.Data.Parameter> parameters = new List<Unibase.Data.Parameter>();
                parameters.Add(new Unibase.Data.Parameter("@orderadjustmentid", orderadjustmentid));
                var dt = await GetDataTableAsync(sRequest, select, parameters);
                long OrderAdjustmentId = 0;
                // With no matching adjustment, OrderAdjustmentId and ContactId stay 0, so the item
                // queries below filter on orderadjustmentid 0.
                if (dt.Rows.Count > 0)
                {
                    ContactId = Convert.ToInt64(dt.Rows[0]["organizationid"]);
                    OrderAdjustmentId = Convert.ToInt64(dt.Rows[0]["orderadjustmentid"]);
                }
                // The sum uses ABS per item, so the total is always non-negative, e.g. items of
                // 40.00 and -15.00 give 55.00; the per-item credit lines below take the same
                // absolute amounts.
                string AdjustmentsSumInfo = new Select().From("galmeliotransact_orderadjustmentitems ")
                .Where("orderadjustmentid", OrderAdjustmentId)
                .SelectSum("coalesce(ABS(adjustmentamount)::numeric(18,2), 0.00)", "adjustmentamount").ToString();
                List<Unibase.Data.Parameter> jparam = new List<Unibase.Data.Parameter>();
                jparam.Add(new Unibase.Data.Parameter("@orderadjustmentid", OrderAdjustmentId));
                // Only a positive total goes on to posting. A total of 0, for example when every
                // item is 0.00, takes the No Adjustments Found branch and writes nothing.
                decimal TotalAmount = await _dbContext.ExecuteScalarAsync<decimal>(GetConnectionAsync(request), AdjustmentsSumInfo, InstructionType.SqlQuery, jparam);
                if (TotalAmount > 0)
                {
                    // The contact's ledger becomes firstledgerid, and every credit line posts to
                    // it. If no ledger is found, firstledgerid stays 0 and posting continues
                    // anyway.
                    var ledgerInfo = await Ledgermanager.GetLedgerByContactIdAsync(sRequest, ContactId);
                    if (ledgerInfo.Result != null)
                    {
                        firstledgerid = ledgerInfo.Result.LedgerId;
                    }
                    Select Qry = new Select().AllColumns()
                        .From("galmeliotransact_orderadjustmentitems")
                            .Where("orderadjustmentid", OrderAdjustmentId);
                    List<Unibase.Data.Parameter> param = new List<Unibase.Data.Parameter>();
                    param.Add(new Unibase.Data.Parameter("@orderadjustmentid", OrderAdjustmentId));
                    // dt1 holds one row per item. Each row yields one credit line whose refid is
                    // that row's orderadjustmentitemid.
                    var dt1 = await GetDataTableAsync(sRequest, Qry, param);

                    string appUniqueKey = "Galmelio_Extension_Transact_vlog_App_vlog";
                    // The installed vlog app supplies the installedappid stored on the header. Its
                    // AppKeyId, together with that installedappid, is also the key used to look up
                    // the numbering series.
                    var installedappInfo = await appManager.GetInstalledAppAsync(sRequest, appUniqueKey);
                    long vloginstalledAppId = 0;
                    if (installedappInfo.Result != null)
                    {
                        vloginstalledAppId = installedappInfo.Result.InstalledAppId;
                    }
                    long SeriesId = 0;
                    // With the vlog app not installed (or no series for it), the app key and series
                    // stay 0, and generating the code below answers the error.
                    long appkeyid = installedappInfo.Result != null ? installedappInfo.Result.AppKeyId : 0;
                    var seriesInfo = await _seriesManager.GetSeriesByInstallAppIdandAppKeyidAsync(sRequest, vloginstalledAppId, appkeyid);
                    SeriesId = seriesInfo.Result != null ? seriesInfo.Result.SeriesId : 0;
                    UnibasePlatformSeriesRequest.GenerateSeries generateSeries = new UnibasePlatformSeriesRequest.GenerateSeries()
                    {
                        SeriesId = SeriesId,
                        SeriesColumnName = "code",
                        TableName = "galmeliotransact_vlog",
                        TransactionDate = DateTime.Now
                    };
                    string Code = "";
                    // The code is drawn before the header insert so the header can store it. On an
                    // error status the method rolls back and returns the series manager's message.
                    var SeriesInfo = await _seriesManager.GenerateSeriesCodeAsync(request, generateSeries);
                    if (SeriesInfo.Status == ResponseStatus.Error)
                    {
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<CoreFM.Providers.FormActionResponse>.CreateErrorResponse("error", SeriesInfo.Message.ToString());
                    }

                    Code = SeriesInfo.Result.SeriesCode;
                    string Sql = "";
                    string entrysql = "";
                    // The header insert returns the new vlogid, and every entry row stores it, so
                    // this insert must run before the entries are built. totalamount is the
                    // ABS-based sum, and statusid is set to 1.
                    Sql += "INSERT INTO galmeliotransact_vlog(SeriesId,code,vlogdate,contactid,secondledgerid,refid,totalamount,firstledgerid,versionguid, createddate, createdby, lastupdateddate, lastupdatedby, statusid, latid, lngid, sourceid, ownerid, ipaddress, deviceid, tenantid,installedappid) values (" + SeriesId.ToString() + ",@code,@vlogdate," + ContactId.ToString() + "," + secondledgerid.ToString() + "," + OrderAdjustmentId.ToString() + "," + TotalAmount.ToString() + "," + firstledgerid.ToString() + ", '" + Guid.NewGuid().ToString() + "','" + DateTime.UtcNow.ToString() + "'," + identity.UserId.ToString() + ", '" + DateTime.UtcNow.ToString() + "', " + identity.UserId.ToString() + ", 1, 0, 0, " + identity.SourceId.ToString() + ", 0, @ipaddress, " + identity.DeviceId.ToString() + ", " + identity.TenantId.ToString() + "," + vloginstalledAppId.ToString() + ") returning vlogid;\n\n";
                    List<Unibase.Data.Parameter> sqlParams = new List<Unibase.Data.Parameter>();
                    sqlParams.Add(new Unibase.Data.Parameter("@code", (object)Code ?? ""));
                    sqlParams.Add(new Unibase.Data.Parameter("@vlogdate", vlogdate));
                    sqlParams.Add(new Unibase.Data.Parameter("@ipaddress", (object)identity.IpAddress ?? ""));
                    // The new id comes back as a string. An empty result leaves VlogId at 0, and
                    // the entries are then written with vlogid 0.
                    string response = await _dbContext.ExecuteScalarAsync<string>(GetConnectionAsync(request), Sql, InstructionType.SqlQuery, sqlParams);
                    if (!string.IsNullOrEmpty(response))
                        VlogId = Convert.ToInt64(response);

                    if (dt1.Rows.Count > 0)
                    {
                        // All item inserts are joined into one batch and sent in a single call.
                        // For example, items of 40.00 and -15.00 give two credit lines of 40.00
                        // and 15.00, each with debit 0 and each on firstledgerid.
                        for (int i = 0; i < dt1.Rows.Count; i++)
                        {
                            long orderadjustmentitemid = Convert.ToInt64(dt1.Rows[i]["orderadjustmentitemid"]);
                            // Math.Abs matches the ABS in the total query, so the credit lines add
                            // up to TotalAmount.
                            decimal Creditamount = Math.Abs(Convert.ToDecimal(dt1.Rows[i]["adjustmentamount"]));
                            entrysql += "INSERT INTO galmeliotransact_vlogentry(refid,contactid, ledgerid, createdby, tenantid, versionguid, statusid, createddate, lastupdateddate, lastupdatedby, latid, lngid, ownerid, remoteid, sourceid, ipaddress, deviceid, installedappid, vlogid, debit, credit, entryindex)   VALUES(" + orderadjustmentitemid.ToString() + "," + ContactId.ToString() + ", " + firstledgerid.ToString() + ", " + identity.UserId.ToString() + ", " + identity.TenantId.ToString() + ", '" + Guid.NewGuid().ToString() + "', 1, '" + DateTime.UtcNow.ToString() + "', '" + DateTime.UtcNow.ToString() + "', " + identity.UserId.ToString() + ", 0, 0, 0, 0, " + identity.SourceId.ToString() + ",@ipaddress, " + identity.DeviceId.ToString() + ", 0, " + VlogId.ToString() + ", 0, " + Creditamount.ToString() + ",0) returning vlogentryid; \n\n";
                        }
                        List<Unibase.Data.Parameter> entryParams = new List<Unibase.Data.Parameter>();
                        entryParams.Add(new Unibase.Data.Parameter("@ipaddress", (object)identity.IpAddress ?? ""));
                        // The credit batch runs before the branch settings are read. A branch
                        // without settings therefore depends on the rollback below to undo the
                        // header and credits already written.
                        int res = await ExecuteAsync(sRequest, entrysql, entryParams);
                        // The branch comes from the caller's identity settings. Its value must
                        // convert to a number, or Convert.ToInt64 throws inside the open
                        // transaction.
                        long branchid = Convert.ToInt64(sRequest.Identity.GetSetting("branchid").SettingValue);
                        string select1 = new Select()
                            .AllColumns()
                            .From("galmeliotransact_vlogsettings")
                            .Where("branchid", branchid).ToString();
                        List<Unibase.Data.Parameter> newparam = new List<Unibase.Data.Parameter>();
                        newparam.Add(new Unibase.Data.Parameter("@branchid", branchid));
                        var branchresponse = await GetDataTableAsync(sRequest, select1, newparam);
                        if (branchresponse.Rows.Count > 0)
                        {
                                // Only the first settings row for the branch is used, and its
                                // ledgerid receives the debit.
                                long vledgerid = Convert.ToInt64(branchresponse.Rows[0]["ledgerid"]);
                                string newsql = "";
                            // The balancing debit carries the ABS-based total, which is the sum
                            // of the credits.
                            newsql = "INSERT INTO galmeliotransact_vlogentry(refid,contactid,ledgerid,createdby, tenantid, versionguid, statusid, createddate, lastupdateddate, lastupdatedby, latid, lngid, ownerid, remoteid, sourceid, ipaddress, deviceid, installedappid, vlogid, debit, credit, entryindex)\tVALUES (" + VlogId.ToString() + "," + ContactId.ToString() + ", " + vledgerid.ToString() + ", " + identity.UserId.ToString() + ", " + identity.TenantId.ToString() + ", '" + Guid.NewGuid().ToString() + "', 1, '" + DateTime.UtcNow.ToString() + "', '" + DateTime.UtcNow.ToString() + "', " + identity.UserId.ToString() + ", 0, 0, 0, 0, " + identity.SourceId.ToString() + ",@ipaddress, " + identity.DeviceId.ToString() + ", 0, " + VlogId.ToString() + ", " + TotalAmount.ToString() + ",0,0) returning vlogentryid; \n\n";
                            List<Unibase.Data.Parameter> newsqlParams = new List<Unibase.Data.Parameter>();
                            newsqlParams.Add(new Unibase.Data.Parameter("@ipaddress", (object)identity.IpAddress ?? ""));

                                // This row's refid is the vlog id, while the credit lines carry
                                // item ids. That difference separates the balancing line from the
                                // item lines under the same vlogid.
                                int rresult = await ExecuteAsync(sRequest, newsql, newsqlParams);
                        }
                        else
                        {
                            // Without settings for the branch, no debit can be posted. The header
                            // and credit lines already inserted are rolled back together.
                            if (requestTrans.StartedLocal)
                                await request.RollbackTransactionAsync();
                            return ActionResponse<CoreFM.Providers.FormActionResponse>.CreateErrorResponse("1", "Records Not Found");
                        }
                    }
                }
                else
                {
                    if (requestTrans.StartedLocal)
                        await request.RollbackTransactionAsync();
                    return ActionResponse<CoreFM.Providers.FormActionResponse>.CreateErrorResponse("1", "No Adjustments Found");
                }

                // Commit comes only after the debit line, so the header, credits and debit persist
                // together or not at all.
                if (requestTrans.StartedLocal)
                    await request.CommitTransactionAsync();
                CoreFM.Providers.FormActionResponse returnresponse = new CoreFM.Providers.FormActionResponse();
                returnresponse.Obj = dictObj as ExpandoObject;
                returnresponse.PkValue = defaultPKValue;
                return ActionResponse<CoreFM.Providers.FormActionResponse>.CreateSuccessResponse("Sucess", returnresponse);
            }                    
        }

        /// <summary>
        /// Lists the single key Actions.LedgerGroupPostActionProvider, building a new list on each
        /// read.
        /// </summary>
        public List<Unibase.Platform.Keys.UniqueKey> AppliedApps
        {
            get
            {
                return new List<Unibase.Platform.Keys.UniqueKey>() { Actions.LedgerGroupPostActionProvider };
            }
        }
    }
}
