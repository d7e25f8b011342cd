/*
 * Reacts to a workflow stage change on an exceptional working day record by setting or clearing a
 * working-day flag for that record's date on the affected shifts. OnChangedAsync does all the
 * work. It reads the new stage and the record found by version guid, then picks shifts either
 * through the record's branches, looked up in the galmeliohrms_shifts table, or from the record's
 * own shift list. Each shift is passed to UpdateWorkingDayAsync one at a time, stopping at the
 * first error. The synchronous hooks and OnChangingAsync do no work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Galmelio.HRMS.Managers;
using static Galmelio.HRMS.Resources;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Dependency;
using Unibase.Platform.Apps.Managers;
using Unibase.Platform.Data;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Keys;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    /// <summary>
    /// The five properties below are fixed values exposed through IDocPropertyActionProvider, and
    /// OnChangedAsync holds the provider's only behavior.
    /// </summary>
    class ExceptionalWorkingDayStageChangeActionProvider : BaseDocPropertyActionProvider, IDocPropertyActionProvider
    {
        /// <summary>
        /// Uses the runtime type's assembly-qualified name, so a subclass would report its own name
        /// rather than this class's.
        /// </summary>
        public string ControllerClass => (this.GetType().AssemblyQualifiedName);
        public string FormActionName => "WorkingDay StageChange";
        public string Description => "Converting non-working day to working day";
        public int ActionType => 2;
        public UniqueKey UniqueId => Actions.ExceptionalWorkingDayStageChange;

        /// <summary>
        /// Ignores all its arguments and always reports success; the version guid and stage ids are
        /// never read.
        /// </summary>
        public ActionResponse OnChanged(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return ActionResponse.CreateSuccessResponse("Success");
        }
        /// <summary>
        /// Returns null rather than a response and does nothing with its arguments.
        /// </summary>
        public ActionResponse OnChanging(ActionRequest request, string Versionguid, long OldId, long NewId)
        {
            return null;
        }

        async Task<ActionResponse> IDocPropertyActionProvider.OnChangedAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            var _stageManager = DependencyConfig.Resolve<IStageManager>();
            var _holidayManager = DependencyConfig.Resolve<IHolidayManager>();
            var _attendanceManager = DependencyConfig.Resolve<IAttendenceManager>();
            var srequest = SelectRequest.FromRequest(request);
            var newStageInfo = await _stageManager.GetStageAsync(srequest, obj.NewId);
            var oldStageInfo = await _stageManager.GetStageAsync(srequest, obj.OldId);
            var _versionguId = obj.Versionguid;
            // The record is found by the version guid on the action object; its Date, Applicable,
            // Branches and Shifts drive everything below.
            var exceptionalWorkingDayInfo = await _holidayManager.GetExceptionalWorkingDayByVersionguidAsync(srequest, _versionguId);
            var date = exceptionalWorkingDayInfo.Result.Date;
            var shift = exceptionalWorkingDayInfo.Result.Shifts;
            var branches = exceptionalWorkingDayInfo.Result.Branches;
            var _weekingDay = false;
            // Stage status 2 sets the flag true and status 3 below sets it false; any other status
            // skips both blocks and returns success with no updates.
            if (newStageInfo.Result.RefStatusId == 2)
            {
                _weekingDay = true;
                // Applicable 1 picks shifts by branch and 2 uses the record's own shift list; any
                // other value updates nothing.
                if (exceptionalWorkingDayInfo.Result.Applicable == 1)
                {
                    string Branches = exceptionalWorkingDayInfo.Result.Branches;
                    // Branch ids are lowercased and split on '|', so "A|B" gives "a" and "b"; a
                    // leading or trailing '|' yields an empty entry that is still queried.
                    string[] BrancheId = Branches.ToLower().Split('|');
                    if (BrancheId.Length > 0)
                    {
                        for (int i = 0; i < BrancheId.Length; i++)
                        {
                            string subject = BrancheId[i].ToString();
                            // The branch value must match the branches column exactly, and it is
                            // also passed as a parameter named branches.
                            Select query = new Select().AllColumns().From("galmeliohrms_shifts").Where("branches", subject);
                            List<Parameter> parameter = new List<Parameter>();
                            parameter.Add(new Parameter("branches", subject));
                            var Dt = await GetDataTableAsync(srequest, query, parameter);
                            // A branch with no shift rows is skipped. Every returned row
                            // is read.
                            for (int r = 0; r < Dt.Rows.Count; r++)
                            {
                                // shiftid is parsed as a long first, so the trimming and splitting
                                // that follow always give one id (42 gives ["42"]); a non-numeric
                                // value makes Convert.ToInt64 throw.
                                var shif = Convert.ToInt64(Dt.Rows[r]["shiftid"].ToString());
                                var _ids = shif.ToString().TrimStart('|').TrimEnd('|');
                                var shiftIds = _ids.Replace("|", ",");
                                string[] splt = shiftIds.Split(",");
                                for (int items = 0; items < splt.Length; items++)
                                {
                                    // The update receives the original action request rather than
                                    // the select request used for reads.
                                    var response = await _holidayManager.UpdateWorkingDayAsync(request, Convert.ToInt64(splt[items]), date, _weekingDay);
                                    if (response.Status == ResponseStatus.Error)
                                    {
                                        // The first failed update ends the method with error code
                                        // "404"; updates already made for earlier shifts or
                                        // branches are not undone here.
                                        return ActionResponse.CreateErrorResponse("404", response.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (exceptionalWorkingDayInfo.Result.Applicable == 2)
                {
                    var shifts = exceptionalWorkingDayInfo.Result.Shifts;
                    // A '|'-delimited shift list is trimmed and split, so "|3|7|" gives ids 3 and
                    // 7; an empty list leaves one empty entry, which Convert.ToInt64 rejects with
                    // an exception.
                    var ids = shifts.ToString().TrimStart('|').TrimEnd('|');
                    var shiftIds = ids.Replace("|", ",");
                    string[] splt = shiftIds.Split(",");
                    for (int items = 0; items < splt.Length; items++)
                    {
                        var response = await _holidayManager.UpdateWorkingDayAsync(request, Convert.ToInt64(splt[items]), date, _weekingDay);
                        if (response.Status == ResponseStatus.Error)
                        {
                            return ActionResponse.CreateErrorResponse("404", response.Message);
                        }
                    }
                }
            }

            // Mirrors the block above with the flag cleared; because the new stage has a single
            // status, at most one of the two blocks runs.
            if (newStageInfo.Result.RefStatusId == 3)
            {
                _weekingDay = false;
                if (exceptionalWorkingDayInfo.Result.Applicable == 1)
                {
                    string Branches = exceptionalWorkingDayInfo.Result.Branches;
                    string[] BrancheId = Branches.ToLower().Split('|');
                    if (BrancheId.Length > 0)
                    {
                        for (int i = 0; i < BrancheId.Length; i++)
                        {
                            string subject = BrancheId[i].ToString();
                            Select query = new Select().AllColumns().From("galmeliohrms_shifts").Where("branches", subject);
                            List<Parameter> parameter = new List<Parameter>();
                            parameter.Add(new Parameter("branches", subject));
                            var Dt = await GetDataTableAsync(srequest, query, parameter);
                            for (int r = 0; r < Dt.Rows.Count; r++)
                            {
                                var shif = Convert.ToInt64(Dt.Rows[r]["shiftid"].ToString());
                                var _ids = shif.ToString().TrimStart('|').TrimEnd('|');
                                var shiftIds = _ids.Replace("|", ",");
                                string[] splt = shiftIds.Split(",");
                                for (int items = 0; items < splt.Length; items++)
                                {
                                    var response = await _holidayManager.UpdateWorkingDayAsync(request, Convert.ToInt64(splt[items]), date, _weekingDay);
                                    if (response.Status == ResponseStatus.Error)
                                    {
                                        return ActionResponse.CreateErrorResponse("404", response.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (exceptionalWorkingDayInfo.Result.Applicable == 2)
                {
                    var shifts = exceptionalWorkingDayInfo.Result.Shifts;
                    var ids = shifts.ToString().TrimStart('|').TrimEnd('|');
                    var shiftIds = ids.Replace("|", ",");
                    string[] splt = shiftIds.Split(",");
                    for (int items = 0; items < splt.Length; items++)
                    {
                        var response = await _holidayManager.UpdateWorkingDayAsync(request, Convert.ToInt64(splt[items]), date, _weekingDay);
                        if (response.Status == ResponseStatus.Error)
                        {
                            return ActionResponse.CreateErrorResponse("404", response.Message);
                        }
                    }
                }
            }
            // Reached when every update succeeded, or when the status or Applicable matched none
            // of the cases.
            return ActionResponse.CreateSuccessResponse("Success");
        }

        async Task<ActionResponse> IDocPropertyActionProvider.OnChangingAsync(ActionRequest request, DocPropertyActionObj obj)
        {
            // Task.Delay(0) completes at once, so this only satisfies the async signature and
            // returns null like the synchronous OnChanging.
            await Task.Delay(0);
            return null;
        }
    }
}
