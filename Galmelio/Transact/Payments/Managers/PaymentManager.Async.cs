/*
 * Reads payments, payment series settings, account settings and branch settings, and saves payment
 * series settings. Most methods follow one pattern: take the request's current filter, AND
 * equality conditions onto it, write it back with request.Filter(exp), then call the base
 * manager's GetSingleAsync or GetListAsync. Because the combined filter is stored on the caller's
 * request, a later call that uses the same request adds its own conditions on top of the earlier
 * ones. GetPaymentbyIdAsync builds on this by loading the payment, then its journal entries, then
 * entries and allocations from the voucher manager. SaveSeriesSettingsAsync looks up a setting by
 * mode, journal type and branch inside a transaction, then creates or updates it and reloads it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Platform;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Unibase.Platform.DataSources.Attributes;
using Unibase.Core;
using Unibase.Dependency;

using Galmelio.CRM.Companies.Managers;
using Galmelio.CRM.Companies.Infos;
using Galmelio.CRM.Companies.Entities;
using Galmelio.Transact.Payments.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Enums;
using Galmelio.Transact.Accounting.Managers;

using Setting = Unibase.Platform.Common.Infos.Setting;
namespace Galmelio.Transact.Payments.Managers
{
    using Galmelio.Transact.Payments.Enums;
    using Galmelio.Transact.Payments.Infos;

    internal partial class PaymentManager : BaseManager, IPaymentManager
    {
        /// <summary>
        /// Voucher manager resolved from the dependency container in the constructor;
        /// GetPaymentbyIdAsync and the payment-mode overload of GetSeriesSettingAsync use it for
        /// journal entries, allocations and journal types.
        /// </summary>
        private readonly IVoucherManager voucherManager = null;
        public PaymentManager()
        {
            this.voucherManager = DependencyConfig.Resolve<IVoucherManager>();
        }

        #region PaymentManager

        #region Select Methods
        /// <summary>
        /// Loads one payment by Id and adds its journal entries, the ledger of each special account
        /// (discount, penalty, TDS, foreign exchange) and the total amount adjusted against dues.
        /// The PaymentId filter stays on request, so _GetPaymentsAsync and the voucher-manager
        /// calls receive a request that already carries it.
        /// </summary>
        [SelectMethod(ApiName = "get jounalentrieslist", AppName = "transact", ParamName1 = "paymentid", Description = "get all journalentriesbypayments", UniqueName = "unibase_transact_payments_getjounalenreiesbypayments", MethodName = "getpayment", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<Payment>> GetPaymentbyIdAsync(SelectRequest request, long Id)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(nameof(Payment.Property.PaymentId), Id);
            request.Filter(exp);

            SelectResponse<Payment> info = await GetSingleAsync<Payment>(request);
            // Returns error code 417 when no payment matches; every later step writes into
            // info.Result, so it must be non-null from here on.
            if (info.Result == null)
            {
                return SelectResponse<Payment>.CreateErrorResponse("417", "Payment Does Not Exist.");
            }
            // Payments is replaced only when the journal-entry query returns a list; otherwise
            // whatever GetSingleAsync put there is kept.
            SelectResponse<List<JournalEntry>> multiPaymentinfo = await _GetPaymentsAsync(request, Id);
            if (multiPaymentinfo.Result != null)
            {
                info.Result.Payments = multiPaymentinfo.Result;
            }

            SelectResponse<List<JournalEntry>> jEInfo = await voucherManager.GetJournalEntriesAsync(request, Id);

            // Find returns the first entry of the discount setting type that has a real ledger;
            // entries with LedgerId 0 are passed over. jEInfo.Result is read without a null check,
            // so the voucher manager must return a list. The same lookup is repeated for penalty,
            // TDS and foreign exchange below.
            JournalEntry discAccInfo = jEInfo.Result.Find(x => x.PaymentSettingTypeId == (int)PaymentSettingType.Discount && x.LedgerId != 0);
            if (discAccInfo != null)
            {
                info.Result.DiscountAccountId = discAccInfo.LedgerId;
                info.Result.DiscountAccountName = discAccInfo.LedgerName;
            }

            JournalEntry penalityAccInfo = jEInfo.Result.Find(x => x.PaymentSettingTypeId == (int)PaymentSettingType.Penalty && x.LedgerId != 0);
            if (penalityAccInfo != null)
            {
                info.Result.PenalityAccountId = penalityAccInfo.LedgerId;
                info.Result.PenalityAccountName = penalityAccInfo.LedgerName;
            }

            JournalEntry TdsAccInfo = jEInfo.Result.Find(x => x.PaymentSettingTypeId == (int)PaymentSettingType.TDS && x.LedgerId != 0);
            if (TdsAccInfo != null)
            {
                info.Result.TDSAccountId = TdsAccInfo.LedgerId;
                info.Result.TDSAccountName = TdsAccInfo.LedgerName;
            }

            JournalEntry ForeignExchangeAccInfo = jEInfo.Result.Find(x => x.PaymentSettingTypeId == (int)PaymentSettingType.ForeignExchange && x.LedgerId != 0);
            if (ForeignExchangeAccInfo != null)
            {
                info.Result.ForeignExchangeAccountId = ForeignExchangeAccInfo.LedgerId;
                info.Result.ForeignExchangeAccountName = ForeignExchangeAccInfo.LedgerName;
            }

            SelectResponse<List<JournalAlloc>> jAllocInfo = await voucherManager.GetJournalAllocsAsync(request, Id);
            // Sums the adjusted amounts from Adjust allocations, by side. For a Receipt, an
            // allocation with Credit 500 and RefDebit 500 adds 500, while one with Credit 200 and
            // RefDebit 0 is skipped, giving 500. A Payment uses the mirror test on Debit and
            // RefCredit. Any other payment type leaves the total at 0.
            decimal totDueAdjustedAmount = default(decimal);
            foreach (JournalAlloc jAlloc in jAllocInfo.Result)
            {
                if (info.Result.PaymentTypeId == (int)PaymentType.Receipt && jAlloc.AllocTypeId == (int)JournalAllocType.Adjust && jAlloc.Credit > 0 && jAlloc.RefDebit > 0)
                {
                    totDueAdjustedAmount += jAlloc.Credit;
                }
                else if (info.Result.PaymentTypeId == (int)PaymentType.Payment && jAlloc.AllocTypeId == (int)JournalAllocType.Adjust && jAlloc.Debit > 0 && jAlloc.RefCredit > 0)
                {
                    totDueAdjustedAmount += jAlloc.Debit;
                }
            }
            // Always overwritten, so the stored value is 0 when no allocation qualifies.
            info.Result.DueAdjustedAmount = totDueAdjustedAmount;

            return info;
        }

        /// <summary>
        /// Lists the journal entries whose JournalId equals paymentid, ANDed onto any filter
        /// already on request.
        /// </summary>
        public async Task<SelectResponse<List<JournalEntry>>> _GetPaymentsAsync(SelectRequest request, long paymentid)
        {
            try
            {
                Exp exp = request.Filter();
                exp &= Exp.Eq(nameof(JournalEntry.Property.JournalId), paymentid);
                request.Filter(exp);

                SelectResponse<List<JournalEntry>> info = await GetListAsync<JournalEntry>(request);
                return info;
            }catch (Exception ex)
            {
                throw ex;
            }
        }

        #region PaymentSeriesSetting
        /// <summary>
        /// Matches on all three keys at once. SaveSeriesSettingsAsync uses it to decide between
        /// inserting and updating a series setting.
        /// </summary>
        public async Task<SelectResponse<PaymentSeriesSetting>> _GetSeriesSettingAsync(SelectRequest Req, int PaymentModeId, int JournalTypeId, long BranchId)
        {
            Exp exp = Req.Filter();
            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.PaymentModeId), PaymentModeId);
            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.JournalTypeId), JournalTypeId);
            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.BranchId), BranchId);

            Req.Filter(exp);
            var objInfo = await GetSingleAsync<PaymentSeriesSetting>(Req);
            return objInfo;
        }

        /// <summary>
        /// Looks up a series setting by its PaymentSeriesId; SaveSeriesSettingsAsync calls it to
        /// reload the row it just saved.
        /// </summary>
        public async Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingAsync(long Id, SelectRequest Req)
        {
            try
            {
                Exp exp = Req.Filter();
                exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.PaymentSeriesId), Id);
           
                Req.Filter(exp);
                var objlist = await GetSingleAsync<PaymentSeriesSetting>(Req);
                return objlist;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Filters only on journal type, so with several branches it returns whichever single row
        /// GetSingleAsync yields.
        /// </summary>
        public async Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingByJournalTypeAsync(SelectRequest Req, int JournalTypeId)
        {
            Exp exp = Req.Filter();
            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.JournalTypeId), JournalTypeId);
        
            Req.Filter(exp);
            var objlist = await GetSingleAsync<PaymentSeriesSetting>(Req);
            return objlist;
        }

        /// <summary>
        /// Filters on journal type and branch. The payment-mode overload reaches this one by
        /// passing a long branch id.
        /// </summary>
        public async Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingAsync(SelectRequest srequest,
            int JournalTypeId, long BranchId)
        {
            Exp exp = srequest.Filter();
            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.JournalTypeId), JournalTypeId);


            exp &= Exp.Eq(nameof(PaymentSeriesSetting.Property.BranchId), BranchId);

            srequest.Filter(exp);


            var objInfo = await GetSingleAsync<PaymentSeriesSetting>(srequest);

            return objInfo;
        }

        /// <summary>
        /// Maps a payment mode and payment type to a journal type through the voucher manager. It
        /// then finds the series setting for that journal type in the caller's branch. Any
        /// exception is turned into an error response with code "1" and the exception message,
        /// instead of being thrown.
        /// </summary>
        [SelectMethod(ApiName = "getseriessetting", AppName = "transact", ParamName1 = "paymentmodeid", ParamName2 = "paymenttypeid", Description = "getseriessetting", UniqueName = "galmelio_transact_payments_getseriessetting", MethodName = "getseriessetting", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<PaymentSeriesSetting>> GetSeriesSettingAsync(SelectRequest srequest, int PaymentModeId, int PaymentTypeId)
        {
            try
            {

                SelectResponse<JournalType> journalTypeInfo = await voucherManager.GetPaymentModeJournalTypeAsync(srequest, PaymentModeId, PaymentTypeId);
                if (journalTypeInfo.Result == null)
                {
                    // The mode id is cast to the enum only to name it in the message; an id with
                    // no named value prints as its number.
                    return SelectResponse<PaymentSeriesSetting>.CreateErrorResponse("1", "JournalType not found for the PaymentMode: " + ((PaymentMode)PaymentModeId).ToString());
                }
                int JournalTypeId = journalTypeInfo.Result.JournalTypeId;
                // Branch id is 0 when the identity has no settings; otherwise the "branchid"
                // setting value is parsed as a long.
                long branchid = srequest.Identity.Settings == null ? 0 : Convert.ToInt64(srequest.Identity.GetSetting("branchid").SettingValue);



                // Because branchid is a long, this binds to the (int, long)
                // journal-type-and-branch overload rather than to this method.
                SelectResponse<PaymentSeriesSetting> settingsInfo = await GetSeriesSettingAsync(srequest, JournalTypeId, branchid);
                return settingsInfo;
            }
            catch (Exception ex)
            {
                return SelectResponse<PaymentSeriesSetting>.CreateErrorResponse("1", ex.Message);
            }
        }

        /// <summary>
        /// Lists the ledgers that the caller's branch settings point to, one entry per setting
        /// whose value names an existing ledger. The branch and settings lookups use sRequest,
        /// which shares the transaction and identity, so their filters are added to sRequest rather
        /// than to the caller's request.
        /// </summary>
        [SelectMethod(ApiName = "get discountseriessetting", AppName = "transact", Description = "get payment discountseries setting", UniqueName = "unibase_transact_app_discountseriessetting", MethodName = "getdiscountseriessetting", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<PaymentSeriesSetting>>> GetPaymentDiscountSettingsAsync(SelectRequest request)
        {
            SelectRequest sRequest = new SelectRequest(request.Transaction)
            {
                Identity = request.Identity
            };
            SelectResponse<List<Setting>> settingList = null;
            List<PaymentSeriesSetting> modelList = new List<PaymentSeriesSetting>();
            PaymentSeriesSetting model = new PaymentSeriesSetting();
            // Reads the branch id straight from the identity's "branchid" setting.
            long branchid = Convert.ToInt64(sRequest.Identity.GetSetting("branchid").SettingValue);
            ICompanyManager CompanyManager = DependencyConfig.Resolve<ICompanyManager>();
            // The branch's VersionGuid is the RefGuid under which its settings are stored. If the
            // branch is not found, settingList stays null, the loop below runs over an empty list
            // and the result is an empty list.
            SelectResponse<Galmelio.CRM.Companies.Infos.Branch> portalinfo = await CompanyManager.GetBranchAsync(sRequest, branchid);
            if (portalinfo.Result != null)
            {
                settingList = await this.GetSettingsByRefGuidAsync(sRequest, portalinfo.Result.VersionGuid);
            }
            foreach (Setting setting in settingList?.Result ?? new List<Setting>())
            {
                // Each setting value is taken as a ledger id; Convert.ToInt64 throws on a value
                // that is not a number. Example: a setting with value "42" queries ledgerid 42,
                // and a matching row with LedgerId 42 adds one entry carrying that setting's name
                // and the row's ledger name.
                Select select1 = new Select()
                  .AllColumns()
                  .From("galmeliotransact_ledgers")
                  .Where("ledgerid", Convert.ToInt64(setting.SettingValue));
                List<Parameter> parameters1 = new List<Parameter>();
                parameters1.Add(new Parameter("ledgerid", Convert.ToInt64(setting.SettingValue)));

                // This query runs on the caller's request, not on sRequest.
                DataTable dt = await GetDataTableAsync(request, select1, parameters1);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        long LedgerId = Convert.ToInt64(item["LedgerId"].ToString());
                        // Rows whose LedgerId is 0 are skipped.
                        if (LedgerId != 0)
                        {
                            model = new PaymentSeriesSetting()
                            {
                                SettingName = setting.SettingName,
                                LedgerId = LedgerId,
                                LedgerName = item["ledgerName"].ToString(),
                            };
                            modelList.Add(model);
                        }

                    }
                }
            }
            // Built directly, so the response always carries a result list and no error, even when
            // that list is empty.
            SelectResponse<List<PaymentSeriesSetting>> resp = new SelectResponse<List<PaymentSeriesSetting>>();
            resp.Result = modelList;
            return resp;
        }



        /// <summary>
        /// Creates or updates the series setting for a payment mode, journal type and branch. If
        /// none exists, a new entity flagged __IsNewEntity is built with those keys; otherwise the
        /// stored entity is loaded by PaymentSeriesId. Only SeriesId and LedgerId are then copied
        /// from obj. After saving, the row is reloaded by its id and returned in a success
        /// response.
        /// </summary>
        [ActionMethod(ApiName = "save paymentseriessetting", AppName = "transact", Description = "save payment series setting", UniqueName = "unibase_transact_app_savepaymentseriessetting", MethodName = "saveseriessetting", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<ActionResponse<PaymentSeriesSetting>> SaveSeriesSettingsAsync(ActionRequest request, Galmelio.Transact.Payments.Requests.PaymentSeriesSetting obj)
        {

            try
            {
                using (var requestTrans = await request.BeginTransactionAsync())
                {
                    // Shares request.Transaction so the lookup and reload read through the same
                    // transaction as the save.
                    SelectRequest selectRequest = new SelectRequest(request.Transaction)
                    {
                        Identity = request.Identity
                    };
                    SelectResponse<PaymentSeriesSetting> info = await _GetSeriesSettingAsync(selectRequest, obj.PaymentModeId, obj.JournalTypeId, obj.BranchId);

                    Entities.PaymentSeriesSettingEntity entity;
                    if (info.Result == null)
                    {
                        entity = new Entities.PaymentSeriesSettingEntity()
                        {
                            __IsNewEntity = true,
                            JournalTypeId = obj.JournalTypeId,
                            BranchId = obj.BranchId,
                            PaymentModeId = obj.PaymentModeId,
                        };
                    }
                    else
                    {
                        entity = await _repository.GetAsync<Entities.PaymentSeriesSettingEntity>(selectRequest, info.Result.PaymentSeriesId);
                    }

                    entity.SeriesId = obj.SeriesId;
                    entity.LedgerId = obj.LedgerId;
                    await _repository.SaveAsync(request, entity);

                    // Commits only when BeginTransactionAsync started a transaction for this call.
                    // An enclosing caller's transaction is left for that caller to commit.
                    if (requestTrans.StartedLocal) await request.CommitTransactionAsync();

                    // selectRequest already holds the mode, journal type and branch filter from
                    // the first lookup; the PaymentSeriesId condition is ANDed onto it.
                    SelectResponse<PaymentSeriesSetting> serSettingInfo = await GetSeriesSettingAsync(entity.__Id, selectRequest);
                    return ActionResponse<PaymentSeriesSetting>.CreateSuccessResponse("Series Settings saved successfully", serSettingInfo.Result);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Payment Setting

        /// <summary>
        /// A branchId of 0 adds no branch condition, so account settings of that payment type from
        /// every branch are returned.
        /// </summary>
        [SelectMethod(ApiName = "get account settings by paymenttype", ParamName1 = "paymenttypeid", ParamName2 = "branchid", AppName = "transact", Description = "get account settings by paymenttype", UniqueName = "galmelio_transact_payments_accountsettingsbypaymenttype", MethodName = "getaccountsettingsbypaymenttype", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<List<PaymentSetting>>> GetAccountSettingsByPaymentTypeAsync(SelectRequest srequest, int paymentTypeId, long branchId)
        {

            Exp exp = srequest.Filter();
            exp &= Exp.Eq(nameof(PaymentSetting.Property.PaymentTypeId), paymentTypeId);
            if (branchId != 0)
                exp &= Exp.Eq(nameof(PaymentSetting.Property.BranchId), branchId);

            srequest.Filter(exp);

            return await GetListAsync<PaymentSetting>(srequest);
        }

        /// <summary>
        /// Filters on payment type and setting type only, with no branch condition.
        /// </summary>
        [SelectMethod(ApiName = "get account setting by paymenttype and settingtype", ParamName1 = "paymenttypeid", ParamName2 = "settingtypeid", AppName = "transact", Description = "get account setting by paymenttype and settingtype", UniqueName = "galmelio_transact_payments_accountsettingbypaymenttype", MethodName = "getaccountsettingbypaymenttype", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<PaymentSetting>> GetAccountSettingByPaymentTypeAsync(SelectRequest srequest, int paymentTypeId, int settingTypeId)
        {

            Exp exp = srequest.Filter();
            exp &= Exp.Eq(nameof(PaymentSetting.Property.PaymentTypeId), paymentTypeId);
            exp &= Exp.Eq(nameof(PaymentSetting.Property.SettingTypeId), settingTypeId);
            srequest.Filter(exp);

            return await GetSingleAsync<PaymentSetting>(srequest);
        }

        #endregion

        /// <summary>
        /// Lists every setting stored under the given RefGuid; GetPaymentDiscountSettingsAsync
        /// passes a branch's VersionGuid here.
        /// </summary>
        public async Task<SelectResponse<List<Setting>>> GetSettingsByRefGuidAsync(SelectRequest request, string refGuid)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(nameof(Setting.Property.RefGuid), refGuid);

            request.Filter(exp);
            return await GetListAsync<Setting>(request);
        }

        /// <summary>
        /// Looks up one setting by its SettingId.
        /// </summary>
        public async Task<SelectResponse<Setting>> GetSettingsAsync(SelectRequest request, long SettingId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(nameof(Setting.Property.SettingId), SettingId);

            request.Filter(exp);
            return await GetSingleAsync<Setting>(request);
        }

        /// <summary>
        /// Adds no condition of its own, so the setting returned depends entirely on the filter the
        /// caller already placed on request.
        /// </summary>
        public async Task<SelectResponse<Setting>> GetSettingByNameAsync(SelectRequest request)
        {
            return await GetSingleAsync<Setting>(request);
        }

        /// <summary>
        /// Matches a setting on both its name and its RefGuid.
        /// </summary>
        [SelectMethod(ApiName = "get settingnamebyrefid", ParamName1 = "name", ParamName2 = "guid", AppName = "transact", Description = "get the paymentseriessetting", UniqueName = "unibase_transact_paymentmodesettings", MethodName = "getsettingbynameandrefguid", ModuleName = "payments", PackageName = "galmelio")]
        public async Task<SelectResponse<Setting>> GetSettingByNameAndRefGuidAsync(SelectRequest request, string SettingName, string RefGuid)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(nameof(Setting.Property.SettingName), SettingName);
            exp &= Exp.Eq(nameof(Setting.Property.RefGuid), RefGuid);
            request.Filter(exp);

            var objInfo = await GetSingleAsync<Setting>(request);

            return objInfo;
        }

        /// <summary>
        /// Matches a setting on its name and its BranchId.
        /// </summary>
        public async Task<SelectResponse<Setting>> GetSettingByNameAndBranchAsync(SelectRequest request, string SettingName, long BranchId)
        {
            Exp exp = request.Filter();
            exp &= Exp.Eq(nameof(Setting.Property.SettingName), SettingName);
            exp &= Exp.Eq(nameof(Setting.Property.BranchId), BranchId);
            request.Filter(exp);

            var objInfo = await GetSingleAsync<Setting>(request);

            return objInfo;
        }


        /// <summary>
        /// Starts from the branch-id condition and ANDs it with the request's current filter only
        /// when one exists, then stores the result back on the request.
        /// </summary>
        public async Task<SelectResponse<Galmelio.CRM.Companies.Infos.Branch>> GetBranchAsync(SelectRequest request, long BranchId)
        {
            Exp exp = Exp.Eq(nameof(Galmelio.CRM.Companies.Infos.Branch.Property.BranchId), BranchId);
            exp = request.Filter() == null ? exp : request.Filter() & exp;
            request.Filter(exp);
            return await GetSingleAsync<Galmelio.CRM.Companies.Infos.Branch>(request);
        }


        #endregion
        #endregion
    }
}
