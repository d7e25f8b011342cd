/*
 * Returns the ledger with the given name, creating and saving a system-generated one if the lookup
 * finds nothing. To create one, it resolves the ledger group and creates the group under the
 * "Assets" ledger type if it is missing. It then reads the group's ledger type and picks a
 * numbering series through the installed ledgers app. After saving, it records the new ledger's
 * parent links through RecursiveLedgerParentsAsync. An existing ledger's response is returned
 * unchanged.
 */
using Galmelio.Transact.Accounting.Infos;
using System;
using System.Collections.Generic;
using System.Data;
using Unibase.Platform.Data;
using Unibase.Data.Sql;
using Unibase.Data.Expressions;
using Unibase.Dependency;
using Unibase.Platform.Managers;
using System.Threading.Tasks;
using System.Dynamic;

namespace Galmelio.Transact.Accounting.Managers
{

    internal partial class LedgerManager : BaseManager, ILedgerManager
    {
        /// <summary>
        /// LedgerGroupName defaults to "Accounts", so a caller passing only a name gets a ledger
        /// under that group; a null ContactId is stored as 0.
        /// </summary>
        public async Task<SelectResponse<Ledger>> GetorCreateLedgerAsync(SelectRequest request, string LedgerName, long? ContactId = null, string BranchCode = null, string ShortCode = null, string LedgerGroupName = "Accounts", string ParentLedgerGroupName = "Assets")
        {
            // A non-null Result here means the ledger exists, and the method returns this response
            // without saving anything.
            var res = await GetLedgerAsync(request, LedgerName);
            var _appmanager = DependencyConfig.Resolve<Unibase.Platform.Apps.Managers.IAppManager>();
            var _seriesmanager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
            var rsrno = RandomStringAsync(10);
            long SeriesId = 0;
            long LedgerTypeId = 0;
            if (res?.Result == null)
            {                
                // With no settings the ledger is tied to branch 0; otherwise the "branchid"
                // setting is converted to a long and stored as text in PortalIds, so a setting of
                // "12" gives PortalIds "12".
                var branchId = request.Identity.Settings == null ? 0 :
                Convert.ToInt64(request.Identity.GetSetting("branchid").SettingValue.ToString());
                var ledgerGroup = await GetLedgerGroupAsync(request, LedgerGroupName);
                var data = new Galmelio.Transact.Accounting.Requests.Ledger
                {
                    AddlData = null,
                    DefaultTaxGroupId = 0,
                    Notes = "System Generated Ledger",
                    IsSystemGenerated = true,
                    LedgerName = LedgerName,
                    LedgerId = 0,
                    LedgerTypeId = 0,
                    MaxCredit = 0,
                    MaxDebit = 0,
                    MinCredit = 0,
                    MinDebit = 0,
                    ObAmount = 0,
                    ObDate = DateTime.UtcNow,
                    ObJournalId = 0,
                    PortalGroupIds = "",
                    PortalIds = branchId.ToString(),
                    ShortCode = ShortCode,
                    ContactId = ContactId ?? 0,
                    Code = ""
                };
                // When the group is missing, its ledger type id is read from
                // galmeliotransact_ledgertypes where the type name is "Assets", and the group is
                // created with that id.
                if (ledgerGroup?.Result == null)
                {
                    int lgrptypeid = 0;
                    //Select lgrptypeid
                    var ledgerTypeSelect = new Select()
                                  .Columns(new[] { "ledgertypeid"})
                                  .From("galmeliotransact_ledgertypes")
                                  .Where("ledgertypename", "Assets");

                    var p = new List<Unibase.Data.Parameter>();
                    p.Add(new Unibase.Data.Parameter("ledgertypename", "Assets"));
                    var grpl = await GetDataTableAsync(request, ledgerTypeSelect, p);
                    if (grpl.Rows.Count > 0)
                    {
                        // If several rows match, the loop keeps the id from the last row.
                        foreach (DataRow r in grpl.Rows)
                        {
                            lgrptypeid = Convert.ToInt32(r[0]);
                        }
                    }
                    else
                        return SelectResponse<Ledger>.CreateErrorResponse("1", "LedgerType Assets Does Not Exist.");
                    var newLedgerGroup = await GetorCreateLedgerGroupAsync(request, LedgerGroupName, lgrptypeid);
                    // Only a response with Status 0 and a result counts as success; anything else
                    // ends with error "1" naming the group.
                    if (newLedgerGroup.Status == 0 && newLedgerGroup.Result != null)
                        data.LedgerGroupId = newLedgerGroup.Result.LedgerGroupId;
                    else
                        return SelectResponse<Ledger>.CreateErrorResponse("1", "LedgerGroup with name : " + LedgerGroupName + " Does Not Exist.");
                }
                else
                    data.LedgerGroupId = ledgerGroup.Result.LedgerGroupId;
                var actionRequest = Unibase.Platform.Data.ActionRequest.FromRequest(request);

                // LedgerTypeId on data was set to 0 above, so this block runs whenever a nonzero
                // group id was found.
                if (data.LedgerTypeId == 0 && data.LedgerGroupId != 0)
                {
                    #region Update New Ledger Parents
                    // The group is reloaded by id to learn its LedgerTypeId, which decides the
                    // series.
                    var filter = Unibase.Data.Expressions.Exp.Eq(LedgerGroup.Property.LedgerGroupId.ToString(), data.LedgerGroupId);                    
                    request.Filter(filter);
                    var ledtypid = await GetSingleAsync<LedgerGroup>(request);                    
                    if (ledtypid?.Result != null)
                    {
                        var seriesmanager = DependencyConfig.Resolve<Unibase.Platform.Series.Managers.ISeriesManager>();
                        LedgerTypeId = ledtypid.Result.LedgerTypeId;
                        // The three column names are passed as one comma-separated string.
                        var seriesSelect = new Select()
                                      .Columns(new[] { "seriesid,ledgertypeid,ledgertypename" })
                                      .From("galmeliotransact_ledgertypes")
                                      .Where("ledgertypeid", LedgerTypeId);

                        var p = new List<Unibase.Data.Parameter>();
                        p.Add(new Unibase.Data.Parameter("ledgertypeid", LedgerTypeId));
                        var dt = await GetDataTableAsync(request, seriesSelect, p);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                // The series is looked up under the ledger type's name from the
                                // first row.
                                var seriesname = dt.Rows[0]["ledgertypename"].ToString();                                
                                var appname = "Galmelio_Extension_Transact_Ledgers_App_Ledgers";
                                var app_data = await _appmanager.GetInstalledAppAsync(request, appname);
                                if (app_data?.Result != null)
                                {
                                    var installedapp =  app_data.Result.InstalledAppId;
                                    var appcode = app_data.Result.AppKeyId;

                                    // Series lookup by app key and type name falls back to the
                                    // installed app's active series; if both fail, error "417" is
                                    // returned and nothing is saved.
                                    var series_res = await _seriesmanager.GetSeriesAsync(request, appcode, seriesname);
                                    if (series_res?.Result != null)
                                        SeriesId = series_res.Result.SeriesId;
                                    else
                                    {
                                        series_res = await _seriesmanager.GetActiveSeriesAsync(request, installedapp);
                                        if (series_res?.Result != null)
                                            SeriesId = series_res.Result.SeriesId;
                                        else
                                            return SelectResponse<Ledger>.CreateErrorResponse("417", "Ledger Series Not Found");
                                    }
                                }
                                // If the ledgers app is not installed, SeriesId is still 0 when
                                // assigned here. Code changes from "" to null before the save.
                                data.SeriesId = SeriesId;
                                data.Code = null;
                            }
                        }
                    }                    
                    #endregion
                }



                // The save uses actionRequest, built from request before the group filter was
                // added to request.
                var rdata = await SaveLedgerAsync(actionRequest, data);
                if (rdata?.Result != null)
                {
                    // data.LedgerId is 0 throughout, so this holds whenever the save returned a
                    // nonzero id. The root parent record is built with ParentId and LedgerId both
                    // set to the new ledger's id and LedgerparentId 0.
                    if (rdata.Result.LedgerId != 0 && data.LedgerId == 0)
                    {
                        dynamic n = new System.Dynamic.ExpandoObject();
                        n.statusid = 1;
                        n.LedgerparentId = 0;
                        n.ParentId = rdata.Result.LedgerId;
                        n.LedgerId = rdata.Result.LedgerId;
                        n.__Id = 0;
                        n.LedgerName = LedgerName;
                        var h = await RecursiveLedgerParentsAsync(actionRequest, n, rdata.Result.LedgerId);
                        // A failure here returns error "2", but the ledger saved above is not
                        // removed.
                        if (h.Status == ResponseStatus.Error)
                        {
                            return SelectResponse<Ledger>.CreateErrorResponse("2", "Ledger parents not saved sucessfully.");
                        }
                    }
                }
                // The save response's result, message and status are copied into a
                // SelectResponse<Ledger> to match the lookup's return type.
                return new SelectResponse<Ledger>()
                {
                    Result = rdata.Result,
                    Message = rdata.Message,
                    Status = rdata.Status
                };
            }
            else
                return res;
        }
    }
}
