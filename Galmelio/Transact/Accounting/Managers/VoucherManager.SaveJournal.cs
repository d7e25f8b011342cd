/*
 * Saves an accounting journal header through the repository, reads it back, and hands its id,
 * number, app and status to SaveVoucherAsync so the entry lines are saved under the same request
 * transaction. Missing currency, journal type and conversion rate are filled with defaults before
 * the header entity is built. The transaction is committed or rolled back here only when this call
 * started it. The result is the journal as re-read by GetJournalAsync, or an error response with
 * code 417.
 */
using Galmelio.Transact.Accounting.Infos;
using Unibase.Platform.Data;
using Unibase.Platform.Managers;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Requests;
using System.Linq.Expressions;

namespace Galmelio.Transact.Accounting.Managers;

internal partial class VoucherManager : BaseManager, IVoucherManager {
    /// <summary>
    /// Saves the journal header and then its entry lines in one transaction. The returned success
    /// response carries the saved journal as read back.
    /// </summary>
    public async Task<ActionResponse<Infos.Journal>> SaveJournalAsync(ActionRequest request, Requests.Journal obj, List<Requests.JournalEntry> JournalEntries, bool isVoucherEntry) {
        try {
            using (var requestTrans = await request.BeginTransactionAsync()) {
                var jEntity = new JournalEntity();
                var journalReq = new Requests.Journal();
                var selectRequest = SelectRequest.FromRequest(request);
                // A journal given no type takes the standard one; when no journal type matches its
                // system name, the header is stored with journal type 0.
                var journalTypeInfo = await GetJournalTypeBySystemNameAsync(selectRequest, JournalTypes.Journals.ToString());
                var journalTypeId = 0;
                if (journalTypeInfo.Result != null) {
                    journalTypeId = journalTypeInfo.Result.JournalTypeId;
                }
                // A zero currency falls back to the identity's "basecurrencyid" setting, or stays
                // 0 when the identity has no settings at all.
                if (System.Convert.ToDecimal(obj.CurrencyId) == 0) {
                    obj.CurrencyId = request.Identity.Settings == null ? 0 : Convert.ToInt64(request.Identity.GetSetting<long>("basecurrencyid"));
                }
                // A JournalId of 0 marks a new row; any other value updates that id. The bank,
                // reconcile and payment fields are always reset, and the row is flagged system
                // generated with statusid 1. A ConversionRate of 0 becomes 1, while 1.25 is kept
                // as 1.25.
                jEntity = new JournalEntity {
                    __IsNewEntity = obj.JournalId == 0 ? true : false,
                    __Id = obj.JournalId != 0 ? obj.JournalId : 0,
                    JournalDate = obj.JournalDate,
                    FirstLedgerId = obj.FirstLedgerId,
                    SecondLedgerId = obj.SecondLedgerId,
                    ContactId = obj.ContactId,
                    JournalTypeId = obj.JournalTypeId != 0 ? obj.JournalTypeId : journalTypeId,
                    RefNo = obj.RefNo,
                    TotalAmount = obj.TotalAmount,
                    JournalNo = obj.JournalNo,
                    Notes = obj.Notes,
                    ReconcileDate = DateTime.MinValue,
                    BankId = 0,
                    BankRefDate = DateTime.MinValue,
                    IsSystemGenerated = true,
                    RefId = obj.RefId,
                    PaymentModeId = 0,
                    DecimalPoints = 0,
                    BankBranch = "",
                    BankRefNo = "",
                    ReconcileNo = "",
                    remoteid = "",
                    TempJournalNo = "",
                    InstalledAppId = obj.InstalledAppId,
                    JournalStatusId = obj.JournalStatusId,
                    BranchId = obj.BranchId,
                    statusid = 1,
                    ConversionRate = obj.ConversionRate != 0 ? obj.ConversionRate : 1,
                    CurrencyId = obj.CurrencyId,
                    RefDate = obj.RefDate,
                    OperatorType = obj.OperatorType
                };
                // SeriesId is only assigned when non-zero, so a zero leaves the entity's own
                // default in place.
                if (obj.SeriesId != 0) {
                    jEntity.SeriesId = obj.SeriesId;
                }
                // The id to read back comes from the saved entity, which is what gives a new
                // journal its id.
                var jEntity_new = await _repository.SaveAsync<JournalEntity>(request, jEntity);
                jEntity = jEntity_new.Result;
                var jInfo = (await _repository.GetAsync<JournalEntity>(selectRequest, jEntity.__Id))!;
                // Entry lines are saved and the transaction is committed only when the read-back
                // header has a non-zero id.
                if (jInfo.__Id != 0) {
                    // journalReq carries only the header's identifying fields, which
                    // SaveVoucherAsync uses to attach the entry lines.
                    journalReq.JournalId = jInfo.__Id;
                    journalReq.JournalNo = jInfo.JournalNo;
                    journalReq.InstalledAppId = jInfo.InstalledAppId;
                    journalReq.JournalStatusId = jInfo.JournalStatusId;

                    var info = await GetJournalAsync(selectRequest, jInfo.__Id);
                    var ainfo = info.Result;
                    var journalinfo = await SaveVoucherAsync(request, journalReq, JournalEntries, isVoucherEntry);
                    if (journalinfo.Status == ResponseStatus.Error) {
                        // The rollback only runs when this method opened the transaction; an outer
                        // caller that owns it decides its fate.
                        if (requestTrans.StartedLocal)
                            await request.RollbackTransactionAsync();
                        return ActionResponse<Infos.Journal>.CreateErrorResponse("417", journalinfo.Message);
                    }
                    if (requestTrans.StartedLocal)
                        await request.CommitTransactionAsync();
                }

                // The journal is fetched again by id so the response reflects what is stored after
                // the entry lines were saved.
                return ActionResponse<Infos.Journal>.CreateSuccessResponse("Voucher Saved Successfully", (await GetJournalAsync(selectRequest, jEntity.__Id)).Result);
            }
        }
        catch (Exception ex) {
            // Any exception thrown while saving becomes an error response carrying the exception
            // message, with the same 417 code as a failed voucher save.
            return ActionResponse<Infos.Journal>.CreateErrorResponse("417", ex.Message);
        }
    }
}
