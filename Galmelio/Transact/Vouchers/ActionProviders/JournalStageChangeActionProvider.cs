/*
 * Acts on a voucher's stage change by finding the voucher for the document version, reading the
 * target stage and branching on its reference status. A cancelled target voids the journal through
 * the voucher manager, and a draft target changes nothing. A confirmed target replaces a journal
 * number containing "#" with a series-generated number that no journal uses yet, rewrites the
 * journal allocations that referenced the old number, and saves the journal with status 2.
 * OnChangingAsync holds all of this logic, while OnChangedAsync returns null. Any case that is not
 * handled ends in a generic error response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.Transact.Accounting.Entities;
using Galmelio.Transact.Accounting.Infos;
using Galmelio.Transact.Accounting.Managers;
using Galmelio.Transact.Payments.Managers;
using Unibase.Data;
using Unibase.Data.Expressions;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;
using Unibase.Platform.Series.Managers;
using Unibase.Platform.Series.Requests;

namespace Galmelio.Transact.Vouchers.ActionProviders;

/// <summary>
/// Returns fixed metadata through its properties; OnChangingAsync resolves its managers from
/// DependencyConfig on every call.
/// </summary>
public class JournalStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
{
    public JournalStageChangeActionProvider()
    {
    }

    public string ControllerClass
    {
        get
        {
            return "Galmelio.Transact.Providers.ActionProviders.JournalStageChangeActionProvider";
        }
    }
    public string FormActionName
    {
        get
        {
            return "VoucherStageChange";
        }
    }

    public string Description
    {
        get
        {
            return "To generate permanent number when stage change to confirmed.";
        }
    }

    public int ActionType
    {
        get
        {
            // Cast to int because the interface exposes the action type as a number.
            return (int)ProviderActionType.Synchronous;
        }
    }

    public UniqueKey UniqueId
    {
        get
        {
            return Actions.JournalStageChange;
        }
    }

    public async Task<ActionResponse> OnChangedAsync(ActionRequest request, DocPropertyActionObj docpropertyActionobj)
    {
        // Returns null, so no work is done in the changed step.
        return null;
    }

    public async Task<ActionResponse> OnChangingAsync(ActionRequest arequest, DocPropertyActionObj docproActionobj)
    {

        string Versionguid = docproActionobj.Versionguid;
        long OldId = docproActionobj.OldId;
        long NewId = docproActionobj.NewId;
        IVoucherManager jmanager = DependencyConfig.Resolve<IVoucherManager>();
        IStageManager stageManager = DependencyConfig.Resolve<IStageManager>();
        ISeriesManager seriesManager = DependencyConfig.Resolve<ISeriesManager>();
        IPaymentManager paymentManager = DependencyConfig.Resolve<IPaymentManager>();
        // All reads share one select request built from the action request, while voiding, series
        // generation and writes get the original action request.
        var srequest = SelectRequest.FromRequest(arequest);
        // Only the first row's voucherid is used below; an empty result leads to the final error
        // response in the cancel and confirm cases.
        var select = new Select().Columns("voucherid").From("galmeliotransact_vouchers").Where("versionguid", Versionguid);
        var japaram = new List<Parameter>();
        japaram.Add(new Parameter("@versionguid", Versionguid));
        var dt = await GetDataTableAsync(srequest, select, japaram);
        // The stage is looked up by NewId, the stage being moved to, and its RefStatusId picks the
        // branch.
        var stageInfo = await stageManager.GetStageAsync(srequest, NewId);
        if (stageInfo.Result != null)
        {
            int refstatus = stageInfo.Result.RefStatusId;
            if (refstatus == (int)RefStatus.Cancelled) // 3 => Cancelled
            {
                if (dt.Rows.Count > 0)
                {
                    //Void Journal
                    var voucherId = Convert.ToInt64(dt.Rows[0]["voucherid"]);
                    // On failure the manager's message is appended to the error text; on success
                    // the returned info is passed back with the response.
                    var jInfo = await jmanager.VoidJournalAsync(arequest, voucherId);
                    if (jInfo.Status == ResponseStatus.Failure)
                    {
                        return ActionResponse.CreateErrorResponse("error", "Stage change failed due to " + jInfo.Message);
                    }
                    else
                    {
                        return ActionResponse.CreateSuccessResponse("Stage Changed Successfully", jInfo);
                    }

                }


            }
            else if (refstatus == (int)RefStatus.Draft)
            {
                // In this condition, no change action will happen.
                return ActionResponse.CreateSuccessResponse("Stage Changed Successfully");
            }
            else if (refstatus == (int)RefStatus.Confirmed) // 2 => Confirmed, So generate series
            {
                if (dt.Rows.Count > 0)
                {
                    // The old number is kept in tempJournalNo because obj.JournalNo is overwritten
                    // in the loop below, and the allocations are found by the old value.
                    var objasync = await jmanager.GetJournalAsync(srequest, Convert.ToInt64(dt.Rows[0]["voucherid"]));

                    Journal obj = objasync.Result;

                    var tempJournalNo = obj.JournalNo;
                    JournalEntity entity = new JournalEntity();


                    // The stored entity is loaded separately, marked as not new and given
                    // JournalStatusId 2 before it is saved at the end.
                    entity = await _repository.GetAsync<JournalEntity>(srequest, obj.JournalId);
                    entity.__IsNewEntity = false;
                    entity.JournalStatusId = 2;
                    if (obj != null)
                    {

                        // Only a number containing "#" is replaced and has its allocations
                        // rewritten; any other number is saved unchanged.
                        if (tempJournalNo.Contains("#"))
                        {
                            // With SeriesId 0 no new code is generated, but the allocations below
                            // are still rewritten, with refno set to the unchanged number.
                            if (obj.SeriesId != 0)
                            {

                                Journal chkDuplicates = new Journal();
                                // Keeps generating codes until one is not found on any journal;
                                // for example, if the first code is already used, a second code is
                                // requested and checked too. A series failure returns its message
                                // before anything is saved.
                                do
                                {
                                    var generateSeries = new GenerateSeries
                                    {
                                        SeriesId = obj.SeriesId,
                                        SeriesColumnName = "journalno",
                                        TableName = "galmeliotransact_journals",
                                        TransactionDate = obj.JournalDate
                                    };
                                    var seriesInfo = await seriesManager.GenerateSeriesCodeAsync(arequest, generateSeries);
                                    if (seriesInfo.Status == ResponseStatus.Failure)
                                    {
                                        return ActionResponse.CreateErrorResponse("error", seriesInfo.Message);

                                    }
                                    var journalNo = seriesInfo.Result.SeriesCode;
                                    var chkDuplicatesAsyc = await jmanager.GetJournalAsync(srequest, journalNo.ToString());
                                    chkDuplicates = chkDuplicatesAsyc.Result;
                                    obj.JournalNo = journalNo;

                                } while (chkDuplicates != null);
                            }

                            // The allocations are found by the old number, because obj.JournalNo
                            // may already hold the new one.
                            var jallocInfo = await jmanager.GetJournalAllocsByRefNoAsync(srequest, tempJournalNo);
                            foreach (JournalAlloc jAlloc in jallocInfo.Result)
                            {
                                // Counts the allocations whose RefAllocId is above 1. For example,
                                // RefAllocIds 0 and 5 give 1, so the zeroing step below is skipped
                                // for every allocation.
                                var Adjustmentcount = jallocInfo.Result.Count(x=>x.RefAllocId > 1);
                                Update update = new Update("galmeliotransact_journalallocs");

                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                // For an allocation linked by RefAllocId, the paid amount is
                                // refreshed only when its journal's number has no "#". The amounts
                                // are then written with ClearanceAmount into adjustedamount and
                                // AdjustedAmount into clearanceamount.
                                if (jAlloc.RefAllocId != 0)
                                {
                                    var journalresult = await jmanager.GetJournalAsync(srequest, jAlloc.JournalId);
                                    if(journalresult.Result != null)
                                    {
                                        string s = journalresult.Result.JournalNo;
                                        bool withoutSpecial = s.Contains("#");
                                        
                                        if (!withoutSpecial)
                                        {
                                            
                                            await paymentManager._RefreshPaidAmountAsync(arequest, jAlloc.RefAllocId, jAlloc.JournalId);
                                        }

                                    }
                                    

                                    parameters.Add("adjustedamount", jAlloc.ClearanceAmount);

                                    parameters.Add("clearanceamount", jAlloc.AdjustedAmount);
                                }
                                else
                                {
                                    // An unlinked allocation gets the same amount mapping only
                                    // when AllocTypeId is 1; any other type gets only refno.
                                    if (jAlloc.AllocTypeId == 1)
                                    {
                                        parameters.Add("adjustedamount", jAlloc.ClearanceAmount);

                                        parameters.Add("clearanceamount", jAlloc.AdjustedAmount);
                                    }
                                }

                                // When no allocation has RefAllocId above 1, type 1 allocations
                                // have both amounts set to 0. The keys are removed first because
                                // Dictionary.Add throws on a duplicate key.
                                if(Adjustmentcount == 0)
                                {
                                    if (jAlloc.AllocTypeId == 1)
                                    {
                                        if (parameters.ContainsKey("adjustedamount"))
                                        {
                                            parameters.Remove("adjustedamount");
                                        }
                                        if (parameters.ContainsKey("clearanceamount"))
                                        {
                                            parameters.Remove("clearanceamount");
                                        }
                                        parameters.Add("adjustedamount", 0);

                                        parameters.Add("clearanceamount", 0);
                                    }
                                    
                                }

                                // Every allocation found gets refno set to the journal's current
                                // number, which is the new number when a series code was
                                // generated.
                                parameters.Add("refno", obj.JournalNo);

                                update.Values(parameters).Where(Exp.Eq("journalallocid", jAlloc.JournalAllocId));
                                // Each allocation is updated by its own statement, and the
                                // response is not checked.
                                var response = await _repository.ExecuteAsync(arequest, update);


                            }

                        }


                    }

                    // The journal is saved with its number whether or not the number changed, then
                    // reloaded by the saved id for the response.
                    entity.JournalNo = obj.JournalNo;
                    var entityasyc = await _repository.SaveAsync<JournalEntity>(arequest, entity);
                    entity = entityasyc.Result;
                    var journalInfo = await jmanager.GetJournalAsync(srequest, entity.__Id);
                    return ActionResponse.CreateSuccessResponse("Journal Updated Successfully", journalInfo.Result);

                }


            }

        }


        // Reached when the stage is missing, when no voucher row exists for a cancel or a confirm,
        // or when the status is none of the three handled ones.
        return ActionResponse.CreateErrorResponse("1", "Failed to update Stage.");

    }
}
