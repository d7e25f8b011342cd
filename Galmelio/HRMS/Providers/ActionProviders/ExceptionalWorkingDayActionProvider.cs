/*
 * Checks an exceptional working day form submission before it is saved. ExecuteAsync reads the
 * date, record id, applicability code and pipe-separated branch or shift ids from the request
 * object. It rejects the date if a different exceptional working day record already holds it, then
 * checks the holiday record of each affected shift for that date through IHolidayManager. With
 * applicable 1 the shifts are found by querying the shifts table for each branch; with 2 the
 * submitted shift ids are used directly. If no check fails, the request object comes back
 * unchanged as a success response.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Unibase.Data;
using Unibase.Data.Sql;
using Unibase.Platform.Forms.Providers;
using Unibase.Platform.Forms.Requests;
using Unibase.Platform.Data;
using Galmelio.HRMS.Managers;
using Galmelio.HRMS.Infos;
using Unibase.Dependency;
using System.Data.Common;
using System.Collections;
using Unibase.Platform.Keys;
using static Galmelio.HRMS.Resources;

namespace Galmelio.HRMS.Providers.ActionProviders
{
    class ExceptionalWorkingDayActionProvider : BaseFormActionProvider, IFormActionProvider
    {
        #region IFormActionProvider Members

        public string ControllerClass
        {
            get
            {
                // Uses the runtime type, so a subclass would report its own assembly-qualified
                // name rather than this class's.
                return this.GetType().AssemblyQualifiedName;
            }
        }

        public string FormActionName
        {
            get
            {
                return "Exceptional Working Day";
            }
        }

        public string Description
        {
            get
            {
                return "ExceptionalWorkingDayActionProvider";
            }
        }

        public Unibase.Platform.Keys.UniqueKey UniqueId
        {
            get
            {
                // Links this provider to the ExceptionalWorking action key.
                return Actions.ExceptionalWorking;
            }
        }


        public int ActionType
        {
            get
            {
                return 1;
            }
        }




        public async Task<ActionResponse<FormActionResponse>> ExecuteAsync(ActionRequest request, FormActionProviderObject providerObject)
        {
            object IdValue = providerObject.IdValue;
            ExpandoObject obj = providerObject.RequestObject;
            List<DocParameter> docParametersList = providerObject.DocParametersList;
            long defaultPKValue = providerObject.DefaultPKValue;
            SelectRequest srequest = SelectRequest.FromRequest(request);
            IDictionary<string, dynamic> dictObj = obj;
            IHolidayManager _holidayManager = DependencyConfig.Resolve<IHolidayManager>();

           // These three keys are read unconditionally: a missing key makes the indexer throw, and
           // a value Convert cannot parse throws before any check runs.
           DateTime _date= Convert.ToDateTime(dictObj["date"].ToString());
            long _exceptionWorkingDayId= Convert.ToInt64(dictObj["exceptionworkingdayid"].ToString());
            SelectResponse<ExceptionalWorkingDay> _exceptionalWorkingDayInfo = await _holidayManager.GetExceptionalWorkingDayByDateAsync(srequest, _date);
            short _applicableId = Convert.ToInt16(dictObj["applicable"].ToString());
            // Branches and shifts default to empty strings because the request may omit either
            // key.
            string _braches = "";
            string _shifts = "";
            if (dictObj.ContainsKey("branches") == true)
            {
                 _braches = dictObj["branches"].ToString();
            }

            if (dictObj.ContainsKey("shifts") == true)
            {
                 _shifts = dictObj["shifts"].ToString();
            }
            // A record found for the date blocks the save only when its id differs from the
            // submitted one, so editing the record that already owns the date passes. For example,
            // submitted id 5 against stored id 5 is allowed, while stored id 7 returns the error.
            if (_exceptionalWorkingDayInfo.Result != null)
            {
                long _stageId = _exceptionalWorkingDayInfo.Result.StageId;
                short _applicableidInfo = _exceptionalWorkingDayInfo.Result.Applicable;
                DateTime _dateInfo = _exceptionalWorkingDayInfo.Result.Date;
                long _EWDayIdInfo = _exceptionalWorkingDayInfo.Result.ExceptionWorkingDayId;
                if (_dateInfo == _date && _exceptionWorkingDayId != _EWDayIdInfo)
                {
                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "A Working Day record for the selected date has already been created with the same date.");
                }
            }
            // Here the branches key is read directly rather than through the defaulted value, so
            // with applicable 1 it must be present.
            if (_applicableId == 1)
            {
                string branchIds= dictObj["branches"].ToString();
                
                // Branch ids arrive pipe-separated; empty entries from a leading or trailing pipe
                // are skipped.
                string[] BrancheId = branchIds.ToLower().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (BrancheId.Length > 0)
                {
                    for (int i = 0; i < BrancheId.Length; i++)
                    {
                        string subject = BrancheId[i].ToString();
                        // Selects every shift row whose branches column equals this branch id,
                        // which is also passed as a named parameter for the query.
                        var query = new Unibase.Data.Sql.Select()
    .AllColumns()
    .From("galmeliohrms_shifts")
    .Where("branches",subject);
                        List<Parameter> parameter = new List<Parameter>();
                        parameter.Add(new Parameter("branches", subject));
                        DataTable Dt = await GetDataTableAsync(srequest, query, parameter);
                        if (Dt.Rows.Count > 0)
                        {
                            // Every matching shift row is read; each id is parsed as a number and
                            // the ids are joined, so the later split yields one element per shift.
                            long shif= Convert.ToInt64(Dt.Rows[0]["shiftid"].ToString());
                            string _ids = shif.ToString();
                            for (int r = 1; r < Dt.Rows.Count; r++)
                            {
                                _ids += "|" + Convert.ToInt64(Dt.Rows[r]["shiftid"].ToString()).ToString();
                            }
                            // The joined ids are turned into commas and split again. For example,
                            // shift rows 3 and 8 give "3|8", then "3,8", then ["3","8"].
                            _ids = _ids.TrimStart('|').TrimEnd('|');
                            string _shiftIds = _ids.Replace("|", ",");
                            string[] splt = _shiftIds.Split(",");


                            for (int items = 0; items < splt.Length; items++)
                            {   
                                SelectResponse<Holiday> _holidayifo = await _holidayManager.GetHolidayIdByDateAsync(srequest, _date, Convert.ToInt64(splt[items]));
                                // The first failing shift ends the method. A shift passes when its
                                // date is not yet a working day and is either a weekend or has a
                                // HolidayRequestId of 0.
                                if (_holidayifo.Result.IsWorkingDay == true)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Working day already exist for the selected date");
                                }
                                if (_holidayifo.Result.IsWeekend != true && _holidayifo.Result.HolidayRequestId != 0)
                                {
                                    return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "date is not a weekend");
                                }
                        }
                    }
                        else if (Dt.Rows.Count == 0)
                        {
                            return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "please select shift branch");
                        }
                    }
                }
            }
            // Any applicable value other than 1 or 2 skips both shift checks and goes straight to
            // success.
            if (_applicableId == 2)
            {
                // Outer pipes are trimmed before splitting. For example, "|4|9|" becomes
                // ["4","9"]. An empty shifts value splits to one empty entry, which
                // Convert.ToInt64 cannot parse.
                string _ids = _shifts.TrimStart('|').TrimEnd('|');
                string _shiftIds = _ids.Replace("|", ",");
                string[] splt = _shiftIds.Split(",");


                for (int items = 0; items < splt.Length; items++)
                {
                    SelectResponse<Holiday> _holidayifo = await _holidayManager.GetHolidayIdByDateAsync(srequest, _date, Convert.ToInt64(splt[items]));
                    if (_holidayifo.Result.IsWorkingDay == true)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "Working day already exist for the selected date");
                    }
                    if (_holidayifo.Result.IsWeekend != true && _holidayifo.Result.HolidayRequestId != 0)
                    {
                        return ActionResponse<FormActionResponse>.CreateErrorResponse("417", "date is not a weekend");
                    }
                }
            }

            // On success, Obj is the same request object that was passed in and PkValue is the
            // provider's default key value.
            FormActionResponse formAction_res = new FormActionResponse();
            formAction_res.Obj = dictObj as ExpandoObject;
            formAction_res.PkValue = defaultPKValue;
            return ActionResponse<FormActionResponse>.CreateSuccessResponse("success", formAction_res);
        }

        public List<UniqueKey> AppliedApps
        {
            // A new empty list is built on every read.
            get { return new List<UniqueKey>(); }
        }

        #endregion  //IFormActionProvider Members

    }
}
